using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VectorLightRPCNet;
using Xunit;
using XlDeviceAccess;
using XlDeviceAccess.Contracts;
using static VectorLightRPCNet.VectorLightRPCWrapper;

public class RemoteTests {
    /// <summary>
    /// Returns a status from ExecuteCommand that the test expects the proxy to turn into
    /// kInvalidReturnCode.
    /// </summary>
    private class LowStatusServant : BackendServant {
        public LowStatusServant(IDeviceBackend backend) : base(backend) {}
        public override int ExecuteCommand(string command) => kOutOfMemory;
    }

    private class NewerAdapter : XlApiObjectAdapter {
        public NewerAdapter(XlApi servant) : base(servant) {}

        /// <summary>
        /// Reports a minor version one above the real one, so creating a proxy to this object
        /// yields kWrongVersion.
        /// </summary>
        public override void Type(out string typeName, out int majorVersion, out int minorVersion) {
            base.Type(out typeName, out majorVersion, out minorVersion);
            minorVersion++;
        }
    }

    /// <summary>
    /// The status output carries CreateProxy's result, and the tests check it before using the
    /// proxy or instead of using it.
    /// </summary>
    private static XlApi Connect(ORB orb, string objectName, out int status) {
        orb.OpenConnection(out var h);
        status = new XlApiMgr().CreateProxy(orb, h, objectName, out var proxy);
        return (XlApi)proxy;
    }

    [Fact]
    public void EachCallThroughTheProxyReturnsWhatTheServantComputed() {
        // The C line follows the first device, so the details report one channel for that device
        // and none for the second.
        var backend = Driver.UseTable("D NetBox 201 0 1 11 1 0 0", "C ETH 1 3 0x1000 0", "D BusBridge 202 0 2 22 1 0 0");
        var orb = new ORB();
        Assert.Equal(kSuccess, new BackendServant(backend).ActivateServant(orb, "XlApi"));
        var api = Connect(orb, "XlApi", out var status);
        Assert.Equal(kSuccess, status);
        try {
            // The backup sits under the folder named for the plugin's supported type, which makes
            // it the single vaset counted below.
            Driver.WriteBackup($"{Driver.SupportedType}/If1/v2/a.vaset", "vaset a", DateTime.Now);

            Assert.Equal(kSuccess, api.DiscoverDevices(out var devices));
            var ids = JsonSerializer.Deserialize<List<DeviceBrief>>(devices).Select(d => d.Id).ToList();
            Assert.Equal(backend.GetKnownDevices().Select(d => d.Id), ids);
            Assert.Equal(kSuccess, api.GetDeviceDetails(out var details));
            Assert.Equal(new[] { 1, 0 }, JsonSerializer.Deserialize<List<DeviceInfo>>(details).Select(d => d.Channels.Count));
            Assert.Equal(kSuccess, api.WriteGpbModel(ids[0].ToString(), new Blob(new byte[] { 1, 2, 3 })));
            Assert.Equal(kSuccess, api.GetGpbModel(ids[0].ToString(), out var model));
            Assert.Equal(new byte[] { 1, 2, 3 }, model.Data);
            Assert.Equal(kFailure, api.GetGpbModel(Guid.NewGuid().ToString(), out _));
            Assert.Equal(kSuccess, api.BackupVasetCount(out var count));
            Assert.Equal(1u, count);
            Assert.Equal(kSuccess, api.GetVaset(0, out var vaset));
            Assert.Equal("vaset a", vaset);
            Assert.Equal(kFailure, api.GetVaset(1, out _));
            Assert.Equal(kSuccess, api.ExecuteCommand("-y"));
            // UseTable cleared the log, so this single entry shows that only ExecuteCommand
            // reached the driver.
            Assert.Equal(new[] { "ExecuteGenericCommand\t-y\t0" }, Driver.Calls());
        } finally {
            Directory.Delete(Path.Combine(Driver.BackupFolder, Driver.SupportedType), true);
        }
    }

    [Fact]
    public void FailuresOfTheRpcLayerArriveAsTheirCodes() {
        var backend = Driver.UseTable();
        var orb = new ORB();
        new LowStatusServant(backend).ActivateServant(orb, "XlApi");
        orb.ActivateServant("Newer", new NewerAdapter(new BackendServant(backend)));

        Assert.Equal(kInvalidReturnCode, Connect(orb, "XlApi", out _).ExecuteCommand("-y"));
        var adapter = new XlApiObjectAdapter(new BackendServant(backend));
        Assert.Equal(kNotImplemented, adapter.CallMethod(7, new VectorLightRPCNet.Buffer(), new VectorLightRPCNet.Buffer(), new ProtocolEngine()));
        Connect(orb, "Missing", out var missing);
        Assert.Equal(kObjectNotFound, missing);
        Connect(orb, "Newer", out var newer);
        Assert.Equal(kWrongVersion, newer);
    }
}
