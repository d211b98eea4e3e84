/*
 * Holds the mutable state shared while data transfers are generated for an external reference and
 * method: the inputs (reference details, definition, operating context, dependency map), maps of
 * requeued entities and of initialized and generated transfers, and accumulated error and warning
 * messages. The constructor creates the requeue map, both transfer maps and both message lists.
 * The dependency map and the inputs stay null until a caller assigns them. Existing transfers are
 * loaded lazily from the data transfer definition service the first time they are read.
 */
namespace MiriRa.ExternalService.ExternalReference
{
	using System.Collections.Generic;
	using System.Linq;
	using BoundedContext;
	using DataTransfer;
	using Renravel.Common.Utility.ExternalBehavior.ExternalReference;

	public class ExternalReferenceDataTransferGenerationContext
	{
		private IList<IDataTransferDefinition> m_ExistingDataTransfers;
		private ExternalReferenceDetailInformation m_ExternalReference;
		private ExternalMethod m_Method;
		private IExternalReferenceDefinition m_ExternalReferenceDefinition;
		private IOperatingContext m_OperatingContext;
		private IDictionary<ExternalEntity, HashSet<ExternalEntity>> m_DependencyMap;
		private IDictionary<ExternalEntity, int> m_RequeuedItems;
		private IDictionary<DataTransferDefinition, ExternalEntity> m_InitializedDataTransferMap;
		private IDictionary<IDataTransferDefinition, ExternalEntity> m_GeneratedDataTransferMap;
		private List<string> m_Errors;
		private List<string> m_Warnings;

		public ExternalReferenceDetailInformation ExternalReferenceInformation
		{
			get { return this.m_ExternalReference; }
			set { this.m_ExternalReference = value; }
		}

		public ExternalMethod Method
		{
			get { return this.m_Method; }
			set { this.m_Method = value; }
		}

		public IExternalReferenceDefinition ExternalReference
		{
			get { return this.m_ExternalReferenceDefinition; }
			set { this.m_ExternalReferenceDefinition = value; }
		}

		public IOperatingContext OperatingContext
		{
			get { return this.m_OperatingContext; }
			set { this.m_OperatingContext = value; }
		}

		/// <summary>
		/// DependencyMap has a public setter and no default, so it is null until a caller assigns
		/// it.
		/// </summary>
		public IDictionary<ExternalEntity, HashSet<ExternalEntity>> DependencyMap
		{
			get { return this.m_DependencyMap; }
			set { this.m_DependencyMap = value; }
		}

		public IDictionary<ExternalEntity, int> RequeuedItems
		{
			get { return this.m_RequeuedItems; }
			private set { this.m_RequeuedItems = value; }
		}

		public IList<IDataTransferDefinition> ExistingDataTransfers
		{
			// The first read queries the service with the current ExternalReference and
			// OperatingContext and caches the list, so set both before reading; later changes to
			// either do not refresh the cached list.
			get { return this.m_ExistingDataTransfers ?? (this.m_ExistingDataTransfers = DataTransferDefinitionService.Current.FindDefinitionsForOriginator(this.ExternalReference, null, this.OperatingContext).ToList()); }
		}

		public IDictionary<DataTransferDefinition, ExternalEntity> InitializedDataTransferMap
		{
			get { return this.m_InitializedDataTransferMap; }
			private set { this.m_InitializedDataTransferMap = value; }
		}

		public IDictionary<IDataTransferDefinition, ExternalEntity> GeneratedDataTransferMap
		{
			get { return this.m_GeneratedDataTransferMap; }
			private set { this.m_GeneratedDataTransferMap = value; }
		}

		public List<string> Errors
		{
			get { return this.m_Errors; }
			private set { this.m_Errors = value; }
		}

		public List<string> Warnings
		{
			get { return this.m_Warnings; }
			private set { this.m_Warnings = value; }
		}

		public ExternalReferenceDataTransferGenerationContext()
		{
			this.RequeuedItems = new Dictionary<ExternalEntity, int>();
			this.GeneratedDataTransferMap = new Dictionary<IDataTransferDefinition, ExternalEntity>();
			this.InitializedDataTransferMap = new Dictionary<DataTransferDefinition, ExternalEntity>();
			this.Errors = new List<string>();
			this.Warnings = new List<string>();
		}
	}
}
