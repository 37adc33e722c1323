using System.IO;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    public class FileInfo : ItemInfoBase
    {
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

            // Round the size up to whole clusters
            OccupiedSpace = clusterSize * ((fi.Length + clusterSize - 1) / clusterSize);
        }


        public override void Refresh()
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(FullName);
            OccupiedSpace = fi.Length;
        }
    }
}
