/*
 * Identifies one discovered device: the Id the backend assigns, driver identity numbers, hardware
 * type and index, and its driver object id.
 */
using System;

namespace XlDeviceAccess.Contracts {
    public class DeviceBrief {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public uint ArticleNumber { get; set; }
        public uint SerialNumber { get; set; }
        public uint Type { get; set; }
        public uint HardwareIndex { get; set; }
        public string ObjectId { get; set; }
    }
}
