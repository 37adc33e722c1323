namespace PelsaNo.DriveSpaceMapper.TreeMap {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using PelsaNo.DriveSpaceMapper.Indexer;

    /// <summary>
    /// Provides a wrapper around TreeViewItemViewModel to present its data in
    /// a tree map form.
    /// </summary>
    public class TreeMapItem : INotifyPropertyChanged {
        /// <summary>
        /// The rectangles and Fraction are layout state written by TreeMapLevel; the other
        /// properties read through to mItem.
        /// </summary>
        private TreeViewItemViewModel mItem;
        private Rect mActualRectangle = new Rect();
        private Rect mTempCalculationRectangle = new Rect();
        private bool mIsSelected;
        private double mFraction;

        /// <summary>
        /// Creates a TreeMapItem object.
        /// </summary>
        /// <param name="item">The TreeViewItemViewModel for which this will be displaying data.</param>
        public TreeMapItem(TreeViewItemViewModel item) {
            this.Children = new ObservableCollection<TreeMapItem>();
            this.mItem = item;
            // Property names are forwarded unchanged, so listeners on this wrapper see the view
            // model's names, for example FileSize or Label.
            this.mItem.PropertyChanged += new PropertyChangedEventHandler(this.mItem_PropertyChanged);
        }

        /// <summary>
        /// Loads the children of mItem into Children anew when their counts differ.
        /// </summary>
        internal void LoadChildren() {
            // Loading runs before the lock so the count comparison below sees the full set of
            // children.
            this.mItem.ForceLoadChildren();
            // Excludes only other code that locks this same collection object while changing it.
            lock(this.mItem.Children) {
                // Only counts are compared: equal counts keep the existing wrappers even if
                // membership changed. Otherwise every wrapper is rebuilt, which drops their
                // IsSelected, Fraction and rectangles.
                if(this.mItem.Children.Count == this.Children.Count) {
                    return;
                }
                this.Children.Clear();
                foreach(TreeViewItemViewModel i in this.mItem.Children) {
                    TreeMapItem tmi = new TreeMapItem(i);
                    // Tag holds the same object as mItem, so code reading Tag reaches the view
                    // model without this wrapper.
                    tmi.Tag = i;
                    this.Children.Add(tmi);
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of mItem and updates TreeMapItem's bindings.
        /// </summary>
        private void mItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            this.OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Gets the <see cref="ObservableCollection{T}"/> of <see cref="TreeMapItem"/> s.
        /// </summary>
        public ObservableCollection<TreeMapItem> Children { get; private set; }

        /// <summary>
        /// The size (bytes), as reported by the filesystem, of the file or directory.
        /// </summary>
        public long FileSize {
            get { return this.mItem.FileSize; }
        }

        /// <summary>
        /// The estimated size (bytes) of the file or directory on disk. May be inaccurate for files.
        /// </summary>
        public long OccupiedSpace {
            get { return this.mItem.OccupiedSpace; }
        }

        /// <summary>
        /// Gets or sets whether or not the <see cref="TreeViewItemViewModel"/> should be rendered
        /// as selected (due to an action in the <see cref="TreeMap"/> display).
        /// </summary>
        public bool IsSelected {
            get { return this.mIsSelected; }
            set { 
                this.mIsSelected = value;
                // Raises the event even when the value is unchanged.
                this.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets the fraction of the rendering the <see cref="TreeMapItem"/> will
        /// occupy in the <see cref="TreeMap"/>. Used only by the recursive rendering function.
        /// </summary>
        public double Fraction {
            get { return this.mFraction; }
            // Raises no change notification; the layout pass writes it and reads it back directly.
            set { this.mFraction = value; }
        }

        /// <summary>
        /// Gets the number of folders contained in this item.
        /// </summary>
        public long FolderCount {
            get { return this.mItem.FolderCount; }
        }

        /// <summary>
        /// Gets the number of files contained in this item.
        /// </summary>
        public long FileCount {
            get { return this.mItem.FileCount; }
        }

        /// <summary>
        /// Gets the label of the node.
        /// </summary>
        public string Label {
            get { return this.mItem.Label; }
        }

        /// <summary>
        /// Gets the ScanningStatus of the node, indicating whether the data it holds is
        /// fully scanned, partially scanned, contains potentialy erroneous data, etc.
        /// </summary>
        public ScanningStatus Status {
            get { return this.mItem.Status; }
        }

        /// <summary>
        /// Gets the IconIndex (a pre-measured value to a system icon) of the node.
        /// </summary>
        public IconIndex Icon {
            get { return this.mItem.Icon; }
        }

        /// <summary>
        /// Gets the date/time the item was last modified.
        /// </summary>
        public DateTime DateModified {
            get { return this.mItem.DateModified; }
        }

        /// <summary>
        /// Gets or sets the actual rectangle coordinates of the TreeMapItem. Used only by the
        /// recursive rendering function.
        /// </summary>
        public Rect ActualRectangle {
            get { return this.mActualRectangle; }
            set {
                this.mActualRectangle = value;
                // Unlike TempCalculationRectangle this notifies, so each layout step that stores a
                // rectangle raises ActualRectangle.
                this.OnPropertyChanged("ActualRectangle");
            }
        }

        /// <summary>
        /// Gets or sets the temporary rectangle coordinates of the TreeMapItem, used only
        /// by the recursive rendering function.
        /// </summary>
        public Rect TempCalculationRectangle {
            // Holds a candidate size from one trial row; only its Size is copied into
            // ActualRectangle once the row is accepted.
            get { return this.mTempCalculationRectangle; }
            set { this.mTempCalculationRectangle = value; }
        }

        /// <summary>
        /// Gets or sets any custom data. Set by LoadChildren to the wrapped TreeViewItemViewModel.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Raises PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property whose value changed.</param>
        protected void OnPropertyChanged(string propertyName) {
            if(this.PropertyChanged != null) {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, args);
            }
        }

        /// <summary>
        /// The event raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
