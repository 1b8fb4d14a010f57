using System;

namespace XlDeviceAccess.Contracts {
    /// <summary>
    /// A command aimed at one device, addressed by the Id that discovery gave it.
    /// </summary>
    public abstract class XlDeviceCommand : IXlCommand {
        public Guid DeviceId { get; set; }
    }
}
