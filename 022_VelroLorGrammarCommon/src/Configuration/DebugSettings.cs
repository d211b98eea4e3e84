using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the debug settings for deployment
    /// </summary>
    public class DebugSettings : IDebugSettings
    {
        /// <summary>
        /// Gets or sets the port number that Renravel is running on
        /// </summary>
        public int RenravelPortNumber { get; set; }

        /// <summary>
        /// Gets or sets the Checksum for Renravel.Runtime
        /// </summary>
        public string RenravelRuntimeChecksum { get; set; }
    }
}
