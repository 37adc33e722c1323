/*
 * Takes a one-time snapshot of a DriveInfo's label, root, free bytes and total bytes, then derives
 * the drive letter and the free-space figures shown to the user. The values do not follow later
 * changes on the drive.
 */
using System.Dynamic;
using System.IO;
using System.Windows.Controls;
using PelsaNo.DriveSpaceMapper.Properties;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>Simple class that represents the drive for the user to choose</summary>
    internal class CataloggerDriveInfo
    {
        /// <summary>
        /// Reads the DriveInfo properties immediately, so a drive that is not ready throws here,
        /// from DriveInfo, rather than later.
        /// </summary>
        public CataloggerDriveInfo(DriveInfo info)
        {
            VolumeLabel = info.VolumeLabel;
            FreeSpaceAbsolute = info.AvailableFreeSpace;
            TotalSpaceAbsolute = info.TotalSize;
            RootDirectory = info.RootDirectory.Name;
        }

        public string RootDirectory
        {
            get;
            private set;
        }

        public string DriveLetter
        {
            get
            {
                return this.RootDirectory.Substring(0, 1);
            }
        }

        public string VolumeLabel
        {
            get;
            private set;
        }

        public string FreeSpaceDescriptive
        {
            get
            {
                return FreeSpaceAbsolute.ToString();
            }
        }

        public string TotalSpaceDescriptive
        {
            get
            {
                return TotalSpaceAbsolute.ToString();
            }
        }

        /// <summary>
        /// Free space as a fraction of total size, e.g. 25 GB free of 100 GB gives 0.25. The
        /// descriptive form scales this by 100 and truncates, so 0.999 shows as 99.
        /// </summary>
        public double FreeSpacePercentageAbsolute
        {
            get
            {
                return (double)FreeSpaceAbsolute / (double)TotalSpaceAbsolute;
            }
        }

        public string FreeSpacePercentageDescriptive
        {
            get
            {
                return ((int)(100.0 * FreeSpacePercentageAbsolute)).ToString();
            }
        }

        public long FreeSpaceAbsolute
        {
            get;
            private set;
        }

        public long TotalSpaceAbsolute
        {
            get;
            private set;
        }
    }
}
