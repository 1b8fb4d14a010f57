/*
 * Tests the local backend against a scripted driver. Driver.UseTable sets the table the driver
 * reports and returns a backend, and Driver.Calls lists the driver commands received. A D line is
 * a device, and the C lines after it are its channels. Its third and fourth fields are hardware
 * type and index, and a trailing Parent:index puts it behind that parent. Backup tests write files
 * under Driver.BackupFolder and delete them afterward.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared.DeviceCommands;

/// <summary>
/// Channel lines: bus 0x1000 is Ethernet; capability bit 36 (0x1000000000) legacy mode now,
/// bit 37 (0x2000000000) time sync, bit 41 (0x20000000000) both modes supported.
/// </summary>
public class BackendTests {
    /// <summary>
    /// No handler knows these two command types.
    /// </summary>
    private class UnhandledDeviceCommand : XlDeviceCommand {}
    private class UnhandledCommand : IXlCommand {}

    [Fact]
    public void DiscoveryReportsTheDevicesReachedDirectlyWithStableIds() {
        // The PortSwitch is behind NetBox, so discovery leaves it out; type 99 has no
        // HardwareName, and its object id is expected with an empty name.
        var backend = Driver.UseTable(
            "D NetBox 201 0 1 11 1 0 0",
            "D Nameless 99 3 2 22 1 0 0",
            "D PortSwitch 203 0 3 33 1 0 0 NetBox:0");

        var first = backend.DiscoverDevices().ToList();
        Assert.Equal(new[] { "/device:NetBox/hwindex:0", "/device:/hwindex:3" }, first.Select(d => d.ObjectId));
        Assert.Equal(new uint[] { 11, 22 }, first.Select(d => d.SerialNumber));

        // BusBridge shifts Nameless to position 2, so Ids must follow devices, not positions.
        Driver.UseTable("D NetBox 201 0 1 11 1 0 0", "D BusBridge 202 1 4 44 1 0 0", "D Nameless 99 3 2 22 1 0 0");
        var second = backend.DiscoverDevices().ToList();
        Assert.Equal(first[0].Id, second[0].Id);
        Assert.Equal(first[1].Id, second[2].Id);
        Assert.DoesNotContain(second[1].Id, first.Select(d => d.Id));
        // Known devices accumulate to NetBox, Nameless and BusBridge; the PortSwitch was never
        // discovered.
        Assert.Equal(3, backend.GetKnownDevices().Count());
    }

    [Fact]
    public void DetailsTakeEachDevicesOwnChannelsAndItsFirstEthernetChannel() {
        var backend = Driver.UseTable(
            "D NetBox 201 0 1 11 2 0 0",
            "C CAN-0 1 2 0x1 0",
            "C ETH-A 1 3 0x1000 0x21000000000",
            "C ETH-B 1 3 0x1000 0",
            "D BusBridge 202 0 2 22 1 0x0A02000500000000 0x01000000",
            "C CAN-1 1 2 0x1 0x2000000000");

        var details = backend.GetDeviceDetails().ToList();

        var netBox = details[0];
        Assert.Equal(new[] { "CAN-0", "ETH-A", "ETH-B" }, netBox.Channels.Select(c => c.Name));
        // No NetBox channel has bit 37, while CAN-1's 0x2000000000 is exactly bit 37.
        Assert.False(netBox.IsTimeSyncSupported);
        Assert.Equal(ConnectionType.Local, netBox.ConnectionType);
        // Device-level modes come from ETH-A, the first Ethernet channel; ETH-B, lacking bit 41,
        // lists only Modern.
        Assert.Equal(EthernetAccessMode.Legacy, netBox.EthernetAccessMode);
        Assert.Equal(new[] { EthernetAccessMode.Modern, EthernetAccessMode.Legacy }, netBox.SupportedEthernetAccessModes);
        Assert.Equal(new[] { EthernetAccessMode.Modern }, netBox.Channels[2].SupportedEthernetAccessModes);

        var busBridge = details[1];
        Assert.Equal(new[] { "CAN-1" }, busBridge.Channels.Select(c => c.Name));
        Assert.True(busBridge.IsTimeSyncSupported);
        Assert.Equal(new Version(10, 2, 5, 0), busBridge.DriverVersion);
        Assert.Equal(ConnectionType.Network, busBridge.ConnectionType);
        // With no Ethernet channel, the mode is Undefined and the list is empty rather than null.
        Assert.Equal(EthernetAccessMode.Undefined, busBridge.EthernetAccessMode);
        Assert.Empty(busBridge.SupportedEthernetAccessModes);
    }

    [Fact]
    public void ConnectedDevicesAreTheDevicesBehindTheOneGiven() {
        var backend = Driver.UseTable(
            "D NetBox 201 0 1 11 1 0 0",
            "D BusBridge 202 0 2 22 1 0 0",
            "D PortSwitch 203 0 3 33 1 0 0 NetBox:0",
            "C PORT-0 1 3 0x1000 0",
            "D PortSwitch 203 2 3 35 1 0 0 BusBridge:0",
            "C PORT-2 1 3 0x1000 0",
            "D PortSwitch 203 1 3 34 1 0 0 NetBox:0",
            "C PORT-1 1 3 0x1000 0");

        // Only the two PortSwitches tagged NetBox:0 count, each with the channel line after it;
        // there is no parent of type 202 at index 7, so that call gives an empty result, not an
        // error.
        var behindNetBox = backend.ConnectedDevices(201, 0).ToList();
        Assert.Equal(new uint[] { 0, 1 }, behindNetBox.Select(d => d.HardwareIndex));
        Assert.Equal(new[] { "PORT-0", "PORT-1" }, behindNetBox.Select(d => d.Channels.Single().Name));
        Assert.Equal(new uint[] { 2 }, backend.ConnectedDevices(202, 0).Select(d => d.HardwareIndex));
        Assert.Empty(backend.ConnectedDevices(202, 7));
    }

    [Fact]
    public void AModelWrittenToADeviceReadsBackFromItAlone() {
        var backend = Driver.UseTable("D NetBox 201 0 1 11 1 0 0", "D BusBridge 202 0 2 22 1 0 0");
        var devices = backend.DiscoverDevices().ToList();
        // Read before the write, so the later check shows the write left this device alone.
        var otherModel = backend.GetGpbModel(devices[1].Id);

        backend.WriteGpbModel(devices[0].Id, Encoding.UTF8.GetBytes("model A"));

        Assert.Equal("model A", Encoding.UTF8.GetString(backend.GetGpbModel(devices[0].Id)));
        Assert.Equal(otherModel, backend.GetGpbModel(devices[1].Id));
        Assert.Throws<ArgumentException>(() => backend.GetGpbModel(Guid.NewGuid()));
    }

    [Fact]
    public void EachCommandReachesTheDriverWithItsOwnArguments() {
        var backend = Driver.UseTable("D NetBox 201 0 1 11 1 0 0", "D BusBridge 202 0 2 22 1 0 0");
        // Last() is the BusBridge, so device commands address /device:BusBridge/hwindex:0.
        var target = backend.DiscoverDevices().Last().Id;

        backend.ExecuteCommand(new TwinklePortLedCommand { DeviceId = target, PortIndex = 3 });
        backend.ExecuteCommand(new TwinkleStatusLedCommand { DeviceId = target });
        backend.ExecuteCommand(new SwitchEthernetVersionCommand { DeviceId = target, EthernetAccessMode = EthernetAccessMode.Legacy });
        backend.ExecuteCommand(new GenericXlCommand { Arguments = "-x \"a\"", WaitTime = 250 });
        backend.ExecuteCommand(new ExportDeviceSettingsCommand { Path = "/tmp/\"a\" b", FileName = "\"cfg\".xml" });
        backend.ExecuteCommand(new BackupChannelbasedDevicesCommand());

        // Each call is the function, the object id or arguments, and a number, tab-separated. The
        // status LED gets duration 5 though the command sets none, Legacy goes as 1, and export
        // strips quotes from path and file name, then quotes each.
        Assert.Equal(new[] {
            "TwinklePortLed\t/device:BusBridge/hwindex:0\t3",
            "TwinkleStatusLedEx\t/device:BusBridge/hwindex:0\t5",
            "SwitchEthernetVersion\t/device:BusBridge/hwindex:0\t1",
            "ExecuteGenericCommand\t-x \"a\"\t250",
            "ExecuteGenericCommand\t-expApplCfg -filePath:\"/tmp/a b\" -fileName:\"cfg.xml\" -s\t0",
            "ExecuteGenericCommand\t-buEthCDevCfgS\t0"
        }, Driver.Calls());
    }

    [Fact]
    public void CommandsThatCannotRunFailWithoutReachingTheDriver() {
        var backend = Driver.UseTable("D NetBox 201 0 1 11 1 0 0");
        var target = backend.DiscoverDevices().Single().Id;

        // Each refusal happens before the driver: an unknown Guid as ArgumentException, an
        // unhandled command type as InvalidOperationException.
        Assert.Throws<ArgumentException>(() => backend.ExecuteCommand(new TwinklePortLedCommand { DeviceId = Guid.NewGuid() }));
        Assert.Throws<InvalidOperationException>(() => backend.ExecuteCommand(new UnhandledDeviceCommand { DeviceId = target }));
        Assert.Throws<InvalidOperationException>(() => backend.ExecuteCommand(new UnhandledCommand()));
        Assert.Empty(Driver.Calls());

        // The backend still knows the NetBox Id, so the call reaches the driver; its non-zero
        // status becomes an ExternalException naming the native function.
        Driver.UseTable("D BusBridge 202 0 2 22 1 0 0");
        var refused = Assert.Throws<ExternalException>(() => backend.ExecuteCommand(new TwinkleStatusLedCommand { DeviceId = target }));
        Assert.Contains("xlTwinkleStatusLedEx", refused.Message);
    }

    [Fact]
    public void BackupsAreTheNewestVasetOfEachInterfaceOfASupportedType() {
        // A unique name cannot clash with a real type or leftover files.
        var unsupportedType = "Other" + Guid.NewGuid().ToString("N");
        var now = DateTime.Now;
        try {
            // Only .vaset files in an interface's v2 folder count, and the newest by its given
            // time wins. The newer .txt, the .vaset outside v2 and the unsupported type are
            // ignored.
            Driver.WriteBackup($"{Driver.SupportedType}/If1/v2/old.vaset", "if1 old", now.AddHours(-2));
            Driver.WriteBackup($"{Driver.SupportedType}/If1/v2/new.vaset", "if1 new", now.AddHours(-1));
            Driver.WriteBackup($"{Driver.SupportedType}/If1/v2/newer.txt", "if1 not a vaset", now);
            Driver.WriteBackup($"{Driver.SupportedType}/If1/outside.vaset", "if1 outside v2", now);
            Driver.WriteBackup($"{Driver.SupportedType}/If2/v2/only.vaset", "if2", now);
            Driver.WriteBackup($"{unsupportedType}/If3/v2/only.vaset", "unsupported", now);

            // Result order is not asserted, so it is sorted.
            var contents = Driver.UseTable().GetBackupVasetContents().OrderBy(c => c);

            Assert.Equal(new[] { "if1 new", "if2" }, contents);
        } finally {
            // Runs even when an assertion fails.
            Directory.Delete(Path.Combine(Driver.BackupFolder, Driver.SupportedType), true);
            Directory.Delete(Path.Combine(Driver.BackupFolder, unsupportedType), true);
        }
    }
}
