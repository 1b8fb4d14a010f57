using System;
using System.Collections.Generic;

namespace XlDeviceAccess.Contracts {
    /// <summary>
    /// The calls that the remote interface XlApi carries too.
    /// </summary>
    public interface IDeviceBackend {
        IEnumerable<DeviceBrief> DiscoverDevices();
        IEnumerable<DeviceInfo> GetDeviceDetails();
        byte[] GetGpbModel(Guid deviceUid);
        void WriteGpbModel(Guid deviceUid, byte[] data);
        void ExecuteCommand(IXlCommand command);
        IEnumerable<string> GetBackupVasetContents();
    }
}
