namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// The delegate of events raised when a scan finishes on a drive indexer.
    /// </summary>
    public delegate void ScanningFinishedEventHander(object sender, ScanningFinishedEventArgs e);
}
