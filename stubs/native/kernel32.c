/* Stand-in for the Windows kernel32 call GetDiskFreeSpaceEx (a host system call, not the product): the free and
   total space of the file system holding the directory, read with statvfs. */
#include <stddef.h>
#include <stdint.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, uint64_t *free_available, uint64_t *total, uint64_t *total_free)
{
    struct statvfs s;
    if (directory == NULL || statvfs(directory, &s) != 0) return 0;
    if (free_available) *free_available = (uint64_t)s.f_bavail * s.f_frsize;
    if (total) *total = (uint64_t)s.f_blocks * s.f_frsize;
    if (total_free) *total_free = (uint64_t)s.f_bfree * s.f_frsize;
    return 1;
}
