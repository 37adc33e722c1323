using System.ComponentModel;
using System.Windows.Media;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Provides a wrapper around TreeViewItemViewModel to present its data as
    /// a wedge of the PieChart.
    /// </summary>
    public class PieItem : INotifyPropertyChanged
    {
        #region Private Members

        private TreeViewItemViewModel mItem;
        private bool mIsSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a PieItem object.
        /// </summary>
        /// <param name="item">The TreeViewItemViewModel for which this will be displaying data.</param>
        public PieItem(TreeViewItemViewModel item)
        {
            mItem = item;
            // Through this handler mItem holds a reference to this PieItem, so the wrapper stays
            // reachable for as long as the wrapped item does.
            mItem.PropertyChanged += new PropertyChangedEventHandler(mItem_PropertyChanged);
        }

        #endregion

        /// <summary>
        /// Passes the changes of mItem on, so the chart redraws while sizes grow.
        /// </summary>
        private void mItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is passed on unchanged. Bindings to FileSize, Label, FullName or Icon on
            // this wrapper refresh when the property of the same name changes on mItem, so the
            // names must match on both sides.
            OnPropertyChanged(e.PropertyName);
        }

        #region Properties

        /// <summary>
        /// Gets or sets any custom data, the wrapped TreeViewItemViewModel.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets or sets the colour of the wedge and its legend row, set by the PieChart.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets whether the wedge is drawn as selected.
        /// </summary>
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                // Raised on every set, even when the value does not change.
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets the fraction of the pie the wedge takes, set when the chart is drawn.
        /// </summary>
        public double Fraction { get; set; }

        /// <summary>
        /// Gets or sets the outline of the wedge, set when the chart is drawn.
        /// </summary>
        public Geometry Geometry { get; set; }

        /// <summary>
        /// The size (bytes), as reported by the filesystem, of the file or directory.
        /// </summary>
        public long FileSize
        {
            // Read from mItem on each get rather than stored here, so the forwarded change
            // notifications always show the current size.
            get { return mItem.FileSize; }
        }

        /// <summary>
        /// Gets the label of the node.
        /// </summary>
        public string Label
        {
            get { return mItem.Label; }
        }

        /// <summary>
        /// Gets the full path of the node, shown in the chart's context menu.
        /// </summary>
        public string FullName
        {
            get { return mItem.FullName; }
        }

        /// <summary>
        /// Gets the IconIndex of the node.
        /// </summary>
        public IconIndex Icon
        {
            get { return mItem.Icon; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The event raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
