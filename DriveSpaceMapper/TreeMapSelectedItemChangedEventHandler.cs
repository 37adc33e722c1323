namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// The delegate for events raised when the selected TreeMapItem changes.
    /// </summary>
    public delegate void TreeMapSelectedItemChangedHandler(object sender, TreeMapSelectedItemChangedEventArgs e);
}
