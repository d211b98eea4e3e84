/*
 * Decides which definitions a build of a project with an implementation library may include.
 * Entities and processes are checked against that library, and the answers are cached by Id in one
 * dictionary, which the ModelExistenceCache getter empties whenever EntityDefinitionService
 * reports a newer update timestamp. Types defer to their model definition through the base class,
 * and view element packs must belong to the project's implementation library. Processes owned by a
 * pack go through EvaulateViewElementPackProcess, which calls back into the virtual pack check.
 * Every other override here returns true, except the one for view element compatibility. Every
 * CanInclude passes failures to LogException with a description and rethrows them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Analysis;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
	public class ImplementationProjectBuildContext : ProjectContext, IBuildContext
	{
		/// <summary>
		/// Captured once from the project definition at construction and used for the entity
		/// lookup, equality and hashing; the pack check instead reads
		/// ProjectDefinition.ImplementationLibrary each time it runs.
		/// </summary>
		private readonly ILibraryDefinition implementationLibrary;

		/// <summary>
		/// Holds the cached entity and process answers, keyed by definition Id; it is read only
		/// through ModelExistenceCache so that stale entries are dropped first.
		/// </summary>
		private readonly ConcurrentDictionary<Renravel.Common.Identifiers.Identifier, bool> modelExistence;

		private IEnumerable<ILibraryDefinition> implementationLibraries;

		/// <summary>
		/// The EntityDefinitionService update timestamp the cache was last checked against; as a
		/// long field it starts at 0.
		/// </summary>
		private long modelExistenceTimestamp;

		private ConcurrentDictionary<Renravel.Common.Identifiers.Identifier, bool> ModelExistenceCache
		{
			get
			{
				// Example: the cache was filled at timestamp 100 and the service now reports 105,
				// so the field moves to 105 and all cached answers are cleared before returning;
				// while 100 is still reported, the entries are kept.
				if (modelExistenceTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp)
				{
					modelExistenceTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
					modelExistence.Clear();
				}

				return modelExistence;
			}
		}

		private IEnumerable<ILibraryDefinition> ImplementationLibraries
		{
			get
			{
				// Built on first read and reused afterwards: the implementation library's
				// dependencies plus the library itself, with Union dropping duplicates,
				// materialized by ToList so later reads don't re-run the query.
				return implementationLibraries ?? (implementationLibraries = implementationLibrary.Dependencies.Union(new[] { implementationLibrary }).ToList());
			}
		}

		public ImplementationProjectBuildContext(IProjectDefinition projectDefinition)
			: base(projectDefinition)
		{
			modelExistence = new ConcurrentDictionary<Renravel.Common.Identifiers.Identifier, bool>();
			implementationLibrary = projectDefinition.ImplementationLibrary;
		}

		/// <summary>
		/// Asks ImplementationManagementService for the entity's implementation version in the
		/// implementation library, and includes the entity only if that version's ancestor graph
		/// has an entry with the entity's Id. When no implementation version exists, existence
		/// keeps the false that TryGetValue left in it, and that false is cached too.
		/// </summary>
		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				if (entityDefinition == null)
				{
					return false;
				}

				if (! ModelExistenceCache.TryGetValue(entityDefinition.Id, out bool existence))
				{
					IEntityDefinition implementationEntityVersion = ImplementationManagementService.Current.GetImplementationVersionOfEntity(implementationLibrary, entityDefinition);
					if (implementationEntityVersion != null)
					{
						existence = EntityDefinitionService.Current.FindAncestorGraph(implementationEntityVersion).Any(definition => definition.Id == entityDefinition.Id);
					}

					// TryAdd keeps the value already stored if another call cached this Id first.
					ModelExistenceCache.TryAdd(entityDefinition.Id, existence);
				}

				return existence;
			}
			catch (Exception ex) when (ex.LogException($"determining if entity [{entityDefinition}] exists in context {GetType().Name}"))
			{
				// Rethrows the original exception with its stack intact after the filter has
				// handed it to LogException.
				throw;
			}
		}

		/// <summary>
		/// A type tied to a model is decided by the base class's overload for that model, not by
		/// the cached overrides in this class. A type without a model is included only when its
		/// inner type is built in; any other type gives false.
		/// </summary>
		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				if (typeDefinition == null)
				{
					return false;
				}

				if (typeDefinition.ModelDefinition != null)
				{
					return base.CanInclude(typeDefinition.ModelDefinition);
				}

				if (typeDefinition.InnerTypeDefinition.IsBuiltIn())
				{
					return true;
				}

				return false;
			}
			catch (Exception ex) when (ex.LogException($"determining if type [{typeDefinition}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		/// <summary>
		/// Process answers share the entity cache. A process owned by a view element pack is judged
		/// by EvaulateViewElementPackProcess, and any other process is included when the base class
		/// accepts its owner.
		/// </summary>
		public override bool CanInclude(IProcessDefinition processDefinition)
		{
			try
			{
				if (processDefinition == null)
				{
					return false;
				}

				if (!ModelExistenceCache.TryGetValue(processDefinition.Id, out bool existence))
				{
					if (processDefinition.Owner is IViewElementPackDefinition viewElementPackDefinition)
					{
						existence = EvaulateViewElementPackProcess(processDefinition, viewElementPackDefinition);
					}
					else
					{
						existence = base.CanInclude(processDefinition.Owner);
					}

					ModelExistenceCache.TryAdd(processDefinition.Id, existence);
				}

				return existence;
			}
			catch (Exception ex) when (ex.LogException($"determining if process [{processDefinition}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		/// <summary>
		/// This override and most that follow return a constant; their try blocks only keep the
		/// same logging wrapper as the checks that do real work.
		/// </summary>
		public override bool CanInclude(IServiceAddress serviceAddress)
		{
			try
			{
				return true;
			}
			catch (Exception ex) when (ex.LogException("determining if the service address [{0}] exists in context [{1}]", serviceAddress, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if service process [{serviceProcessDefinition}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if REST service process [{restServiceProcessDefinition}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if service process [{grpcServiceProcessDefinition}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex) when (ex.LogException("determining if the locale definition [{0}] exists in the context [{1}]", localeDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				return true;
			}
			catch (Exception ex) when (ex.LogException("determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(MiriRa.Change.IChangeLog changeLog)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the change history [{changeLog}] exists in context {GetType().Name}"))
			{
				throw;
			}
		}

		public override bool CanInclude(IQueryServiceDefinition queryService)
		{
			try
			{
				return true;
			}
			catch (Exception ex) when (ex.LogException("determining if the query service [{0}] exists in context [{1}]", queryService, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IDataTransferDefinition dataTransfer)
		{
			try
			{
				return true;
			}
			catch (Exception ex) when (ex.LogException("determining if the data transfer [{0}] exists in context [{1}]", dataTransfer, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException("determining if the service reference [{0}] exists in context [{1}]", serviceReferenceDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException("determining if the external process [{0}] exists in context [{1}]", externalProcessDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException("determining if the external reference [{0}] exists in context [{1}]", externalReferenceDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException("determining if the external reference resource [{0}] exists in context [{1}]", externalReferenceResource, GetType().Name))
			{
				throw;
			}
		}

		/// <summary>
		/// View element compatibility is the one kind this context always excludes.
		/// </summary>
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return false;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the view element compatibility [{viewElementCompatibility}] exists in the context [{GetType().Name}]"))
			{
				throw;
			}
		}

		/// <summary>
		/// Equal only to an instance of exactly the same runtime type, so a subclass instance never
		/// equals a base instance; the typed overload then compares the base state and the
		/// implementation library.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (other.GetType() != GetType())
			{
				return false;
			}

			return Equals((ImplementationProjectBuildContext)other);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply wrap instead of throwing under a checked build.
				// Example: a base hash of 2 and a library hash of 5 give 2*397 = 794, then 794 ^ 5
				// = 799. A null library contributes 0.
				return (base.GetHashCode() * 397) ^ (implementationLibrary != null ? implementationLibrary.GetHashCode() : 0);
			}
		}

		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the view element [{viewElementDefinition}] exists in the context [{GetType().Name}]"))
			{
				throw;
			}
		}

		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				// Included only when the pack's library equals the project's implementation
				// library, read from ProjectDefinition at call time.
				return viewElementPackDefinition.LibraryDefinition.Equals(ProjectDefinition.ImplementationLibrary);
			}
			catch (Exception ex) when (ex.LogException("determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the view [{viewDefinition}] exists in the context [{GetType().Name}]"))
			{
				throw;
			}
		}

		protected bool Equals(ImplementationProjectBuildContext other)
		{
			return base.Equals(other) && Equals(implementationLibrary, other.implementationLibrary);
		}

		/// <summary>
		/// In an ExtendedModel project, or for a process in a Custom library, the process simply
		/// follows its own pack. Otherwise the pack that replaces this one in this context is
		/// looked up. The process is then included only if that replacement passes CanInclude, is
		/// an extended pack, and none of its process properties holds a process whose base is this
		/// process. The CanInclude calls are virtual, so a subclass that excludes packs makes this
		/// false.
		/// </summary>
		private bool EvaulateViewElementPackProcess(IProcessDefinition processDefinition, IViewElementPackDefinition viewElementPackDefinition)
		{
			if (ProjectDefinition.ProjectType == ProjectType.ExtendedModel || processDefinition.LibraryDefinition.LibraryType == LibraryType.Custom)
			{
				return CanInclude(viewElementPackDefinition);
			}

			IViewElementPackDefinition implementationViewElementPackDefinition = TranslationModelManagementService.Current.FindReplacementElementPack(viewElementPackDefinition, this);
			// Because of the && order, the replacement's type and process properties are examined
			// only after CanInclude has accepted it.
			return CanInclude(implementationViewElementPackDefinition) && (implementationViewElementPackDefinition is IExtendedViewElementPackDefinition &&
				implementationViewElementPackDefinition.ProcessProperties.All(process => !Equals(process.ProcessDefinition.BaseProcessDefinition, processDefinition)));
		}

		/// <summary>
		/// True when the provider has at least one process property that is a local implementation
		/// of exactly this process; an empty property collection gives false.
		/// </summary>
		private bool HasProcessPropertyDefinitions(IPropertiesProviderModelDefinition providesProcessPropertyCollection, IProcessDefinition processDefinition)
		{
			return providesProcessPropertyCollection.ProcessProperties.Any(processProperty =>
				processProperty.IsLocalImplementation && processProperty.ProcessDefinition.Equals(processDefinition));
		}
	}
}
