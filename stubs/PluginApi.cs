// Stand-in for the host program's plug-in API (Vector.HardwareConfigurator.Plugins): the host
// hands an IPluginApiService to what it loads. Only the call that LocalDeviceBackend makes.
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Plugins {
    public interface IPluginApiService {
        /// <summary>
        /// The names of the hardware types that the host supports.
        /// </summary>
        IEnumerable<string> GetSupportedHWType();
    }

    /// <summary>
    /// Answers the hardware type names it is given.
    /// </summary>
    public class PluginApiService : IPluginApiService {
        private readonly string[] mSupportedHWTypes;

        public PluginApiService(params string[] supportedHWTypes) {
            mSupportedHWTypes = supportedHWTypes;
        }

        public IEnumerable<string> GetSupportedHWType() => mSupportedHWTypes;
    }
}
