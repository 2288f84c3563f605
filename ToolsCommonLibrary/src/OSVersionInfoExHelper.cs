/*
 * Reports whether the running Windows system is a workstation, a server or a domain controller. It
 * calls GetVersionEx on first use, keeps the filled structure in static fields, and compares the
 * structure's product type byte with the three constants on every call.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.Runtime.InteropServices;

    public class OSVersionInfoExHelper
    {
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_SERVER = 3;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;

        static bool dataLoaded = false;
        static OSVERSIONINFOEX osVersionInfo;

        /// <summary>
        /// Fields are laid out in order to match the native structure that GetVersionEx fills, so
        /// their order and sizes must stay as they are.
        /// </summary>
        struct OSVERSIONINFOEX
        {
            public UInt32 dwOSVersionInfoSize;
            public UInt32 dwMajorVersion;
            public UInt32 dwMinorVersion;
            public UInt32 dwBuildNumber;
            public UInt32 dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public UInt16 wServicePackMajor;
            public UInt16 wServicePackMinor;
            public UInt16 wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32", SetLastError = true)]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

        static OSVERSIONINFOEX getOSVersionInfoEx(bool reload = false)
        {
            if (dataLoaded && !reload)
                return osVersionInfo;

            // Create instance of OSVIEx struct
            osVersionInfo = new OSVERSIONINFOEX();
            // The native call needs the size field to hold the structure's marshaled size before
            // the call is made.
            osVersionInfo.dwOSVersionInfoSize = Convert.ToUInt32(Marshal.SizeOf(osVersionInfo));

            // Pull in the data from the native method
            GetVersionEx(ref osVersionInfo);
            // If the call fails, the product type stays 0, which matches none of the constants, so
            // each check returns false; the data still counts as loaded.
            dataLoaded = true;
            return osVersionInfo;
        }

        public static bool IsWorkstation()
        {
            return (getOSVersionInfoEx(false).wProductType == VER_NT_WORKSTATION);
        }

        public static bool IsServer()
        {
            return (getOSVersionInfoEx(false).wProductType == VER_NT_SERVER);
        }
       
        public static bool IsDomainController()
        {
            return (getOSVersionInfoEx(false).wProductType == VER_NT_DOMAIN_CONTROLLER);
        }
    }
}
