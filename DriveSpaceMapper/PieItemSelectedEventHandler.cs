namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// The delegate for events which are raised when the DriveSpacePieControl control has chosen
    /// to select a PieItemViewModel.
    /// </summary>
    public delegate void PieItemSelectedEventHandler(object sender, PieItemSelectedEventArgs e);
}
