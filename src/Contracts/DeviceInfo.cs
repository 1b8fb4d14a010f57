/*
 * Extends a device's identity with its details: revision, driver version, how it is connected, its
 * channels, and device-level time-sync and Ethernet access-mode values.
 */
using System;
using System.Collections.Generic;

namespace XlDeviceAccess.Contracts {
    public class DeviceInfo : DeviceBrief {
        public uint HardwareRevision { get; set; }
        public Version DriverVersion { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public List<ChannelInfo> Channels { get; set; }
        public bool IsTimeSyncSupported { get; set; }
        public EthernetAccessMode EthernetAccessMode { get; set; }
        public List<EthernetAccessMode> SupportedEthernetAccessModes { get; set; }
    }
}
