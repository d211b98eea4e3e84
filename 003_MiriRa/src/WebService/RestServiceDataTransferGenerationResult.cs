namespace MiriRa.WebService
{
    using System.Collections.Generic;

    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using MiriRa.DataTransfer;

    ///<summary>Represents the result of generating a set of data transfer definitions that should be
    ///sufficient to support a Rest Service.</summary>
    public class RestServiceDataTransferGenerationResult
    {
        ///<summary>Gets the complete mapping of all the generated data transfer definitions and their linked Rest entities.</summary>
        public IDictionary<IDataTransferDefinition, RestEntity> GeneratedDataTransferMap { get; private set; }
        ///<summary>
        /// Gets the generated data-transfers and their generated dependencies.
        /// For more information on what a dependency is, see <seealso cref="RestService"/>.
        ///</summary>
        public IDictionary<RestEntity, HashSet<RestEntity>> DependencyMap { get; private set; }
        ///<summary>Gets the list of errors encountered while generating the data transfers.</summary>
        public IList<string> Errors { get; private set; }
        ///<summary>Gets the list of warnings encountered while generating the data transfers.</summary>
        public IList<string> Warnings { get; private set; }

        ///<summary>Constructs a new result to hold information about a data transfer generation attempt.</summary>
        public RestServiceDataTransferGenerationResult(IDictionary<RestEntity, HashSet<RestEntity>> dependencyMap,
            IDictionary<IDataTransferDefinition, RestEntity> generatedDataTransferMap, IList<string> errors,
            IList<string> warnings)
        {
            // The collections are stored as passed, with no copy and no null check, so a null
            // argument leaves that property null and later changes the caller makes to a
            // collection show through this result.
            DependencyMap = dependencyMap;
            // The private setters only fix which collection each property refers to. Any holder of
            // a returned dictionary or list can still add or remove entries.
            GeneratedDataTransferMap = generatedDataTransferMap;
            // Errors and warnings stay separate lists, so an empty Errors list can mark an attempt
            // that worked even when warnings are present.
            Errors = errors;
            Warnings = warnings;
        }

    }
}
