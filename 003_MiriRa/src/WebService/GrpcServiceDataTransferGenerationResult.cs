using System.Collections.Generic;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
    /// <summary>
    /// Represents the result of generating data transfers missing from a service description
    /// </summary>
    public class GrpcServiceDataTransferGenerationResult
    {
        #region Properties

        /// <summary>
        /// Gets a simple dictionary that associates any generated data transfers
        /// with the GrpcEntity representations of their definitions.
        /// </summary>
        public IDictionary<IDataTransferDefinition, GrpcEntity> GeneratedDataTransferMap { get; private set; }

        /// <summary>
        /// Gets the dependency map used in the generation of the service.
        /// </summary>
        public IDictionary<GrpcEntity, HashSet<GrpcEntity>> DependencyMap { get; private set; }

        /// <summary>
        /// Gets the sequence of error messages encountered during the service description generation
        /// </summary>
        public IList<string> Errors { get; private set; }

        /// <summary>
        /// Gets the sequence of warning messages encountered during the service description generation
        /// </summary>
        public IList<string> Warnings { get; private set; }
        #endregion

        /// <summary>
        /// Creates a new instance of the GrpcServiceDataTransferGenerationResult.
        /// </summary>
        /// <param name="dependencyMap">The dependency map.</param>
        /// <param name="generatedDataTransferMap">A simple dictionary containing map of generated data transfer definitions to their respective GrpcEntity counterparts</param>
        /// <param name="errors">The error messages.</param>
        /// <param name="warnings">The warning messages.</param>
        public GrpcServiceDataTransferGenerationResult(IDictionary<GrpcEntity, HashSet<GrpcEntity>> dependencyMap,
            IDictionary<IDataTransferDefinition, GrpcEntity> generatedDataTransferMap, IList<string> errors, IList<string> warnings)
        {
            // The arguments are stored as given, without copies or null checks. A caller that
            // passes the context's own collections shares them, so later changes to those
            // collections show up in this result.
            this.DependencyMap = dependencyMap;
            this.GeneratedDataTransferMap = generatedDataTransferMap;
            // Errors and Warnings are exposed as IList, so a caller that receives this result can
            // still add or remove messages.
            this.Errors = errors;
            this.Warnings = warnings;
        }
    }
}
