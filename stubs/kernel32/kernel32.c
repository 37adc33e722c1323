/*
 * Linux stand-in for the one Windows kernel32 function the Indexer calls:
 * GetDiskFreeSpace, answered from statvfs() of the given root path.
 * A cluster is reported as one sector of the file system's fragment size.
 * Built into a shared library and loaded with LD_PRELOAD, so that Mono finds
 * the symbol for the Indexer's [DllImport("kernel32.dll")] (see README.md).
 */
#include <sys/statvfs.h>

int GetDiskFreeSpace(const char *root, unsigned int *sectorsPerCluster, unsigned int *bytesPerSector,
                     unsigned int *freeClusters, unsigned int *totalClusters)
{
    struct statvfs fs;

    if (statvfs(root, &fs) != 0)
    {
        return 0;
    }
    *sectorsPerCluster = 1;
    *bytesPerSector = (unsigned int)fs.f_frsize;
    *freeClusters = (unsigned int)fs.f_bavail;
    *totalClusters = (unsigned int)fs.f_blocks;
    return 1;
}
