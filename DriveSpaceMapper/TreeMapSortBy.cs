namespace PelsaNo.DriveSpaceMapper {
    /// <summary>
    /// Indicates how the TreeMap should be sorted.
    /// </summary>
    public enum TreeMapSortBy {
        /// <summary>
        /// Listed first, so Size is the default value of TreeMapSortBy.
        /// </summary>
        Size,
        Name,
        Date
    }
}
