/*
 * Tells whether a device is attached locally or reached over a network.
 */
namespace XlDeviceAccess.Contracts {
    public enum ConnectionType {
        Local,
        Network
    }
}
