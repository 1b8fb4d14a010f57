using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api {
    /// <summary>
    /// One channel as the driver reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XLChannelDrvConfigInt {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlWrapper.NameLength)]
        public char[] trxName;
        public uint trxHwRevision;
        public uint trxType;
        /// <summary>Bit 12 marks an Ethernet channel.</summary>
        public uint channelBusCapabilities;
        /// <summary>Bit 36: legacy mode now; bit 37: time sync; bit 41: both modes supported.</summary>
        public ulong channelCapabilities;
    }
}
