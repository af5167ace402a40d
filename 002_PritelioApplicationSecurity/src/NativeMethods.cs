/*
 * Platform-invoke declarations for the Windows network management API. NetServerEnum fills a
 * system-allocated buffer with the servers matching a server-type mask, and that buffer must be
 * released with NetApiBufferFree. SERVER_INFO_101 mirrors one level-101 entry with Unicode
 * strings, and LMINFO is a plain five-int sequential struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Pritelio.Application.Security
{
    internal static class NativeMethods
    {
        [DllImport("Netapi32", CharSet = CharSet.Unicode)]
        public static extern int NetServerEnum(string servername,
        int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, uint servertype,
        [MarshalAs(UnmanagedType.LPWStr)]string domain, IntPtr resume_handle);

        [DllImport("Netapi32")]
        public static extern int NetApiBufferFree(IntPtr buf);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LMINFO
        {
            public int DriverStatus;
            public int LMServiceStatus;
            public int OS;
            public int Reserved1;
            public int Reserved2;
        }

        /// <summary>
        /// Field order must stay as it is, because sequential layout maps the fields by position
        /// onto the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SERVER_INFO_101
        {
            public int sv101_platform_id;
            public string sv101_name;
            public int sv101_version_major;
            public int sv101_version_minor;
            public int sv101_type;
            public string sv101_comment;
        }
    }
}
