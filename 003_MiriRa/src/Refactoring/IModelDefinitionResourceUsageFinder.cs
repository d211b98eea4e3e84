using System.Collections.Generic;

using Renravel.Common;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a <see cref="IModelDefinitionResource"/> usage finder.
	/// </summary>
	public interface IModelDefinitionResourceUsageFinder
	{
		#region Public Properties

		/// <summary>
		/// Gets the model types that can be evaluated by this usage finder.
		/// </summary>
		ModelResourceType[] ModelResourceTypes { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Finds usages of the specified model definition.
		/// </summary>
		/// <param name="modelDefinitionResource">The model definition resource to find usages for.</param>
		/// <returns>The usages of the <paramref name="modelDefinitionResource"/>.</returns>
		IList<IFoundUsage> FindUsages(IModelDefinitionResource modelDefinitionResource);

		#endregion Public Methods
	}

	/// <summary>
	/// Defines the contract for a typed <see cref="IModelDefinitionResource"/> usage finder.
	/// </summary>
	/// <typeparam name="TModelDefinitionResource">The used type of model definition resource.</typeparam>
	public interface IModelDefinitionResourceUsageFinder<in TModelDefinitionResource> : IModelDefinitionResourceUsageFinder where TModelDefinitionResource : IModelDefinitionResource
	{
		#region Public Methods

		/// <summary>
		/// Visits the specified model definition.
		/// </summary>
		/// <param name="modelDefinitionResource">The model definition resource to find usages for.</param>
		IList<IFoundUsage> FindUsages(TModelDefinitionResource modelDefinitionResource);

		#endregion Public Methods
	}
}
