namespace XlDeviceAccess.Contracts {
    /// <summary>
    /// Sent to the driver as its number by SwitchEthernetVersionCommand.
    /// </summary>
    public enum EthernetAccessMode {
        Undefined,
        Legacy,
        Modern
    }
}
