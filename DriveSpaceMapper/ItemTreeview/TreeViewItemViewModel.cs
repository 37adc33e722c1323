/*
 * Presents an indexer item as a node of a bindable tree, exposing the item's counts, sizes, status
 * and labels as properties and raising PropertyChanged when the item reports size or status
 * changes. Folder nodes start with one shared placeholder child so the view can offer to expand
 * them. The first expansion, or ForceLoadChildren, swaps the placeholder for real nodes built from
 * the item's Children list while holding a lock on that list. Child additions from item events,
 * Refresh, Delete and RemoveChild are posted to the dispatcher captured at construction, not
 * applied directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// Shared by every node; HasDummyChild matches it by reference, and the private constructor
        /// leaves it without an item or event subscriptions.
        /// </summary>
        readonly static TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        readonly ObservableCollection<TreeViewItemViewModel> _children;
        readonly TreeViewItemViewModel _parent;

        bool _isExpanded;
        bool _isSelected;
        ItemInfoBase mItem;
        Dispatcher mDispatcher;
        #endregion // Data

        #region Constructors

        public TreeViewItemViewModel(ItemInfoBase item, TreeViewItemViewModel parent)
        {
            _parent = parent;
            _children = new ObservableCollection<TreeViewItemViewModel>();
            // Later collection changes are posted to this dispatcher, so the owning thread is
            // whichever thread builds the node.
            mDispatcher = Dispatcher.CurrentDispatcher;
            mItem = item;
            // Only folder items get the placeholder; other nodes start with no children, and
            // ForceLoadChildren does nothing for them.
            if (item is FolderInfo)
            {
                // This is a lazy loading - we don't load children unless the item is expanded or the collection is being accessed.
                lock (item.Children)
                {
                    _children.Add(DummyChild);
                }
            }
            mItem.ChildAdded += new ChildrenChangedEventHandler(mItem_ChildAdded);
            mItem.SizeChanged += new SizeChangedEventHandler(mItem_SizeChanged);
            mItem.StatusChanged += new StatusChangedEventHandler(mItem_StatusChanged);
        }

        
        void mItem_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            OnPropertyChanged("Status");
        }

        void mItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnPropertyChanged("FileSize");
            OnPropertyChanged("OccupiedSpace");
            OnPropertyChanged("FileCount");
            OnPropertyChanged("FolderCount");
        }

        void mItem_ChildAdded(object sender, ChildrenChangedEventArgs e)
        {
            // An unloaded node skips the event because LoadChildren will read the child from the
            // item's list later, and adding it now as well would show it twice.
            if(HasDummyChild) {
                return;
            }
            // The lambda uses the captured e.Child, and BeginInvoke keeps the ObservableCollection
            // change on the captured dispatcher when the event arrives on another thread.
            ChildrenChangedEventHandler addChild = (childSender, childArgs) =>
            {
                // Each new child inherits this node's Menu at creation time.
                _children.Add(new TreeViewItemViewModel(e.Child, this) { Menu = Menu });
                OnPropertyChanged("FileCount");
                OnPropertyChanged("FolderCount");
            };
            mDispatcher.BeginInvoke(addChild, sender, e);
        }


        // This is used to create the DummyChild instance.
        private TreeViewItemViewModel()
        {
        }

        #endregion // Constructors

        #region Properties

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }
        }

        public bool HasDummyChild
        {
            // Exactly one child, and it is the shared placeholder instance.
            get { return Children.Count == 1 && Children[0] == DummyChild; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                {
                    // Recurses upward on every set to true, even if ancestors are already
                    // expanded; expanding a node three levels deep sets all three ancestors.
                    _parent.IsExpanded = true;
                }

                // Lazy load the child items, if necessary.
                if (HasDummyChild)
                {
                    // Runs on every set, including false, while the placeholder is present, so
                    // collapsing an unloaded node also loads it.
                    Children.Remove(DummyChild);
                    LoadChildren();
                }
            }
        }
        public DateTime DateModified
        {
            get { return mItem.DateModified; }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Invoked when the child items need to be loaded on demand.
        /// Subclasses can override this to populate the Children collection.
        /// </summary>
        protected virtual void LoadChildren()
        {
            // With no child list the node simply ends up empty once the placeholder is gone.
            if (mItem.Children == null)
            {
                return;
            }
            // Locks the same list object as the constructor, so loading does not overlap other
            // code holding that lock.
            lock (mItem.Children)
            {
                foreach (var child in mItem.Children)
                    Children.Add(new TreeViewItemViewModel(child,this) { Menu = Menu});
            }
        }
        /// <summary>
        /// Loads like an expansion without changing IsExpanded or expanding ancestors.
        /// </summary>
        public void ForceLoadChildren()
        {
            if (HasDummyChild)
            {
                Children.Remove(DummyChild);
                LoadChildren();
            }
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
        }
        public ItemInfoBase Item
        {
            get { return mItem; }
        }

        #endregion // Properties
        /// <summary>
        /// These four values are read live from the item; SizeChanged raises notifications for all
        /// of them.
        /// </summary>
        public long FileCount
        {
            get { return mItem.FileCount; }
        }
        public long FolderCount
        {
            get { return mItem.FolderCount; }
        }
        public long OccupiedSpace
        {
            get { return mItem.OccupiedSpace; }
        }
        public long FileSize
        {
            get { return mItem.FileSize; }
        }
        public ScanningStatus Status
        {
            get { return mItem.Status; }
        }
        public string Label
        {
            get { return mItem.Label; }
        }
        public string FullName
        {
            get { return mItem.FullName; }
        }
        public IconIndex Icon
        {
            get { return mItem.Icon; }
        }
        /// <summary>
        /// Copied into each child when it is created, so it should be set before children load.
        /// </summary>
        public ContextMenu Menu
        {
            get;
            set;
        }
        public void Refresh()
        {
            // The clear is queued while the item refresh runs at once on the calling thread;
            // clearing also drops any placeholder, after which ChildAdded events are mirrored.
            mDispatcher.BeginInvoke(new Action(() => _children.Clear()));
            mItem.Refresh();
        }
        public void Delete()
        {
            mItem.Delete();
            mDispatcher.BeginInvoke(new Action(() => _children.Clear()));
            // Requires a parent, so this cannot be called on a root node.
            Parent.RemoveChild(this);
        }
        private void RemoveChild(TreeViewItemViewModel treeViewItemViewModel)
        {
            // Removal is queued on the dispatcher and finds the child by equality, which is
            // reference equality here.
            mDispatcher.BeginInvoke(new Action<TreeViewItemViewModel>((TreeViewItemViewModel child) => _children.Remove(child)),treeViewItemViewModel);
        }

        public void ShowAttributes()
        {
            mItem.DisplayAttributes();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread; property notifications from item events are not posted to
        /// the dispatcher.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}
