using System.CodeDom.Compiler;
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Build;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.WebService;
using Microsoft.Build.Framework;
using Renravel.LocalAuthorizationService.Api;

namespace Renravel.Build
{
    /// <summary>
    /// Plain holder of folder overrides and generation inputs for one build; nothing here checks or
    /// fills values, so every collection property stays null until a caller assigns it.
    /// </summary>
    public class RenravelBuild
    {
        #region Properties

        /// <summary>
        /// Override the build folder if needed
        /// </summary>
        public string BuildFolder { get; set; }
        /// <summary>
        /// Override the C# folder if needed
        /// </summary>
        public string CSharpFolder { get; set; }
        /// <summary>
        /// Override the C# library folder if needed
        /// </summary>
        public string CSharpLibraryFolder { get; set; }
        /// <summary>
        /// Override the C# web folder if needed
        /// </summary>
        public string CSharpWebFolder { get; set; }
        /// <summary>
        /// Override the Il location if needed
        /// </summary>
        public string IlFolder { get; set; }
        /// <summary>
        /// Override the whether or not this is a unit test build
        /// </summary>
        public bool IsUnitTestBuild { get; set; }
        /// <summary>
        /// Use the last build if needed
        /// </summary>
        public RenravelBuild LastGraphitBuild { get; set; }
        /// <summary>
        /// The location to look for resources
        /// </summary>
        public string ResourcesFolder { get; set; }
        /// <summary>
        /// The parsed build option
        /// </summary>
        public BuildOption BuildOption { get; set; }
        /// <summary>
        /// The soap-service endpoints
        /// </summary>
        public IEnumerable<ISoapServiceProcessDefinition> SoapServiceProcessDefinitions { get; set; }
        /// <summary>
        /// The rest-service endpoints
        /// </summary>
        public IEnumerable<IProcessDefinition> RestServiceEndpoints { get; set; }
        /// <summary>
        /// The grpc-service endpoints
        /// </summary>
        public IEnumerable<IProcessDefinition> GrpcServiceEndPoints { get; set; }
        /// <summary>
        /// The mapped import definitions
        /// </summary>
        public IEnumerable<IExternalReferenceDefinition> ExternalReferenceDefinitions { get; set; }
        /// <summary>
        /// The rest-service endpoint definitions
        /// </summary>
        public IEnumerable<IRestServiceProcessDefinition> RestServiceProcessDefinitions { get; set; }
        /// <summary>
        /// The rest-service reference definitions
        /// </summary>
        public IEnumerable<IRestServiceReferenceDefinition> RestServiceReferenceDefinitions { get; set; }
        /// <summary>
        /// The grpc-service endpoint definitions
        /// </summary>
        public IEnumerable<IGrpcServiceProcessDefinition> GrpcServiceProcessDefinitions { get; set; }
        /// <summary>
        /// The grpc-service reference definitions
        /// </summary>
        public IEnumerable<IGrpcServiceReferenceDefinition> GrpcServiceReferenceDefinitions { get; set; }
        /// <summary>
        /// The build context used for communication
        /// </summary>
        public IBuildContext ProjectBuildContext { get; set; }

        /// <summary>
        /// The service models
        /// </summary>
        public List<string> ServiceModels { get; set; }

        #endregion

        /// <summary>
        /// Leaves every property at its default: strings and collections null, IsUnitTestBuild
        /// false, LastGraphitBuild null. Code reading a build made this way must handle a null
        /// collection as well as an empty one.
        /// </summary>
        public RenravelBuild()
        {
        }
    }
}
