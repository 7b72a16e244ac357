/* Stand-in for the one call the code makes into Windows' kernel32.dll: GetVolumeInformation
   (Options.GetDiskVolume). Built at build time into web/bin/libkernel32.so; it answers the
   serial of this machine's root file system. */
#include <sys/statvfs.h>
#include <string.h>

int GetVolumeInformation(const char *root, char *volumeName, int volumeNameSize, int *serial,
                         int maxComponentLength, int fileSystemFlags, char *fileSystemName, int fileSystemNameSize)
{
    struct statvfs st;
    if (statvfs("/", &st) != 0)
        return 0;
    *serial = (int)(st.f_fsid ^ (st.f_fsid >> 32));
    return 1;
}
