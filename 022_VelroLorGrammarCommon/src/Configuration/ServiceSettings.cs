using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the service settings that will be used to generate source code
    /// </summary>
    public class ServiceSettings : IServiceSettings
    {
        /// <summary>
        /// Gets or sets whether or not Grpc support is required
        /// </summary>
        public bool RequiresGrpcExposureSupport { get; set; }

        /// <summary>
        /// Gets or sets whether or not REST support is required
        /// </summary>
        public bool RequiresRestExposureSupport { get; set; }

        /// <summary>
        /// Gets or sets whether or not SOAP support is required
        /// </summary>
        public bool RequiresSoapSupport { get; set; }

        /// <summary>
        /// Gets or sets the service models
        /// </summary>
        public List<string> ServiceModels { get; set; }
    }
}
