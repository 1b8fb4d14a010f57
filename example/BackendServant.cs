/*
 * Serves an IDeviceBackend as an XlApi servant. Each override passes its backend call through Run:
 * a normal return gives kSuccess, and a thrown exception gives kFailure with a default out value.
 * Device lists go out as JSON text, and GPB models go out as Blobs.
 */
using System;
using System.Linq;
using System.Text.Json;
using VectorLightRPCNet;
using XlDeviceAccess;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared.DeviceCommands;

/// <summary>
/// The example's servant: serves a device backend over XlApi. It only forwards each call to the
/// backend, and a call that throws answers kFailure. A remote command is a generic command's
/// arguments.
/// </summary>
public class BackendServant : XlApiServant {
    private readonly IDeviceBackend mBackend;

    public BackendServant(IDeviceBackend backend) {
        mBackend = backend;
    }

    /// <summary>
    /// Catches every exception, so a malformed device uid that Guid.Parse rejects also answers
    /// kFailure.
    /// </summary>
    private static int Run<T>(Func<T> call, out T result) {
        try {
            result = call();
            return VectorLightRPCWrapper.kSuccess;
        } catch (Exception) {
            result = default;
            return VectorLightRPCWrapper.kFailure;
        }
    }

    public override int DiscoverDevices(out string data) => Run(() => JsonSerializer.Serialize(mBackend.DiscoverDevices()), out data);

    public override int GetDeviceDetails(out string data) => Run(() => JsonSerializer.Serialize(mBackend.GetDeviceDetails()), out data);

    public override int GetGpbModel(string deviceUid, out Blob data) => Run(() => new Blob(mBackend.GetGpbModel(Guid.Parse(deviceUid))), out data);

    /// <summary>
    /// Void backend calls return a dummy true so they fit Func&lt;T&gt;; that result is discarded.
    /// </summary>
    public override int WriteGpbModel(string deviceUid, Blob data) => Run(() => { mBackend.WriteGpbModel(Guid.Parse(deviceUid), data.Data); return true; }, out _);

    public override int BackupVasetCount(out uint count) => Run(() => (uint)mBackend.GetBackupVasetContents().Count(), out count);

    /// <summary>
    /// The contents are fetched again on each call. An index at or beyond their count makes
    /// ElementAt throw, which answers kFailure.
    /// </summary>
    public override int GetVaset(uint index, out string fileContent) => Run(() => mBackend.GetBackupVasetContents().ElementAt((int)index), out fileContent);

    public override int ExecuteCommand(string command) => Run(() => { mBackend.ExecuteCommand(new GenericXlCommand { Arguments = command }); return true; }, out _);
}
