/*
 * Device command carrying the port index that is passed to the port-LED wrapper call.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class TwinklePortLedCommand : XlDeviceCommand {
        public int PortIndex { get; set; }
    }
}
