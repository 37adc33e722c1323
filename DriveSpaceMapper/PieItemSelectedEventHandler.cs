namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// The delegate for events which are raised when the PieChart control has chosen
    /// to select a PieItem.
    /// </summary>
    public delegate void PieItemSelectedEventHandler(object sender, PieItemSelectedEventArgs e);
}
