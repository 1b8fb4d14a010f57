/*
 * Converts raw XL driver device and channel records into contract types. Names are decoded from
 * null-terminated character arrays, and capabilities and the driver version are unpacked from
 * packed bit fields. Each device gets an ObjectId path built from the HardwareName attribute of
 * its hardware-type enum value and from its hardware index.
 */
using System;
using System.Collections.Generic;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared {
    public static class XlApiExtension {

        public static DeviceBrief ConvertToBrief(this XLDeviceDrvConfigInt deviceConfig) {
            return new DeviceBrief() {
                Name = MarshalHelper.FromNullTerminatedCharArray(deviceConfig.name),
                ArticleNumber = deviceConfig.articleNumber,
                SerialNumber = deviceConfig.serialNumber,
                Type = deviceConfig.hwType,
                HardwareIndex = deviceConfig.hwIndex,
                ObjectId = GetObjectId(deviceConfig.hwType, deviceConfig.hwIndex)
            };
        }

        /// <summary>
        /// A device counts as Local only when the top 8 bits of connectionInfo are zero; any other
        /// value marks it as Network.
        /// </summary>
        public static T ConvertTo<T>(this XLDeviceDrvConfigInt deviceConfig) where T: DeviceInfo, new() {
            return new T {
                Name = MarshalHelper.FromNullTerminatedCharArray(deviceConfig.name),
                ArticleNumber = deviceConfig.articleNumber,
                SerialNumber = deviceConfig.serialNumber,
                Type = deviceConfig.hwType,
                HardwareIndex = deviceConfig.hwIndex,
                ObjectId = GetObjectId(deviceConfig.hwType, deviceConfig.hwIndex),
                HardwareRevision = deviceConfig.hwRevision,
                DriverVersion = ConvertToVersion(deviceConfig.driverVersion),
                ConnectionType = deviceConfig.connectionInfo >> 24 == 0 ? ConnectionType.Local : ConnectionType.Network,
            };
        }

        /// <summary>
        /// For a type whose HardwareName is N and index 2, this yields /device:N/hwindex:2. A type
        /// without the attribute leaves the name segment empty.
        /// </summary>
        public static string GetObjectId(uint hwType, uint hwIndex) {
            var devType = (HardwareType)hwType;
            var objectName = devType.GetAttribute<HardwareName>()?.Name;
            return $"/device:{objectName}/hwindex:{hwIndex}";
        }

        public static T ConvertTo<T>(this XLChannelDrvConfigInt channelConfig) where T: ChannelInfo, new(){
            // Bit 36 set means the channel is in Legacy mode, otherwise Modern. Bit 41 set means
            // both modes are supported, otherwise only the current one. Bit 37 flags time-sync
            // support.
            var ethernetAccessMode = (channelConfig.channelCapabilities & (1UL << 36)) > 0 ? EthernetAccessMode.Legacy : EthernetAccessMode.Modern;
            List<EthernetAccessMode> supportedEthernetModes;
            if((channelConfig.channelCapabilities & (1UL << 41)) > 0) {
                supportedEthernetModes = new List<EthernetAccessMode>() { EthernetAccessMode.Modern, EthernetAccessMode.Legacy};
            }else {
                supportedEthernetModes = new List<EthernetAccessMode>() { ethernetAccessMode};
            }
            return new T()
            {
                Name = MarshalHelper.FromNullTerminatedCharArray(channelConfig.trxName),
                TransceiverHardwareRevision = channelConfig.trxHwRevision,
                TransceiverType = channelConfig.trxType,
                BusType = channelConfig.channelBusCapabilities,
                IsTimeSyncSupported = (channelConfig.channelCapabilities & (1UL << 37)) != 0,
                EthernetAccessMode = ethernetAccessMode,
                SupportedEthernetAccessModes = supportedEthernetModes
            };
        }

        /// <summary>
        /// Only the upper 32 bits hold the version: the top byte is major, the next byte minor and
        /// the low 16 bits build. For example, 0x0A020015 in those bits gives 10.2.21.0.
        /// </summary>
        private static Version ConvertToVersion(ulong longVersion) {
            uint version = Convert.ToUInt32(longVersion >> 32);
            return new Version(
                Convert.ToInt32(version >> 24),
                Convert.ToInt32((version >> 16) & 0xff),
                Convert.ToInt32(version & 0xffff),
                0
                );
        }
    }
}
