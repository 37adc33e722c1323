namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// The delegate for events raised when a TreeViewItemViewModel is selected.
    /// </summary>
    public delegate void TreeViewItemViewModelSelectedEventHandler(object sender, TreeViewItemViewModelSelectedEventArgs e);
}
