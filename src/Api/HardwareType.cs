namespace XlDeviceAccess.Api {
    /// <summary>
    /// The driver's hardware type codes; the name of each is used in device object ids.
    /// </summary>
    public enum HardwareType : uint {
        [HardwareName("NetBox")] NetBox = 201,
        [HardwareName("BusBridge")] BusBridge = 202,
        [HardwareName("PortSwitch")] PortSwitch = 203
    }
}
