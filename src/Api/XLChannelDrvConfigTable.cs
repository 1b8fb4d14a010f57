using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api {
    /// <summary>
    /// The driver's channel table; count channels are used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct XLChannelDrvConfigTable {
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlWrapper.MaxChannels)]
        public XLChannelDrvConfigInt[] channels;
    }
}
