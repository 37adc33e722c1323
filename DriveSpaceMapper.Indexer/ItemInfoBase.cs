/*
 * Defines the node shared by files and folders in the scan tree, along with the enums and event
 * data it uses. Each node keeps FileSize and OccupiedSpace behind a lock, and keeps file and
 * folder counts that its count methods change on itself and on every ancestor. Sizes flow upward
 * through events: adding a file changes the folder's totals directly, while adding a folder
 * subscribes the parent to that folder's SizeChanged. Each change is passed on as an old-and-new
 * pair, so every ancestor applies the difference, and removing or clearing shrinks the totals the
 * same way. A node can also delete its item from disk or open the shell properties dialog for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    /// <summary>
    /// Icon choices for a node; the file and folder constructors use only GenericFile and
    /// GenericFolder.
    /// </summary>
    public enum IconIndex
    {
        GenericFolder = 0,
        BinariesFolder,
        MediaFolder,
        GenericFile,
        BinaryFile,
        TextFile,
        ImageFile,
        MovieFile,
        SoundFile
    }

    public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);

    public class StatusChangedEventArgs : EventArgs
    {
        public ScanningStatus OldStatus { get; set; }
        public ScanningStatus NewStatus { get; set; }
    }

    public delegate void ChildrenChangedEventHandler(object sender, ChildrenChangedEventArgs e);

    public class ChildrenChangedEventArgs : EventArgs
    {
        public ItemInfoBase Child { get; set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    /// <summary>
    /// Carries both old and new totals so a listener can apply the difference: a folder that goes
    /// from 100 to 250 bytes adds 150 to its parent.
    /// </summary>
    public class SizeChangedEventArgs : EventArgs
    {
        public long NewSize { get; set; }
        public long OldSize { get; set; }
        public long OldOccupiedSpace { get; set; }
        public long NewOccupiedSpace { get; set; }
    }

    /// <summary>
    /// Set by the Indexer: Pending before a folder is entered, GatheringNames while it is listed,
    /// CalculatingSize once its direct children are added, then Finished, or AccessDenied when the
    /// listing fails.
    /// </summary>
    public enum ScanningStatus
    {
        Pending = 0,
        GatheringNames,
        CalculatingSize,
        AccessDenied,
        Finished
    }

    public abstract class ItemInfoBase
    {
        #region Events

        public event StatusChangedEventHandler StatusChanged;
        public event ChildrenChangedEventHandler ChildAdded;
        public event SizeChangedEventHandler SizeChanged;

        #endregion

        #region Private Members

        /// <summary>
        /// Guards the two size fields, which the scan thread writes while other threads may read
        /// them.
        /// </summary>
        private object mSizeLock = new object();
        private long mFileSize;
        private long mOccupiedSpace;
        /// <summary>
        /// Null for files; the HasChildren setter creates the list or drops it.
        /// </summary>
        private List<ItemInfoBase> mChildren;
        /// <summary>
        /// Volatile, so a status written by the scan thread is seen by readers on other threads.
        /// </summary>
        private volatile ScanningStatus mStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// Derived constructors set HasChildren afterwards, so mChildren is still null while this
        /// runs.
        /// </summary>
        public ItemInfoBase(ItemInfoBase parent)
        {
            Parent = parent;
            OccupiedSpace = 0;
            FileSize = 0;
        }

        #endregion

        #region Public Methods

        public abstract void Refresh();

        /// <summary>
        /// Drops all children from the Children collection, and resets the size and the counts.
        /// </summary>
        internal void ClearChildren()
        {
            // mChildren is null for files, so this is meant for folder nodes only.
            mChildren.Clear();
            // Subtracts this node's own totals from itself and from each ancestor, leaving this
            // node's counts at zero.
            DecrementCounts(FileCount, FolderCount);

            long oldOccupiedSpace = OccupiedSpace;
            long oldFileSize = FileSize;

            OccupiedSpace = 0;
            FileSize = 0;

            // Raised directly rather than through SendNewSizeEvent, so it fires even when the old
            // size was already zero; the parent then subtracts the old totals.
            if (SizeChanged != null)
            {
                var args = new SizeChangedEventArgs();
                args.OldSize = oldFileSize;
                args.OldOccupiedSpace = oldOccupiedSpace;
                args.NewSize = 0;
                args.NewOccupiedSpace = 0;
                SizeChanged(this, args);
            }
        }

        /// <summary>
        /// Drops the referenced child from the Children collection, and updates the size and the counts.
        /// </summary>
        internal void RemoveChild(ItemInfoBase child)
        {
            long oldOccupiedSpace = OccupiedSpace;
            long oldFileSize = FileSize;

            // A removed folder takes its whole subtree's size with it: a parent at 1000 bytes
            // losing a 300-byte folder drops to 700.
            long newFileSize = oldFileSize - child.FileSize;
            long newOccupiedSpace = oldOccupiedSpace - child.OccupiedSpace;

            OccupiedSpace = newOccupiedSpace;
            FileSize = newFileSize;

            mChildren.Remove(child);
            // A file counts as one file. A folder counts as one folder plus everything it held,
            // and these amounts come off every ancestor.
            DecrementCounts(child.FileCount + (child is FileInfo ? 1 : 0), child.FolderCount + (child is FolderInfo ? 1 : 0));

            // Ancestors learn of the drop only through this event, which is skipped when FileSize
            // did not change, as with an empty file.
            SendNewSizeEvent(oldFileSize, newFileSize, oldOccupiedSpace, newOccupiedSpace);
        }

        /// <summary>
        /// Takes the counts of dropped files and folders off this node and all above it.
        /// </summary>
        private void DecrementCounts(long files, long folders)
        {
            // Both arguments are whole-subtree totals, subtracted from this node and then from
            // each ancestor in turn.
            FileCount -= files;
            FolderCount -= folders;
            if (Parent != null)
            {
                Parent.DecrementCounts(files, folders);
            }
        }

        /// <summary>
        /// Increment all file counts up the chain.
        /// </summary>
        public void IncrementFileCount()
        {
            // One new file raises the count of this node and of every ancestor by one: adding a
            // file to a/b/c increments c, b and a.
            FileCount++;
            if (Parent != null)
            {
                Parent.IncrementFileCount();
            }
        }

        /// <summary>
        /// Increment all folder counts up the chain.
        /// </summary>
        public void IncrementFolderCount()
        {
            FolderCount++;
            if (Parent != null)
            {
                Parent.IncrementFolderCount();
            }
        }

        /// <summary>
        /// Adds a child and updates the file size.
        /// </summary>
        public void AddChild(ItemInfoBase newChild)
        {
            // Only a file's size is added now; a folder's size reaches this node later, through
            // the SizeChanged subscription below, as its own contents are added.
            mChildren.Add(newChild);

            // Add the size of the child

            if (newChild is FileInfo)
            {
                long oldOccupiedSpace = OccupiedSpace;
                long oldFileSize = FileSize;

                long newFileSize = oldFileSize + newChild.FileSize;
                long newOccupiedSpace = oldOccupiedSpace + newChild.OccupiedSpace;

                OccupiedSpace = newOccupiedSpace;
                FileSize = newFileSize;

                SendNewSizeEvent(oldFileSize, newFileSize, oldOccupiedSpace, newOccupiedSpace);
            }
            else
            {
                newChild.SizeChanged += newChild_SizeChanged;
            }

            // Raised after the size update, on the calling thread, which is the scan thread during
            // a scan.
            if (ChildAdded != null)
            {
                var args = new ChildrenChangedEventArgs();
                args.Child = newChild;
                ChildAdded(this, args);
            }
        }

        /// <summary>
        /// Handles size change events from the child folders
        /// </summary>
        private void newChild_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Applies the child's difference: a child going from 200 to 500 moves this node from
            // 1000 to 1300, and the event raised below carries that on to the next ancestor.
            long oldOccupiedSpace = OccupiedSpace;
            long oldFileSize = FileSize;

            long newFileSize = oldFileSize - e.OldSize + e.NewSize;
            long newOccupiedSpace = oldOccupiedSpace - e.OldOccupiedSpace + e.NewOccupiedSpace;

            OccupiedSpace = newOccupiedSpace;
            FileSize = newFileSize;

            SendNewSizeEvent(oldFileSize, newFileSize, oldOccupiedSpace, newOccupiedSpace);
        }

        /// <summary>
        /// Looks at differences between current and the old values and triggers size change
        /// events if a difference is found.
        /// </summary>
        private void SendNewSizeEvent(long oldFileSize, long newFileSize, long oldOccupiedSpace, long newOccupiedSpace)
        {
            // Only FileSize is compared, so a change in OccupiedSpace alone is not passed up.
            if (oldFileSize == newFileSize)
            {
                // either this was a folder, or an empty file enumerated,
                // do not want to propagate a zero change, just a wasted event.
                return;
            }

            if (SizeChanged != null)
            {
                var args = new SizeChangedEventArgs();

                args.OldSize = oldFileSize;
                args.NewSize = newFileSize;
                args.OldOccupiedSpace = oldOccupiedSpace;
                args.NewOccupiedSpace = newOccupiedSpace;

                SizeChanged(this, args);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each get and each set takes mSizeLock on its own.
        /// </summary>
        public virtual long OccupiedSpace {

            get
            {
                bool lockTaken = false;

                try
                {
                    // The lockTaken flag records whether the lock was acquired, so finally
                    // releases it only in that case.
                    Monitor.Enter(mSizeLock, ref lockTaken);
                    return mOccupiedSpace;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(mSizeLock);
                    }
                }
            }
            protected set
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(mSizeLock, ref lockTaken);
                    mOccupiedSpace = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(mSizeLock);
                    }
                }
            }
        }

        /// <summary>
        /// For a file, its length; for a folder, the sum of the lengths of all files below it.
        /// OccupiedSpace is the same total, with each file rounded up to whole clusters.
        /// </summary>
        public long FileSize
        {
            get
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(mSizeLock, ref lockTaken);
                    return mFileSize;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(mSizeLock);
                    }
                }
            }
            protected set
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(mSizeLock, ref lockTaken);
                    mFileSize = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(mSizeLock);
                    }
                }
            }
        }


        /// <summary>
        /// The number of files contained in this node.
        /// </summary>
        public long FileCount
        {
            get;
            set;
        }

        /// <summary>
        /// The number of folders contained in this node.
        /// </summary>
        public long FolderCount
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the file or folder represented by this object
        /// </summary>
        public string Label
        {
            get;
            protected set;
        }

        /// <summary>
        /// The date the object was last changed (when it was created if it hasn't been changed since)
        /// </summary>
        public DateTime DateModified
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            protected set;
        }

        /// <summary>
        /// If this object is a folder, this collection returns the children of this folder.
        /// If this object is a file, this property is null
        /// </summary>
        public virtual ReadOnlyCollection<ItemInfoBase> Children
        {
            get
            {
                // Files have no list and return null; folders get a new read-only wrapper over the
                // live list on each call, so it shows later additions.
                if (mChildren == null)
                {
                    return null;
                }
                return new ReadOnlyCollection<ItemInfoBase>(mChildren);
            }
        }

        /// <summary>
        /// Write-only: true gives the node an empty child list and false removes it; each derived
        /// constructor sets it once.
        /// </summary>
        protected bool HasChildren
        {
            set
            {
                if (value)
                {
                    mChildren = new List<ItemInfoBase>();
                }
                else
                {
                    mChildren = null;
                }
            }
        }

        public virtual IconIndex Icon 
        {
            get;
            protected set;
        }

        public ScanningStatus Status
        {
            get
            {
                return mStatus;
            }
            internal set
            {
                // StatusChanged fires on every set, even when the value is unchanged, carrying
                // both the old and new values.
                var oldStatus = mStatus;
                mStatus = value;

                if (StatusChanged != null)
                {
                    var args = new StatusChangedEventArgs();
                    args.NewStatus = mStatus;
                    args.OldStatus = oldStatus;

                    StatusChanged(this, args);
                }
            }
        }

        /// <summary>
        /// Returns the parent object or null if there is no parent.
        /// </summary>
        public ItemInfoBase Parent
        {
            // Set once in the constructor; null for the root of a tree.
            get;
            private set;
        }

        #endregion

        #region Commands

        public void Delete()
        {
            // Any exception ends the remaining steps quietly; children already deleted stay gone
            // from disk and from the tree.
            try
            {
                // Children go first, depth first, and each one removes itself from this list and
                // its size from the totals above.
                if (mChildren != null)
                {
                    // Work on a copy, deleting a child removes it from mChildren.
                    ItemInfoBase[] children = new ItemInfoBase[mChildren.Count];
                    mChildren.CopyTo(children);
                    foreach (ItemInfoBase child in children)
                    {
                        child.Delete();
                    }
                }
                // With recursive set to true, Directory.Delete also removes anything still inside
                // the folder.
                if (System.IO.Directory.Exists(FullName))
                {
                    System.IO.Directory.Delete(FullName, true);
                }
                else if (System.IO.File.Exists(FullName))
                {
                    System.IO.File.Delete(FullName);
                }

                Parent.RemoveChild(this);
            }
            catch ( Exception )
            {
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        private const uint SEE_MASK_INVOKEIDLIST = 12;

        /*
         * values from http://msdn.microsoft.com/en-us/library/windows/desktop/ms633548(v=vs.85).aspx
         * */
        private const int SW_SHOW = 5;

        /// <summary>
        /// Fields are in the order ShellExecuteEx expects, and cbSize must hold the structure's
        /// marshalled size.
        /// </summary>
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        /// <summary>
        /// Opens the shell's properties dialog for FullName through the "properties" verb.
        /// </summary>
        public void DisplayAttributes()
        {
            SHELLEXECUTEINFO eInfo;
            eInfo = new SHELLEXECUTEINFO();
            eInfo.cbSize = Marshal.SizeOf(eInfo);
            eInfo.lpVerb = "properties";
            eInfo.lpFile = FullName;
            eInfo.nShow = SW_SHOW; // ShowWindow()
            eInfo.fMask = SEE_MASK_INVOKEIDLIST; // invokes the Shell32 properties dialog
            ShellExecuteEx(ref eInfo);
        }

        #endregion // Commands
    }
}
