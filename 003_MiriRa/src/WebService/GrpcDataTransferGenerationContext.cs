using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using System.Collections.Generic;
using MiriRa.BoundedContext;
using System.Linq;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
    /// <summary>
    /// Holds the state used while generating missing data transfers for a GrpcService's methods
    /// </summary>
    public class GrpcDataTransferGenerationContext
    {
        #region Fields
        /// <summary>
        /// These backing fields carry no checks; any of them may be null until assigned.
        /// </summary>
        private GrpcServiceInformation serviceInformation;
        private GrpcMethod method;
        /// <summary>
        /// Stays null until ExistingDataTransfers is first read, and is then filled from the model.
        /// </summary>
        private IList<IDataTransferDefinition> dataTransfers;
        private IServiceReferenceDefinition serviceReference;
        private IOperatingContext operatingContext;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the information about the service
        /// </summary>
        public GrpcServiceInformation ServiceInformation
        {
            get { return this.serviceInformation; }
            set { this.serviceInformation = value; }
        }

        /// <summary>
        /// Gets or sets the method the user wants to consider
        /// </summary>
        public GrpcMethod Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// Gets or sets the service reference that corresponds to the service description we are completing
        /// </summary>
        public IServiceReferenceDefinition ServiceReference
        {
            get { return serviceReference; }
            set { serviceReference = value; }
        }
        
        /// <summary>
        /// Gets or sets the operating context to be used for the data transfer definition service's call to return data transfers
        /// originating out of this service reference.
        /// </summary>
        public IOperatingContext OperatingContext
        {
            get { return operatingContext; }
            set { operatingContext = value; }
        }
        
        /// <summary>
        /// Gets or sets the dependency map as currently computed.
        /// </summary>
        public IDictionary<GrpcEntity, HashSet<GrpcEntity>> DependencyMap { get; set; }

        /// <summary>
        /// Gets the number of times an item has been requeued
        /// </summary>
        public IDictionary<GrpcEntity, int> RequeuedItems { get; private set; }

        /// <summary>
        /// Gets the data transfers that currently exist in the model for the service reference participating
        /// in the generation.
        /// </summary>
        public IList<IDataTransferDefinition> ExistingDataTransfers
        {
            get
            {
                // The lookup runs once, on first read, and the list is cached; later changes to
                // ServiceReference or OperatingContext do not refresh it. Set both before the
                // first read, because the query uses whichever values they hold at that moment. A
                // null result is also re-queried on every read, since the ?? check treats it as
                // not cached.
                return this.dataTransfers ??
                       (this.dataTransfers =
                           DataTransferDefinitionService.Current.FindDefinitionsForOriginator(ServiceReference, null, OperatingContext)
                               .ToList());
            }
        }

        /// <summary>
        /// Gets the map of existing data transfers to GrpcEntity representations.
        /// </summary>
        public IDictionary<DataTransferDefinition, GrpcEntity> InitializedDataTransferMap { get; private set; }

        /// <summary>
        /// Gets a mapping between the generated data transfer definitions
        /// and their GrpcEntity representation.
        /// </summary>
        public IDictionary<IDataTransferDefinition, GrpcEntity> GeneratedDataTransferMap { get; private set; }

        /// <summary>
        /// Gets a sequence of string representations of errors encountered during the generation process
        /// </summary>
        public List<string> Errors { get; private set; }

        /// <summary>
        /// Gets a sequence of string representations of warnings encountered during the generation process
        /// </summary>
        public List<string> Warnings { get; private set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether or not to assume the service is a Renravel service.
        /// </summary>
        public bool IsRenravelWebService { get; set; }

        #endregion

        /// <summary>
        /// Creates a new instance of the GrpcDataTransferGenerationContext.
        /// </summary>
        public GrpcDataTransferGenerationContext()
        {
            // Every collection except DependencyMap is created here, so callers can add to them
            // without null checks. DependencyMap stays null until it is assigned.
            RequeuedItems = new Dictionary<GrpcEntity, int>();
            // Definitions created during generation go here, apart from the existing ones that
            // ExistingDataTransfers loads from the model.
            GeneratedDataTransferMap = new Dictionary<IDataTransferDefinition, GrpcEntity>();
            // Keyed by the concrete DataTransferDefinition type, while GeneratedDataTransferMap is
            // keyed by the interface, so entries cannot be moved between the two maps without a
            // cast.
            InitializedDataTransferMap = new Dictionary<DataTransferDefinition, GrpcEntity>();
            Errors = new List<string>();
            Warnings = new List<string>();
        }
    }
}
