/*
 * Runs commands against the local XL driver by choosing an overload at run time. Each public entry
 * point casts the command to dynamic, so the private overload that matches the command's concrete
 * type is picked. If no overload matches, the call falls back to a base-typed overload that
 * throws. Device commands also get the target device, and every device overload passes that
 * device's ObjectId to the wrapper call.
 */
using System;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Api;

namespace XlDeviceAccess.Shared.DeviceCommands {
    public class LocalDeviceCommandHandler : IXlCommandHandler {

        public void ExecuteDeviceCommand(DeviceBrief device, XlDeviceCommand command) {
            // The dynamic cast makes overload selection use the runtime type. A command type with
            // no dedicated overload lands on the base-typed one below and throws
            // InvalidOperationException.
            ExecuteDeviceCommandInternal(device, (dynamic)command);
        }

        private void ExecuteDeviceCommandInternal(DeviceBrief device, XlDeviceCommand command) {
            throw new InvalidOperationException($"unknown command: {command.GetType().Name}");
        }

        private void ExecuteDeviceCommandInternal(DeviceBrief device, TwinklePortLedCommand command) {
            XlWrapper.TwinklePortLed(device.ObjectId, command.PortIndex);
        }

        private void ExecuteDeviceCommandInternal(DeviceBrief device, SwitchEthernetVersionCommand command) {
            XlWrapper.SwitchEthernetVersion(device.ObjectId, (uint)command.EthernetAccessMode);
        }

        private void ExecuteDeviceCommandInternal(DeviceBrief device, TwinkleStatusLedCommand command) {
            XlWrapper.TwinkleStatusLedEx(device.ObjectId, 5);
        }

        public void ExecuteCommand(IXlCommand command) {
            // The same runtime dispatch applies here; an unhandled IXlCommand type falls through
            // to the throwing overload.
            ExecuteCommandInternal((dynamic)command);
        }

        private void ExecuteCommandInternal(IXlCommand command) {
            throw new InvalidOperationException($"unknown command: {command.GetType().Name}");
        }

        private void ExecuteCommandInternal(GenericXlCommand command) {
            XlWrapper.ExecuteGenericCommand(command.Arguments, command.WaitTime);
        }

        private void ExecuteCommandInternal(ExportDeviceSettingsCommand command) {
            // Quotes are removed before each value is wrapped in quotes, so a value cannot close
            // the quoted argument early. A null value interpolates as an empty quoted string.
            var cmd = $"-expApplCfg -filePath:\"{StripQuotes(command.Path)}\" -fileName:\"{StripQuotes(command.FileName)}\" -s";
            XlWrapper.ExecuteGenericCommand(cmd, 0);
        }

        private void ExecuteCommandInternal(BackupChannelbasedDevicesCommand command) {
            XlWrapper.ExecuteGenericCommand("-buEthCDevCfgS", 0);
        }

        private static string StripQuotes(string value) => value?.Replace("\"", string.Empty);

    }
}
