/*
 * Holds the shared state for generating data transfer definitions from a REST service description.
 * The caller sets the service information, method, service reference and operating context.
 * Generation steps then read them and record results in the initialized and generated maps, the
 * requeue counts, and the error and warning lists. The constructor creates those collections
 * empty. DependencyMap is not created here and stays null until a caller assigns it.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
	internal class RestDataTransferGenerationContext
	{
		[NotNull]
		private IList<IDataTransferDefinition> existingDataTransfers;

		[NotNull]
		public RestServiceInformation ServiceInformation { get; set; }

		[NotNull]
		public RestMethod Method { get; set; }

		public IServiceReferenceDefinition ServiceReference { get; set; }

		[NotNull]
		public IOperatingContext OperatingContext { get; set; }

		public IDictionary<RestEntity, HashSet<RestEntity>> DependencyMap { get; set; }

		public IDictionary<RestEntity, int> RequeuedItems { get; private set; }

		/// <summary>
		/// Looked up on first access and cached, so ServiceReference and OperatingContext must be
		/// set before the first read. Changing them afterwards does not refresh the list.
		/// </summary>
		public IList<IDataTransferDefinition> ExistingDataTransfers => this.existingDataTransfers
			?? (this.existingDataTransfers = DataTransferDefinitionService.Current
				.FindDefinitionsForOriginator(this.ServiceReference, null, this.OperatingContext)
				.ToList());

		[NotNull]
		public IDictionary<DataTransferDefinition, RestEntity> InitializedDataTransferMap { get; private set; }

		[NotNull]
		public IDictionary<IDataTransferDefinition, RestEntity> GeneratedDataTransferMap { get; private set; }

		[NotNull]
		public List<string> Errors { get; private set; }

		[NotNull]
		public List<string> Warnings { get; private set; }

		public bool IsRenravelWebService { get; set; }

		public RestDataTransferGenerationContext()
		{
			this.RequeuedItems = new Dictionary<RestEntity, int>();
			this.InitializedDataTransferMap = new Dictionary<DataTransferDefinition, RestEntity>();
			this.GeneratedDataTransferMap = new Dictionary<IDataTransferDefinition, RestEntity>();
			this.Errors = new List<string>();
			this.Warnings = new List<string>();
		}
	}
}
