/*
 * Marker device command with no data; the handler always calls the status-LED wrapper with 5.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class TwinkleStatusLedCommand : XlDeviceCommand {
    }
}
