/*
 * Folder and file name that the local handler puts, quoted, into an export argument string.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class ExportDeviceSettingsCommand: IXlCommand
    {
        public string Path { get; set; }
        public string FileName { get; set; }
    }
}
