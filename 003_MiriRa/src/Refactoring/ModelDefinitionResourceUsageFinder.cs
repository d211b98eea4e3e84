/*
 * Declares an abstract base for usage finders that each handle one concrete kind of model
 * definition resource. Subclasses supply a typed FindUsages and the ModelResourceTypes they
 * handle, and the untyped interface overload forwards to the typed one through a cast.
 */
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Implements a service that finds where a given model definition is used.
	/// </summary>
	public abstract class ModelDefinitionResourceUsageFinder<TModelDefinitionResource> : IModelDefinitionResourceUsageFinder<TModelDefinitionResource>
		where TModelDefinitionResource : IModelDefinitionResource
	{
		public abstract IList<IFoundUsage> FindUsages(TModelDefinitionResource modelDefinitionResource);

		public abstract ModelResourceType[] ModelResourceTypes { get; }

		public IList<IFoundUsage> FindUsages(IModelDefinitionResource modelDefinitionResource)
		{
			// The cast throws InvalidCastException when the resource is not a
			// TModelDefinitionResource, so callers should route resources only to a finder that
			// handles their type.
			return FindUsages((TModelDefinitionResource)modelDefinitionResource);
		}
	}
}
