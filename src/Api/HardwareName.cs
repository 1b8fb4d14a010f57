/*
 * Attribute giving an enum field the hardware name used for that value.
 */
using System;

namespace XlDeviceAccess.Api {
    [AttributeUsage(AttributeTargets.Field)]
    public class HardwareName : Attribute {
        public HardwareName(string name) {
            Name = name;
        }

        public string Name { get; }
    }
}
