using System;
using System.IO;
using System.Runtime.InteropServices;
using Vector.HardwareConfigurator.Plugins;
using Xunit;
using XlDeviceAccess.Shared;
using XlDeviceAccess.Shared.DeviceCommands;

// The tests share the driver stand-in's environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points the driver stand-in at a device table and a call log of the test's own, set where the
/// native side reads them, and writes backups where the backend looks for them.
/// </summary>
internal static class Driver {
    private static readonly string Folder = Directory.CreateTempSubdirectory("xldriver").FullName;
    private static readonly string LogPath = Path.Combine(Folder, "calls.log");

    public static readonly string SupportedType = "Supported" + Guid.NewGuid().ToString("N");
    public static readonly string BackupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Vector\Hardware Configuration\");

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    public static LocalDeviceBackend UseTable(params string[] lines) {
        var table = Path.Combine(Folder, "devices.txt");
        File.WriteAllLines(table, lines);
        File.Delete(LogPath);
        setenv("XLDRIVER_DEVICES", table, 1);
        setenv("XLDRIVER_LOG", LogPath, 1);
        return new LocalDeviceBackend(new LocalDeviceCommandHandler(), new PluginApiService(SupportedType));
    }

    public static string[] Calls() => File.Exists(LogPath) ? File.ReadAllLines(LogPath) : new string[0];

    public static void WriteBackup(string relativePath, string content, DateTime written) {
        var path = Path.Combine(BackupFolder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
        File.SetLastWriteTime(path, written);
    }
}
