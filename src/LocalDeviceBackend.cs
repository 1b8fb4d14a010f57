/*
 * Exposes locally attached XL devices, built from the driver configuration that XlWrapper returns.
 * Each converted device is cached in a list so that it keeps one Guid across repeated queries.
 * Guid lookups, model reads and writes, and device commands work only for devices that a discovery
 * or detail query has already cached. Other commands go straight to the injected handler. Backup
 * contents come from the newest settings file in each interface folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared.DeviceCommands;
using Vector.HardwareConfigurator.Plugins;

namespace XlDeviceAccess.Shared {

    public class LocalDeviceBackend : ILocalDeviceBackend, IDeviceBackend {

        /// <summary>
        /// Bit 12 of a channel's bus-capability mask; a channel with this bit set counts as the
        /// Ethernet channel.
        /// </summary>
        protected internal const int ETHERNET_BUS_TYPE = 1 << 12;

        private readonly IXlCommandHandler _commandHandler;
        private readonly IPluginApiService mPluginApiService;
        /// <summary>
        /// Uses common application data when the common documents folder is missing. The path is
        /// computed once per instance.
        /// </summary>
        private readonly string mPublicConfigurationPath = Path.Combine(Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Vector\Hardware Configuration\");
        private readonly List<DeviceBrief> _localDevices = new List<DeviceBrief>();

        public LocalDeviceBackend(IXlCommandHandler commandHandler, IPluginApiService pluginApiService) {
            _commandHandler = commandHandler;
            mPluginApiService = pluginApiService;
        }

        private void SetDeviceId(DeviceBrief device) {
            // Devices are matched on type, name and serial number. A rediscovered device takes the
            // cached Guid, but the cached entry is kept rather than replaced, so it holds the
            // field values from its first sighting.
            var knownDevice = _localDevices.SingleOrDefault(d => d.Type == device.Type && d.Name == device.Name && d.SerialNumber == device.SerialNumber);
            if (knownDevice != null) {
                device.Id = knownDevice.Id;
            } else {
                device.Id = Guid.NewGuid();
                _localDevices.Add(device);
            }
        }

        public IEnumerable<DeviceBrief> GetKnownDevices() => _localDevices;

        /// <summary>
        /// Lazy: the driver is queried and Guids are assigned only when the caller enumerates, and
        /// again on each new enumeration.
        /// </summary>
        public IEnumerable<DeviceBrief> DiscoverDevices() {
            var (xlDeviceDrvConfigs, _) = XlWrapper.GetDriverConfigEx();
            foreach (var deviceConfig in xlDeviceDrvConfigs) {
                var device = deviceConfig.ConvertToBrief();
                SetDeviceId(device);
                yield return device;
            }
        }

        public IEnumerable<DeviceInfo> GetDeviceDetails() {
            var (devicesConfigs, channelConfigs) = XlWrapper.GetDriverConfigEx();
            return DeviceInfos(devicesConfigs, channelConfigs);
        }

        public IEnumerable<DeviceInfo> ConnectedDevices(int hwType, int hwIndex) {
            var (devices, channels) = XlWrapper.GetDriverConfigExFixedSize();
            var d = devices.devices.SingleOrDefault(c => c.hwType == hwType && c.hwIndex == hwIndex);
            // The parent's remoteDeviceStartIndex and remoteDeviceCount select a slice of the same
            // device table. For example, start 3 and count 2 return entries 3 and 4.
            var connectedDevices = devices.devices.Skip((int)d.remoteDeviceStartIndex).Take((int)d.remoteDeviceCount);
            return DeviceInfos(connectedDevices, channels.channels);
        }

        private IEnumerable<DeviceInfo> DeviceInfos(IEnumerable<XLDeviceDrvConfigInt> connectedDevices, XLChannelDrvConfigInt[] channelConfig) {

            foreach (var deviceConfig in connectedDevices) {
                DeviceInfo device = deviceConfig.ConvertTo<DeviceInfo>();
                SetDeviceId(device);

                var channels = new List<ChannelInfo>();
                // Each device owns a contiguous channel range that begins at channelStartIndex;
                // start 4 with count 2 takes channels 4 and 5.
                for (var j = deviceConfig.channelStartIndex; j < deviceConfig.channelStartIndex + deviceConfig.channelCount; j++) {
                    channels.Add(channelConfig[j].ConvertTo<ChannelInfo>());
                }

                device.Channels = channels;
                device.IsTimeSyncSupported = channels.Any(c => c.IsTimeSyncSupported);
                // Only the first Ethernet channel supplies the access modes. With no Ethernet
                // channel, the device reports Undefined and an empty list.
                var ethernetChannel = channels.FirstOrDefault(c => (c.BusType & ETHERNET_BUS_TYPE) != 0);

                device.EthernetAccessMode = ethernetChannel?.EthernetAccessMode ?? EthernetAccessMode.Undefined;
                device.SupportedEthernetAccessModes = ethernetChannel?.SupportedEthernetAccessModes ?? new List<EthernetAccessMode>();
                yield return device;
            }
        }

        private DeviceBrief GetDevice(Guid uid)
        {
            // Only Guids issued by SetDeviceId resolve; any other Guid throws ArgumentException.
            var device = _localDevices.SingleOrDefault(d => d.Id == uid);
            if (device == null) {
                throw new ArgumentException("no such device");
            }

            return device;
        }

        public byte[] GetGpbModel(Guid deviceUid) {
            var device = GetDevice(deviceUid);
            return XlWrapper.ReadGpbModel(device.ObjectId);        
        }

        public void WriteGpbModel(Guid deviceUid, byte[] data) {
            var device = GetDevice(deviceUid);
            XlWrapper.WriteGpbModel(device.ObjectId, data);
        }


        public void ExecuteCommand(IXlCommand command) {
            // A device command's DeviceId is resolved first, so an unknown device throws before
            // the handler runs.
            if (command is XlDeviceCommand deviceCommand) {                
                var knownDevice = GetDevice(deviceCommand.DeviceId);
                _commandHandler.ExecuteDeviceCommand(knownDevice, deviceCommand);
            } else {
                _commandHandler.ExecuteCommand(command);
            }
        }

        public IEnumerable<string> GetBackupVasetContents()
            => MostRecentVasetPaths()
                .Select(File.ReadAllText);

        private IEnumerable<string> MostRecentVasetPaths()
        {
            // Creating the folder first keeps EnumerateDirectories from throwing when the folder
            // does not exist yet.
            Directory.CreateDirectory(mPublicConfigurationPath);

            // Walks root/hardware type/interface/v2/ and yields, for each interface, the .vaset
            // file with the latest write time. Type folders missing from the plugin's supported
            // list are skipped, as are interfaces with no v2 folder or no .vaset file.
            return Directory.EnumerateDirectories(mPublicConfigurationPath)
                .Where(f => mPluginApiService.GetSupportedHWType().Contains(new DirectoryInfo(f).Name))
                .SelectMany(Directory.EnumerateDirectories)
                .Select(f => Path.Combine(f, "v2/"))
                .Where(Directory.Exists)
                .Select(specificInterfaceDirectory => Directory.EnumerateFiles(specificInterfaceDirectory)
                    .Where(file => file.EndsWith(".vaset"))
                    .OrderByDescending(File.GetLastWriteTime)
                    .FirstOrDefault())
                .Where(p => !string.IsNullOrEmpty(p));
        }
    }
}
