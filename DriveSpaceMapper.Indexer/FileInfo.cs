/*
 * Describes one file in the scanned tree. It reads the name, write time and length once, and sets
 * OccupiedSpace to the length rounded up to whole clusters; Refresh rereads the length and rounds
 * it again with the stored cluster size.
 */
using System.IO;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    public class FileInfo : ItemInfoBase
    {
        /// <summary>
        /// Bytes per cluster as passed in by the Indexer, kept so Refresh can round the same way.
        /// </summary>
        private uint mClusterSize;

        public FileInfo(ItemInfoBase parent, string fileName, uint clusterSize) : base(parent)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(fileName); 
            Label = fi.Name;
            FullName = fileName;
            Icon = IconIndex.GenericFile;
            Status = ScanningStatus.Finished;
            DateModified = fi.LastWriteTime;
            HasChildren = false;
            FileSize = fi.Length;
            mClusterSize = clusterSize;

            // Round the size up to whole clusters
            OccupiedSpace = clusterSize * ((fi.Length + clusterSize - 1) / clusterSize);
        }


        public override void Refresh()
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(FullName);
            FileSize = fi.Length;
            // For example, 5000 bytes with 4096-byte clusters gives 4096 * ((5000 + 4095) / 4096)
            // = 4096 * 2 = 8192.
            OccupiedSpace = mClusterSize * ((fi.Length + mClusterSize - 1) / mClusterSize);
        }
    }
}
