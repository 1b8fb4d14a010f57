using System.Collections.Generic;

namespace XlDeviceAccess.Contracts {
    /// <summary>
    /// The calls that only a backend on the device's own machine offers.
    /// </summary>
    public interface ILocalDeviceBackend {
        IEnumerable<DeviceBrief> GetKnownDevices();
        IEnumerable<DeviceInfo> ConnectedDevices(int hwType, int hwIndex);
    }
}
