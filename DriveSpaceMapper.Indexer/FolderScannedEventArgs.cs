/*
 * Event data naming the folder whose direct children an Indexer has just listed.
 */
using System;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    public delegate void FolderScannedEventHandler(object sender, FolderScannedEventArgs e);

    public class FolderScannedEventArgs : EventArgs
    {
        public ItemInfoBase FolderScanned { get; set; }
    }
}
