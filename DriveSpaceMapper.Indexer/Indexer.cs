/*
 * Walks a folder tree on one low-priority background thread, building FolderInfo and FileInfo
 * nodes under Results. The constructor reads the volume's cluster layout through GetDiskFreeSpace.
 * BeginScan starts the thread, which calls Scan recursively and depth first, taking child folders
 * in FullName order. Scan raises FolderScanned once a folder's direct children are added, and
 * StartScan raises ScanCompleted when the whole tree is done. PauseScan and Resume gate the worker
 * through a manual-reset event checked as each folder is entered, and EndScan blocks until the
 * scan finishes, its root vanishes, or AbortScan runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace PelsaNo.DriveSpaceMapper.Indexer
{
    public delegate void ScanCompletedEventHandler(object sender, EventArgs e);

    public class Indexer : IDisposable
    {
        #region Private Members

        private Thread mWorker;

        /// <summary>
        /// Starts unsignaled and is set when the scan ends, when the root turns out to be missing,
        /// or by AbortScan; EndScan waits on it.
        /// </summary>
        private ManualResetEvent mScanFinished = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the worker runs freely; PauseScan resets it so the worker blocks at
        /// the next folder it enters, and Resume sets it again.
        /// </summary>
        private ManualResetEvent mPause = new ManualResetEvent(true);
        /// <summary>
        /// The volume layout read by GetClusterInfo; Scan multiplies these two into the cluster
        /// size handed to each FileInfo.
        /// </summary>
        private uint mBytesPerSector;
        private uint mSectorsPerCluster;

        #endregion

        public event FolderScannedEventHandler FolderScanned;
        public event ScanCompletedEventHandler ScanCompleted;

        #region Constructors

        public Indexer(string rootToStartFrom)
        {
            // The root node built here has no parent, so if the root folder is missing, StartScan
            // has no tree to remove it from.
            Results = new FolderInfo(null, rootToStartFrom);
            IsPaused = true;
            GetClusterInfo(rootToStartFrom);
        }

        /// <summary>
        /// Reads the sector and cluster layout of the volume holding the given path.
        /// </summary>
        private void GetClusterInfo(string rootToStartFrom)
        {
            uint sectorsPerCluster;
            uint bytesPerSector;
            uint numberOfFreeClusters;
            uint totalNumberOfClusters;
            DirectoryInfo di = new DirectoryInfo(rootToStartFrom);
            string volume = di.Root.FullName;
            // GetDiskFreeSpace is given the root of the path's volume, not the path itself.
            if (!GetDiskFreeSpace(volume, out sectorsPerCluster, out bytesPerSector, out numberOfFreeClusters, out totalNumberOfClusters))
            {
                // The volume does not tell its layout (a network share, say): count the bytes themselves.
                sectorsPerCluster = 1;
                // With both set to 1, the cluster size is 1 byte, so OccupiedSpace equals FileSize
                // for every file.
                bytesPerSector = 1;
            }

            mBytesPerSector = bytesPerSector;
            mSectorsPerCluster = sectorsPerCluster;
        }

        /// <summary>
        /// Scans into an existing folder node, as FolderInfo.Refresh does, so the results land in
        /// the tree that node already belongs to.
        /// </summary>
        public Indexer(FolderInfo root)
        {
            Results = root;
            IsPaused = true;
            GetClusterInfo(root.FullName);
        }

        #endregion

        public FolderInfo Results { get; private set; }

        #region Public Methods

        /// <summary>
        /// Starts scanning the path specified for index creation
        /// </summary>
        public void BeginScan()
        {
            ThreadStart ts = new ThreadStart(StartScan);
            mWorker = new Thread(ts);

            // A background thread does not keep the process alive, and the lowest priority lets
            // other threads run ahead of the disk walk.
            mWorker.IsBackground = true;
            mWorker.Name = "Scan: " + Results.FullName;
            mWorker.Priority = ThreadPriority.Lowest;

            mWorker.Start();
            IsPaused = false;
        }

        public void EndScan()
        {
            // Only waits; it does not stop the scan, and it returns once the worker has finished,
            // dropped a vanished root, or been aborted.
            mScanFinished.WaitOne();
        }

        public void PauseScan()
        {
            // The worker checks mPause only when it enters a folder, so it stops before the next
            // folder rather than partway through listing one.
            mPause.Reset();
            IsPaused = true;
        }

        public void Resume()
        {
            mPause.Set();
            IsPaused = false;
        }

        public void AbortScan()
        {
            // If BeginScan was never called, there is no thread to stop.
            if (mWorker == null)
            {
                return;
            }
            // Abort raises ThreadAbortException in the worker, which StartScan swallows; Join
            // waits for the thread to end before EndScan callers are released.
            mWorker.Abort();
            mWorker.Join();
            mScanFinished.Set();
        }

        #endregion

        #region Private Methods

        private void StartScan()
        {
            try
            {
                // Scan returns only after every folder below Results has been handled, so the root
                // is marked Finished last.
                Scan(Results);
                Results.Status = ScanningStatus.Finished;
                // The event is set before ScanCompleted is raised, so EndScan callers may resume
                // while the handlers are still running on the worker thread.
                mScanFinished.Set();

                if (ScanCompleted != null) {
                    ScanCompleted(this, new EventArgs());
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (DirectoryNotFoundException)
            {
                // Only the root's own DirectoryNotFoundException gets here, because nested folders
                // catch it in Scan's loop. A root that has a parent, such as a refreshed folder,
                // is taken out of that parent; ScanCompleted is not raised.
                if (Results.Parent != null)
                {
                    Results.Parent.RemoveChild(Results);
                }
                mScanFinished.Set();
            }
        }

        private void Scan(FolderInfo baseItem)
        {
            // Cluster size in bytes; for example, 512 bytes per sector times 8 sectors per cluster
            // gives 4096.
            uint clusterSize = mBytesPerSector * mSectorsPerCluster;
            // This is the only pause point, reached once per folder before it is listed.
            mPause.WaitOne();
            baseItem.Status = ScanningStatus.GatheringNames;

            string[] files;
            string[] directories;

            try
            {
                // Both listings return full paths, which become the children's FullName.
                files = Directory.GetFiles(baseItem.FullName);
                directories = Directory.GetDirectories(baseItem.FullName);
            }
            catch (AccessViolationException)
            {
                // Any listing failure other than a vanished folder marks the folder AccessDenied
                // and leaves it with no children. DirectoryNotFoundException, though itself an
                // IOException, is kept out of the last filter so it reaches the caller, which
                // removes the folder.
                baseItem.Status = ScanningStatus.AccessDenied;
                return;
            }
            catch (UnauthorizedAccessException)
            {
                baseItem.Status = ScanningStatus.AccessDenied;
                return;
            }
            catch (IOException ex) when (!(ex is DirectoryNotFoundException))
            {
                // A path too long, or another error listing the folder: it cannot be read.
                baseItem.Status = ScanningStatus.AccessDenied;
                return;
            }

            // Subfolders are collected here and scanned only after the whole level is added, so
            // FolderScanned sees all the direct children first.
            List<FolderInfo> folders = new List<FolderInfo>();

            lock (baseItem.Children)
            {
                foreach ( string strDir in directories )
                {
                    FolderInfo di = new FolderInfo(baseItem, strDir);
                    // Counts go up the whole parent chain. A folder adds no size here, because
                    // AddChild only subscribes to its SizeChanged.
                    baseItem.IncrementFolderCount();
                    folders.Add(di);
                    baseItem.AddChild(di);
                }
                foreach ( string strFile in files )
                {
                    ItemInfoBase ifi;
                    try
                    {
                        ifi = new FileInfo(baseItem, strFile, clusterSize);
                    }
                    catch (FileNotFoundException)
                    {
                        // Deleted since the folder was listed.
                        continue;
                    }
                    // Counted and added only once its FileInfo was built, so a skipped file leaves
                    // the counts and sizes untouched.
                    baseItem.IncrementFileCount();
                    baseItem.AddChild(ifi);
                }
            }

            // The names are in; the subfolders' sizes still arrive through the recursive calls
            // below.
            baseItem.Status = ScanningStatus.CalculatingSize;

            if (FolderScanned != null)
            {
                FolderScannedEventArgs eventArgs = new FolderScannedEventArgs();
                eventArgs.FolderScanned = baseItem;
                // Raised on the scanning thread, with this folder's direct children already
                // present.
                FolderScanned(this, eventArgs);
            }

            // Sorted by full path with the default string comparer, so subfolders are walked in
            // name order.
            folders = (from i in folders orderby i.FullName select i).ToList();
            
            foreach (FolderInfo folder in folders)
            {
                // Reset to Pending just before descending; Scan moves it to GatheringNames once
                // past the pause point.
                folder.Status = ScanningStatus.Pending;
                try
                {
                    Scan(folder);
                }
                catch (DirectoryNotFoundException)
                {
                    // Deleted since its parent was listed.
                    baseItem.RemoveChild(folder);
                    continue;
                }

                // An AccessDenied status set inside Scan is kept; any other status becomes
                // Finished once the subtree is done.
                if (folder.Status != ScanningStatus.AccessDenied)
                {
                    folder.Status = ScanningStatus.Finished;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reflects the last BeginScan, PauseScan or Resume call, not whether the worker is
        /// actually waiting.
        /// </summary>
        public bool IsPaused
        {
            get;
            private set;
        }

        #region Dll Imports

        // Need to determine cluster size to compute the file size ond folder properties.

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpace(
           string lpRootPathName,
           out uint lpSectorsPerCluster,
           out uint lpBytesPerSector,
           out uint lpNumberOfFreeClusters,
           out uint lpTotalNumberOfClusters);

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Free any resources used to execute the scan.
        /// Can no longer call Resume if this method has been called.
        /// </summary>
        public void Dispose()
        {
            // Stops the worker first, so it no longer uses the events disposed below.
            AbortScan();
            mWorker = null;

            mScanFinished.Dispose();
            mPause.Dispose();
        }

        #endregion
    }
}
