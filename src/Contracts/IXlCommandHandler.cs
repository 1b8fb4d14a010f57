/*
 * Runs commands; a device command arrives together with the DeviceBrief it addresses.
 */
namespace XlDeviceAccess.Contracts {
    public interface IXlCommandHandler {
        void ExecuteDeviceCommand(DeviceBrief device, XlDeviceCommand command);
        void ExecuteCommand(IXlCommand command);
    }
}
