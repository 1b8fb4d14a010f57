using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api {
    /// <summary>
    /// The driver's device table: the first count devices are reached directly, the devices
    /// behind them follow in the slices their parents name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct XLDeviceDrvConfigTable {
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlWrapper.MaxDevices)]
        public XLDeviceDrvConfigInt[] devices;
    }
}
