/*
 * Empty command with no data; the local handler maps it to one fixed generic-command string.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class BackupChannelbasedDevicesCommand: IXlCommand
    {
    }
}
