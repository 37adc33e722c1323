/*
 * Describes one folder. The constructor reads only its name and write time and leaves an empty
 * child list with status Pending, so an Indexer has to fill it in.
 */
using System.IO;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    public class FolderInfo : ItemInfoBase
    {
        public FolderInfo(ItemInfoBase parent, string folderName) : base(parent)
        {
            DirectoryInfo di = new DirectoryInfo(folderName);
            Label = di.Name;
            FullName = folderName;
            Icon = IconIndex.GenericFolder;
            DateModified = di.LastWriteTime;
            Status = ScanningStatus.Pending;
            HasChildren = true;
        }

        /// <summary>
        /// Clears the children and rescans this folder in the background.
        /// Fire and forget.
        /// </summary>
        public override void Refresh()
        {
            Status = ScanningStatus.Pending;
            ClearChildren();
            // The Indexer reuses this node as its root, and BeginScan returns at once while the
            // scan runs on its own thread.
            Indexer idx = new Indexer(this);
            idx.BeginScan();
        }
    }
}
