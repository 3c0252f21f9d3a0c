/*
 * Reports disk space for a directory by calling the native GetDiskFreeSpaceEx from coredll through
 * P/Invoke, then copies the three 64-bit counts into a DiskFreeSpace struct.
 */
using System;
using System.Runtime.InteropServices;

namespace SOMAWP8
{
    class SpaceData
    {
        public struct DiskFreeSpace
        {
            public Int64 FreeBytesAvailable;
            public Int64 TotalBytes;
            public Int64 TotalFreeBytes;
        }

        [DllImport("coredll", EntryPoint = "GetDiskFreeSpaceEx")]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, ref Int64 freeBytesAvailable, ref Int64 totalBytes, ref Int64 totalFreeBytes);

        public static DiskFreeSpace GetDiskFreeSpace(string directoryName)
        {
            DiskFreeSpace diskFreeSpace = new DiskFreeSpace();
            // The counters start at 0 and are passed by ref so the native call can fill them
            // before they are copied into the struct.
            Int64 freeBytesAvailable = 0;
            Int64 totalBytes = 0;
            Int64 totalFreeBytes = 0;

            GetDiskFreeSpaceEx(directoryName, ref freeBytesAvailable, ref totalBytes, ref totalFreeBytes);

            diskFreeSpace.FreeBytesAvailable = freeBytesAvailable;
            diskFreeSpace.TotalBytes = totalBytes;
            diskFreeSpace.TotalFreeBytes = totalFreeBytes;

            return diskFreeSpace;
        }
    }
}
