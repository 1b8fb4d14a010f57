/*
 * Device command whose access mode the handler casts to uint for the wrapper.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class SwitchEthernetVersionCommand : XlDeviceCommand {
        public EthernetAccessMode EthernetAccessMode { get; set; }
    }
}
