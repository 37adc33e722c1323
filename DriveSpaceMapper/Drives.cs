/*
 * Collects the machine's fixed drives, skipping every other DriveType, and wraps each in a
 * CataloggerDriveInfo in the order DriveInfo.GetDrives returns them.
 */
using System.Collections.Generic;
using System.IO;

namespace PelsaNo.DriveSpaceMapper
{
    class Drives
    {
        public static List<CataloggerDriveInfo> GetSearchableDrives()
        {
            var retList = new List<CataloggerDriveInfo>();
            var di = DriveInfo.GetDrives();
            foreach (var d in di)
            {
                if (d.DriveType == DriveType.Fixed)
                {
                    retList.Add(new CataloggerDriveInfo(d));
                }
            }

            return retList;
        }
    }
}
