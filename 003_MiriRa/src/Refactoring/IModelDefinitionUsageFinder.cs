using System.Collections.Generic;

using Renravel.Common;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IModelDefinition"/> usage finder.
	/// </summary>
	public interface IModelDefinitionUsageFinder
	{
		#region Public Properties

		/// <summary>
		/// Gets the model types that can be evaluated by this usage finder.
		/// </summary>
		ModelType[] ModelTypes { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Finds usages of the specified model definition.
		/// </summary>
		/// <param name="modelDefinition">The model definition to find usages for.</param>
		/// <returns>The usages of the <paramref name="modelDefinition" />.</returns>
		IList<IFoundUsage> FindUsages(IModelDefinition modelDefinition);

		#endregion Public Methods
	}

	/// <summary>
	/// Defines the contract for a typed <see cref="IModelDefinition"/> usage finder.
	/// </summary>
	/// <typeparam name="TModelDefinition">The used type of model definition.</typeparam>
	public interface IModelDefinitionUsageFinder<in TModelDefinition> : IModelDefinitionUsageFinder where TModelDefinition : IModelDefinition
	{
		#region Public Methods

		/// <summary>
		/// Finds usages of the specified model definition.
		/// </summary>
		/// <param name="modelDefinition">The model definition to find usages for.</param>
		IList<IFoundUsage> FindUsages(TModelDefinition modelDefinition);

		#endregion Public Methods
	}
}
