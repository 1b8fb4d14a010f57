using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api {
    /// <summary>
    /// One device as the driver reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XLDeviceDrvConfigInt {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlWrapper.NameLength)]
        public char[] name;
        public uint articleNumber;
        public uint serialNumber;
        public uint hwType;
        public uint hwIndex;
        public uint hwRevision;
        /// <summary>The version is in the upper 32 bits.</summary>
        public ulong driverVersion;
        /// <summary>Upper 8 bits 0 means the device is attached locally.</summary>
        public uint connectionInfo;
        public uint channelStartIndex;
        public uint channelCount;
        public uint remoteDeviceStartIndex;
        public uint remoteDeviceCount;
    }
}
