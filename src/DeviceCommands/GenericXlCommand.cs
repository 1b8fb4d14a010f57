/*
 * Raw argument string and wait time, passed straight to the generic XL call.
 */
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class GenericXlCommand: IXlCommand
    {
        public string Arguments { get; set; }
        public uint WaitTime { get; set; }
    }
}
