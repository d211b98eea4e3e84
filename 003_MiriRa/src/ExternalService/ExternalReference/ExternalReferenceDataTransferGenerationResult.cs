/*
 * Carries the outcome of data transfer generation: the generated transfer map, the entity
 * dependency map, and the error and warning lists, all fixed at construction through private
 * setters.
 */
namespace MiriRa.ExternalService.ExternalReference
{
	using System.Collections.Generic;
	using DataTransfer;
	using Renravel.Common.Utility.ExternalBehavior.ExternalReference;

	public class ExternalReferenceDataTransferGenerationResult
	{
		private IDictionary<IDataTransferDefinition, ExternalEntity> m_GeneratedDataTransferMap;
		private IDictionary<ExternalEntity, HashSet<ExternalEntity>> m_DependencyMap;
		private IList<string> m_Errors;
		private IList<string> m_Warnings;

		public IDictionary<IDataTransferDefinition, ExternalEntity> GeneratedDataTransferMap
		{
			get { return this.m_GeneratedDataTransferMap; }
			private set { this.m_GeneratedDataTransferMap = value; }
		}

		public IDictionary<ExternalEntity, HashSet<ExternalEntity>> DependencyMap
		{
			get { return this.m_DependencyMap; }
			private set { this.m_DependencyMap = value; }
		}

		public IList<string> Errors
		{
			get { return this.m_Errors; }
			private set { this.m_Errors = value; }
		}

		public IList<string> Warnings
		{
			get { return this.m_Warnings; }
			private set { this.m_Warnings = value; }
		}

		/// <summary>
		/// Stores the passed references as they are, with no null checks or copying, so later
		/// changes to those collections show through this result.
		/// </summary>
		public ExternalReferenceDataTransferGenerationResult(IDictionary<ExternalEntity, HashSet<ExternalEntity>> dependencyMap, IDictionary<IDataTransferDefinition, ExternalEntity> generatedDataTransferMap, IList<string> errors, IList<string> warnings)
		{
			this.GeneratedDataTransferMap = generatedDataTransferMap;
			this.DependencyMap = dependencyMap;
			// Errors and warnings are typed as IList, so a context's List<string> collections can
			// be passed in directly.
			this.Errors = errors;
			this.Warnings = warnings;
		}
	}
}
