/*
 * Plain settable data holder for an application's id, source path, executable name, version and
 * program options.
 */
using System;

namespace XlDeviceAccess.Shared {
    public class XlApiServerInfo {
        public string ApplicationId { get; set; }
        public string SourcePath { get; set; }
        public string ExecutableName { get; set; }
        public Version Version { get; set; }
        public string ProgramOptions { get; set; }
    }
}
