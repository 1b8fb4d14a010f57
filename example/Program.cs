// Example caller of the library: runs each job once on the driver stand-in, with the device table
// that XLDRIVER_DEVICES names, and prints what comes back.
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vector.HardwareConfigurator.Plugins;
using VectorLightRPCNet;
using XlDeviceAccess;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared;
using XlDeviceAccess.Shared.DeviceCommands;

// Enum members print by name, for example ConnectionType as Local rather than 0.
var json = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
// The three names are the hardware types that the host reports as supported.
var backend = new LocalDeviceBackend(new LocalDeviceCommandHandler(), new PluginApiService("NetBox", "BusBridge", "PortSwitch"));

var discovered = backend.DiscoverDevices().ToList();
// Discovering twice shows that a device keeps its Id across discoveries.
var again = backend.DiscoverDevices().ToList();
Console.WriteLine($"1. {discovered.Count} devices discovered; the same Ids again: {discovered.Select(d => d.Id).SequenceEqual(again.Select(d => d.Id))}");
// Known devices include every device discovered so far.
foreach (var device in backend.GetKnownDevices()) Console.WriteLine($"   known: {device.ObjectId} {device.Id}");

var details = backend.GetDeviceDetails().ToList();
// Each detail then serves as the parent whose connected devices are listed next.
foreach (var device in details) Console.WriteLine($"2. {JsonSerializer.Serialize(device, json)}");

foreach (var device in details) {
    // ConnectedDevices takes an int type and index, so the uint fields are cast.
    foreach (var connected in backend.ConnectedDevices((int)device.Type, (int)device.HardwareIndex)) {
        Console.WriteLine($"3. behind {device.ObjectId}: {JsonSerializer.Serialize(connected, json)}");
    }
}

// With an empty device table this indexer throws, and nothing after it runs.
var target = discovered[0];
backend.WriteGpbModel(target.Id, Encoding.UTF8.GetBytes($"model of {target.ObjectId}"));
Console.WriteLine($"4. {Encoding.UTF8.GetString(backend.GetGpbModel(target.Id))}");

IXlCommand[] commands = {
    new TwinklePortLedCommand { DeviceId = target.Id, PortIndex = 1 },
    new TwinkleStatusLedCommand { DeviceId = target.Id },
    new SwitchEthernetVersionCommand { DeviceId = target.Id, EthernetAccessMode = EthernetAccessMode.Legacy },
    new GenericXlCommand { Arguments = "-listDevices", WaitTime = 100 },
    new ExportDeviceSettingsCommand { Path = "/tmp", FileName = "settings.xml" },
    new BackupChannelbasedDevicesCommand()
};
// Commands run in array order, and the first one that throws ends the program.
foreach (var command in commands) {
    backend.ExecuteCommand(command);
    Console.WriteLine($"5. {command.GetType().Name} executed");
}

var vasets = backend.GetBackupVasetContents().ToList();
Console.WriteLine($"6. {vasets.Count} backup vaset(s)");
vasets.ForEach(content => Console.WriteLine($"   {content}"));

// The same backend served over the RPC library and called through a proxy.
var orb = new ORB();
// The servant is registered under XlApi, the name CreateProxy looks up below.
new BackendServant(backend).ActivateServant(orb, "XlApi");
orb.OpenConnection(out var h);
Report("CreateProxy", new XlApiMgr().CreateProxy(orb, h, "XlApi", out var proxy), "");
var api = (XlApi)proxy;
Report("DiscoverDevices", api.DiscoverDevices(out var devicesJson), devicesJson);
Report("GetDeviceDetails", api.GetDeviceDetails(out var detailsJson), detailsJson);
Report("WriteGpbModel", api.WriteGpbModel(target.Id.ToString(), new Blob(Encoding.UTF8.GetBytes("remote model"))), "");
// If the call failed, model may be null, so an empty array is decoded instead.
Report("GetGpbModel", api.GetGpbModel(target.Id.ToString(), out var model), Encoding.UTF8.GetString(model?.Data ?? new byte[0]));
Report("BackupVasetCount", api.BackupVasetCount(out var count), count);
Report("GetVaset", api.GetVaset(0, out var vaset), vaset);
Report("ExecuteCommand", api.ExecuteCommand("-listDevices"), "");
// A fresh Guid names no discovered device, so this call is expected to take Report's failure
// branch.
Report("GetGpbModel", api.GetGpbModel(Guid.NewGuid().ToString(), out _), "");

// Prints the result on kSuccess, otherwise the message that DeviceRpcException builds from the
// function name and status.
static void Report(string function, int status, object result) {
    Console.WriteLine(status == VectorLightRPCWrapper.kSuccess ? $"7. {function}: ok {result}" : $"7. {new DeviceRpcException(function, status).Message}");
}
