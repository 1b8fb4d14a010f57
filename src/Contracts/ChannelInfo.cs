/*
 * Carries one channel of a device as the backend reports it: transceiver data, bus type, time-sync
 * support, and current and supported Ethernet access modes.
 */
using System.Collections.Generic;

namespace XlDeviceAccess.Contracts {
    public class ChannelInfo {
        public string Name { get; set; }
        public uint TransceiverHardwareRevision { get; set; }
        public uint TransceiverType { get; set; }
        public uint BusType { get; set; }
        public bool IsTimeSyncSupported { get; set; }
        public EthernetAccessMode EthernetAccessMode { get; set; }
        public List<EthernetAccessMode> SupportedEthernetAccessModes { get; set; }
    }
}
