/*
 * Builds a small folder tree in a fresh temporary folder for each test, runs the Indexer over it
 * and checks the sizes, counts, statuses and events it reports. The Jobs tests drive scans through
 * BeginScan, PauseScan, Resume, AbortScan, EndScan and Dispose, and drive refreshes and deletes
 * through the items of a finished scan. Many tests change the disk partway through, either between
 * a scan and a refresh or from a ChildAdded handler while the refresh runs. Waits go through
 * Within and WaitFor, so a hang fails the test after Timeout instead of blocking the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PelsaNo.DriveSpaceMapper.Indexer.Tests
{
    /// <summary>
    /// Runs the Indexer on folder trees made in a temporary folder:
    /// root/a.txt (10 bytes), root/sub/b.txt (100 bytes), root/sub/deeper (empty).
    /// </summary>
    public class IndexerTests : IDisposable
    {
        #region Private Members

        /// <summary>
        /// The one limit shared by every wait in this class, so a stalled scan fails its test
        /// rather than hanging.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private string mRoot;
        private string mSub;

        #endregion

        #region Setup

        public IndexerTests()
        {
            // A new GUID per instance gives each test its own tree, so tests never see each
            // other's files.
            mRoot = Path.Combine(Path.GetTempPath(), "dsm-" + Guid.NewGuid().ToString("N"));
            mSub = Path.Combine(mRoot, "sub");
            // Creating deeper also creates sub, giving root three folders in all: root, sub and
            // deeper.
            Directory.CreateDirectory(Path.Combine(mSub, "deeper"));
            WriteFile(Path.Combine(mRoot, "a.txt"), 10);
            WriteFile(Path.Combine(mSub, "b.txt"), 100);
        }

        public void Dispose()
        {
            if (Directory.Exists(mRoot))
            {
                // Recursive, so files the test added or left behind are removed along with the
                // tree.
                Directory.Delete(mRoot, true);
            }
        }

        #endregion

        #region Jobs

        [Fact]
        public void ScanFillsSizesCountsAndStatus()
        {
            Indexer indexer = new Indexer(mRoot);
            int foldersScanned = 0;
            int scansCompleted = 0;
            ScanningStatus statusWhenCompleted = ScanningStatus.Pending;
            ManualResetEvent completed = new ManualResetEvent(false);
            indexer.FolderScanned += (sender, e) => Interlocked.Increment(ref foldersScanned);
            indexer.ScanCompleted += (sender, e) =>
            {
                Interlocked.Increment(ref scansCompleted);
                // Read inside the handler to show the status is already Finished when
                // ScanCompleted is raised.
                statusWhenCompleted = indexer.Results.Status;
                completed.Set();
            };

            // Scan returns once EndScan does, so Results can be checked before waiting on the
            // event.
            Scan(indexer);

            FolderInfo root = indexer.Results;
            long cluster = ClusterSize(mRoot);
            // 10 bytes of a.txt plus 100 bytes of sub/b.txt give 110.
            Assert.Equal(110, root.FileSize);
            // Each small file takes one whole cluster, so two files take two clusters.
            Assert.Equal(2 * cluster, root.OccupiedSpace);
            Assert.Equal(2, root.FileCount);
            // The two folders below root are sub and deeper.
            Assert.Equal(2, root.FolderCount);
            Assert.Equal(ScanningStatus.Finished, root.Status);
            Assert.Equal(ScanningStatus.Finished, Child(root, "sub").Status);
            Assert.Equal(100, Child(root, "sub").FileSize);
            Assert.True(completed.WaitOne(Timeout));
            // Root, sub and deeper each raise FolderScanned once, giving 3.
            Assert.Equal(3, foldersScanned);
            Assert.Equal(1, scansCompleted);
            Assert.Equal(ScanningStatus.Finished, statusWhenCompleted);
        }

        [Fact]
        public void PausedScanWaitsUntilResumed()
        {
            Indexer indexer = new Indexer(mRoot);
            ManualResetEvent completed = new ManualResetEvent(false);
            indexer.ScanCompleted += (sender, e) => completed.Set();

            indexer.PauseScan();
            indexer.BeginScan();

            // 300 ms without completion shows the paused scan did not run on its own.
            Assert.False(completed.WaitOne(TimeSpan.FromMilliseconds(300)));
            Assert.Equal(ScanningStatus.Pending, indexer.Results.Status);

            indexer.Resume();

            Assert.True(completed.WaitOne(Timeout));
            Assert.Equal(110, indexer.Results.FileSize);
        }

        [Fact]
        public void DisposeEndsAPausedScan()
        {
            Indexer indexer = new Indexer(mRoot);
            bool completed = false;
            indexer.ScanCompleted += (sender, e) => completed = true;
            indexer.PauseScan();
            indexer.BeginScan();

            // Within fails the test if Dispose blocks on the paused scan thread.
            Within(indexer.Dispose);
            Assert.False(completed);
            Assert.Equal(ScanningStatus.Pending, indexer.Results.Status);
        }

        [Fact]
        public void EndScanReturnsWhenTheScanEndsUnfinished()
        {
            // A folder that does not exist still has to let EndScan return.
            Scan(new Indexer(Path.Combine(mRoot, "missing")));

            Indexer aborted = new Indexer(mRoot);
            aborted.PauseScan();
            aborted.BeginScan();
            // Aborting while paused must end the scan without any Resume call.
            aborted.AbortScan();
            Within(aborted.EndScan);
        }

        [Fact]
        public void RefreshPicksUpNewFilesAndUpdatesParentSize()
        {
            FolderInfo root = ScanRoot();
            ItemInfoBase sub = Child(root, "sub");
            WriteFile(Path.Combine(mSub, "new.txt"), 1000);

            sub.Refresh();

            WaitFor(() => sub.Status == ScanningStatus.Finished);
            Assert.Contains(sub.Children, c => c.Label == "new.txt");
            // The 100 bytes of b.txt plus the new 1000-byte file give 1100; root adds a.txt's 10
            // to make 1110.
            Assert.Equal(1100, sub.FileSize);
            Assert.Equal(1110, root.FileSize);
            // a.txt, b.txt and new.txt; the folder count stays 2 because no folder was added.
            Assert.Equal(3, root.FileCount);
            Assert.Equal(2, root.FolderCount);
        }

        [Fact]
        public void RefreshLeavesOutWhatIsDeletedWhileItScans()
        {
            FolderInfo root = ScanRoot();
            ItemInfoBase sub = Child(root, "sub");
            // Deleting when deeper is found lets the refresh see entries that vanish before it
            // reaches them.
            WhenAdded(sub, "deeper", () =>
            {
                Directory.Delete(Path.Combine(mSub, "deeper"));
                File.Delete(Path.Combine(mSub, "b.txt"));
            });

            sub.Refresh();

            WaitFor(() => sub.Status == ScanningStatus.Finished);
            Assert.Contains(sub, root.Children);
            Assert.Empty(sub.Children);
            // Only the 10 bytes of a.txt remain once b.txt is gone.
            Assert.Equal(10, root.FileSize);
        }

        [Fact]
        public void RefreshMarksAFolderThatCannotBeListedAccessDenied()
        {
            FolderInfo root = ScanRoot();
            ItemInfoBase sub = Child(root, "sub");
            string deeper = Path.Combine(mSub, "deeper");
            // Putting a 1-byte file where the folder was makes listing deeper as a folder fail
            // after it was found.
            WhenAdded(sub, "deeper", () =>
            {
                Directory.Delete(deeper);
                WriteFile(deeper, 1);
            });

            sub.Refresh();

            WaitFor(() => sub.Status == ScanningStatus.Finished);
            Assert.Equal(ScanningStatus.AccessDenied, Child(sub, "deeper").Status);
            // The 1-byte file is not counted, so sub keeps only b.txt's 100 bytes.
            Assert.Equal(100, sub.FileSize);
        }

        [Fact]
        public void RefreshOfAFolderGoneFromDiskRemovesItFromItsParent()
        {
            FolderInfo root = ScanRoot();
            ItemInfoBase sub = Child(root, "sub");
            Directory.Delete(mSub, true);

            sub.Refresh();

            WaitFor(() => !root.Children.Contains(sub));
            // With sub gone, root holds only a.txt's 10 bytes.
            Assert.Equal(10, root.FileSize);
        }

        [Fact]
        public void DeleteRemovesFileAndFolderFromDiskAndParent()
        {
            FolderInfo root = ScanRoot();
            ItemInfoBase file = Child(root, "a.txt");
            ItemInfoBase sub = Child(root, "sub");

            file.Delete();

            Assert.False(File.Exists(file.FullName));
            Assert.DoesNotContain(file, root.Children);
            // Removing a.txt leaves b.txt's 100 bytes under root.
            Assert.Equal(100, root.FileSize);

            sub.Delete();

            Assert.False(Directory.Exists(mSub));
            Assert.DoesNotContain(sub, root.Children);
            // With both gone no file is left, so size and occupied space drop to 0.
            Assert.Equal(0, root.FileSize);
            Assert.Equal(0, root.OccupiedSpace);
        }

        #endregion

        #region Rules

        [Fact]
        public void OccupiedSpaceRoundsUpToWholeClusters()
        {
            long cluster = ClusterSize(mRoot);
            WriteFile(Path.Combine(mSub, "empty.bin"), 0);
            // With a 4096-byte cluster, sizes 0, 100, 4096 and 4097 should take 0, 4096, 4096 and
            // 8192 bytes.
            WriteFile(Path.Combine(mSub, "one.bin"), cluster);
            WriteFile(Path.Combine(mSub, "oneplus.bin"), cluster + 1);

            ItemInfoBase sub = Child(ScanRoot(), "sub");

            Assert.Equal(0, Child(sub, "empty.bin").OccupiedSpace);
            Assert.Equal(cluster, Child(sub, "b.txt").OccupiedSpace);
            Assert.Equal(cluster, Child(sub, "one.bin").OccupiedSpace);
            Assert.Equal(2 * cluster, Child(sub, "oneplus.bin").OccupiedSpace);
        }

        #endregion

        #region Helpers

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetDiskFreeSpace(string root, out uint sectorsPerCluster, out uint bytesPerSector,
            out uint freeClusters, out uint totalClusters);

        /// <summary>
        /// The cluster size that the kernel32 stand-in reports for the volume of the path.
        /// </summary>
        private static long ClusterSize(string path)
        {
            uint sectorsPerCluster, bytesPerSector, freeClusters, totalClusters;
            // GetPathRoot gives the drive root of the temporary folder, the form GetDiskFreeSpace
            // asks for.
            Assert.True(GetDiskFreeSpace(Path.GetPathRoot(path), out sectorsPerCluster, out bytesPerSector,
                out freeClusters, out totalClusters));
            // The cast to long comes before the multiply so the product of two uints cannot wrap.
            return (long)sectorsPerCluster * bytesPerSector;
        }

        private static void WriteFile(string path, long length)
        {
            // A zero-filled array of the given length; a length of 0 makes an empty file.
            File.WriteAllBytes(path, new byte[length]);
        }

        private static ItemInfoBase Child(ItemInfoBase folder, string label)
        {
            // Single throws when no child or more than one child has the label, failing the test.
            return folder.Children.Single(c => c.Label == label);
        }

        /// <summary>
        /// Runs the action on the scanning thread when the folder gets a child of the given label.
        /// </summary>
        private static void WhenAdded(ItemInfoBase folder, string label, Action action)
        {
            folder.ChildAdded += (sender, e) =>
            {
                if (e.Child.Label == label)
                {
                    // Runs before the scanner goes on, so disk changes made here land in the
                    // middle of the scan.
                    action();
                }
            };
        }

        private static void Scan(Indexer indexer)
        {
            indexer.BeginScan();
            Within(indexer.EndScan);
        }

        private FolderInfo ScanRoot()
        {
            Indexer indexer = new Indexer(mRoot);
            Scan(indexer);
            return indexer.Results;
        }

        private static void Within(Action action)
        {
            // Task.Run lets the wait time out; on timeout the action keeps running in the
            // background.
            Assert.True(Task.Run(action).Wait(Timeout), "timed out");
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms, since refreshes run on another thread and give no signal the test
            // can wait on.
            while (!condition())
            {
                Assert.True(watch.Elapsed < Timeout, "timed out");
                Thread.Sleep(10);
            }
        }

        #endregion
    }
}
