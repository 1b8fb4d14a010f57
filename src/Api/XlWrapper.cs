using System.Linq;
using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api {
    /// <summary>
    /// P/Invoke wrapper of the native device driver library. A non-zero driver status throws an
    /// ExternalException that names the driver function and carries the status as ErrorCode.
    /// </summary>
    public static class XlWrapper {
        internal const int NameLength = 32;
        internal const int MaxDevices = 32;
        internal const int MaxChannels = 64;
        private const string Driver = "xldriver";

        [DllImport(Driver)] private static extern int xlGetDriverConfigEx(out XLDeviceDrvConfigTable devices, out XLChannelDrvConfigTable channels);
        [DllImport(Driver)] private static extern int xlTwinklePortLed(string objectId, int portIndex);
        [DllImport(Driver)] private static extern int xlTwinkleStatusLedEx(string objectId, uint duration);
        [DllImport(Driver)] private static extern int xlSwitchEthernetVersion(string objectId, uint mode);
        [DllImport(Driver)] private static extern int xlExecuteGenericCommand(string arguments, uint waitTime);
        [DllImport(Driver)] private static extern int xlReadGpbModel(string objectId, byte[] data, ref uint size);
        [DllImport(Driver)] private static extern int xlWriteGpbModel(string objectId, byte[] data, uint size);

        private static void Check(string function, int status) {
            if (status != 0) {
                throw new ExternalException($"{function} failed with status {status}", status);
            }
        }

        /// <summary>
        /// Both tables whole: the devices reached directly come first, the devices behind them
        /// after them.
        /// </summary>
        public static (XLDeviceDrvConfigTable devices, XLChannelDrvConfigTable channels) GetDriverConfigExFixedSize() {
            Check(nameof(xlGetDriverConfigEx), xlGetDriverConfigEx(out var devices, out var channels));
            return (devices, channels);
        }

        /// <summary>
        /// The used part of each table: the devices reached directly, and the channels.
        /// </summary>
        public static (XLDeviceDrvConfigInt[] devices, XLChannelDrvConfigInt[] channels) GetDriverConfigEx() {
            var (devices, channels) = GetDriverConfigExFixedSize();
            return (devices.devices.Take((int)devices.count).ToArray(), channels.channels.Take((int)channels.count).ToArray());
        }

        public static void TwinklePortLed(string objectId, int portIndex) {
            Check(nameof(xlTwinklePortLed), xlTwinklePortLed(objectId, portIndex));
        }

        public static void TwinkleStatusLedEx(string objectId, uint duration) {
            Check(nameof(xlTwinkleStatusLedEx), xlTwinkleStatusLedEx(objectId, duration));
        }

        public static void SwitchEthernetVersion(string objectId, uint mode) {
            Check(nameof(xlSwitchEthernetVersion), xlSwitchEthernetVersion(objectId, mode));
        }

        public static void ExecuteGenericCommand(string arguments, uint waitTime) {
            Check(nameof(xlExecuteGenericCommand), xlExecuteGenericCommand(arguments, waitTime));
        }

        /// <summary>
        /// Asks the driver for the model's size first, then for the model itself.
        /// </summary>
        public static byte[] ReadGpbModel(string objectId) {
            uint size = 0;
            Check(nameof(xlReadGpbModel), xlReadGpbModel(objectId, null, ref size));
            var data = new byte[size];
            Check(nameof(xlReadGpbModel), xlReadGpbModel(objectId, data, ref size));
            return data;
        }

        public static void WriteGpbModel(string objectId, byte[] data) {
            Check(nameof(xlWriteGpbModel), xlWriteGpbModel(objectId, data, (uint)data.Length));
        }
    }
}
