/*
 * Decides which model elements belong to a project context built around the project's
 * implementation library, answering one CanInclude overload per element kind. Entity, view element
 * pack, process, locale and theme answers are memoised in one dictionary keyed by element Id. That
 * dictionary is emptied whenever the entity definition service reports a newer update timestamp.
 * Type answers are derived on each call from the model definition or the inner type, and most
 * other kinds are always accepted. Each overload logs a failure with the element and context type
 * name, then rethrows it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Change;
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
	public class ImplementationProjectContext : ProjectContext
	{
		/// <summary>
		/// Shared memo for several element kinds, so two different kinds are only kept apart
		/// because their Ids differ; a stored false is reused just like a stored true.
		/// </summary>
		private readonly ConcurrentDictionary<Identifier, bool> dependencyCache;
		/// <summary>
		/// Timestamp of the last model change the memo was built against; it starts at 0, so any
		/// positive service timestamp clears the memo on first access.
		/// </summary>
		private long lastUpdate;

		public ImplementationProjectContext(IProjectDefinition projectDefinition)
			: base(projectDefinition)
		{
			this.dependencyCache = new ConcurrentDictionary<Identifier, bool>();
		}


		/// <summary>
		/// Every cache read and write goes through this getter, so a model change seen on any call
		/// invalidates all kinds of memoised answers at once.
		/// </summary>
		private ConcurrentDictionary<Identifier, bool> DependencyCache
		{
			get
			{
				// Detect whether the model management service has changed since the dependency cache was last used
				if(this.lastUpdate < EntityDefinitionService.Current.LastUpdateTimestamp)
				{
					// The timestamp is recorded before clearing, so later reads in the same period
					// skip the reset and the entries added afterwards survive.
					this.lastUpdate = EntityDefinitionService.Current.LastUpdateTimestamp;
					this.dependencyCache.Clear();
				}
				
				return this.dependencyCache;
			}
		}

		private IEnumerable<ILibraryDefinition> _referencedLibraries;
		/// <summary>
		/// Computed on first use and kept for the instance's lifetime; the memo reset does not
		/// rebuild it. Union with the library itself means elements of the implementation library
		/// count as well as those of its dependencies, and ToList fixes the set so later Contains
		/// calls do not re-enumerate the query.
		/// </summary>
		private IEnumerable<ILibraryDefinition> ReferencedLibraries
		{
			get { return _referencedLibraries ?? (_referencedLibraries = ProjectDefinition.ImplementationLibrary.Dependencies.Union(new[] { ProjectDefinition.ImplementationLibrary }).ToList()); }
		}



		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				if(entityDefinition == null)
				{
					return false;
				}

				bool canInclude;
				// When nothing is cached and there is no implementation library, TryGetValue has
				// left canInclude false and nothing is stored, so the check repeats on the next
				// call.
				if(!this.DependencyCache.TryGetValue(entityDefinition.Id, out canInclude) && ProjectDefinition.ImplementationLibrary != null)
				{
					// Membership is by Id, not reference: an entity counts when any entity of the
					// implementation library has the same Id, so a separately loaded copy of the
					// same entity also matches.
					canInclude = ProjectDefinition.ImplementationLibrary.EntityDefinitions.Any(currentEntityDefinition => currentEntityDefinition.Id == entityDefinition.Id);
					// TryAdd keeps whichever value was stored first if another thread raced in,
					// while this call still returns its own computed value.
					this.DependencyCache.TryAdd(entityDefinition.Id, canInclude);
				}

				return canInclude;
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if entity [{0}] exists in context [{1}]", entityDefinition, this.GetType().Name);
				throw;
			}
		}

		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				if(viewElementPackDefinition == null)
				{
					return false;
				}

				bool canInclude;
				// Same scheme as for entities, but matched against the library's view element
				// packs; an element pack whose Id collides with an entity Id would share the
				// entity's memo entry.
				if(!this.DependencyCache.TryGetValue(viewElementPackDefinition.Id, out canInclude) && ProjectDefinition.ImplementationLibrary != null)
				{
					canInclude = ProjectDefinition.ImplementationLibrary.ViewElementPackDefinitions.Any(currentElementPack => currentElementPack.Id == viewElementPackDefinition.Id);
					this.DependencyCache.TryAdd(viewElementPackDefinition.Id, canInclude);
				}

				return canInclude;
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if entity [{0}] exists in context [{1}]", viewElementPackDefinition, this.GetType().Name);
				throw;
			}
		}

		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				if(typeDefinition == null)
				{
					return false;
				}				
				// Dynamic types are rejected before any other test, even if they carry a model
				// definition. Type answers are never memoised.
				if(typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic))
				{
					return false;
				}
				if(typeDefinition.ModelDefinition != null)
				{
					// A type backed by a model defers to the base class overload for that model's
					// static type, which can route to one of the overrides here.
					return base.CanInclude(typeDefinition.ModelDefinition);
				}
				else
				{
					ITypeDefinition innerTypeDefinition = typeDefinition.InnerTypeDefinition;

					// A type without a model is accepted only when its inner type is built in or
					// marked missing; any other unmodelled type is excluded.
					if(innerTypeDefinition.IsBuiltIn())
					{
						return true;
					}

					if(innerTypeDefinition.IsMissing())
					{
						return true;
					}

					return false;
				}
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if type [{0}] exists in context [{1}]", typeDefinition, this.GetType().Name);
				throw;
			}
		}

		public override bool CanInclude(IProcessDefinition processDefinition)
		{
			try
			{
				if(processDefinition == null)
				{
					return false;
				}

				bool canInclude;
				// Unlike entities, a process is decided even without an implementation library,
				// and its answer is cached under the process Id.
				if(!this.DependencyCache.TryGetValue(processDefinition.Id, out canInclude))
				{
					// Processes owned by an element pack need the replacement pack lookup below;
					// any other owner is judged by the base overload for the owner's static type.
					if(processDefinition.Owner is IViewElementPackDefinition viewElementPackDefinition)
					{
						canInclude = CanIncludeNonTransformedElementPackProcess(processDefinition, viewElementPackDefinition);
					}
					else
					{
						canInclude = base.CanInclude(processDefinition.Owner);
					}

					this.DependencyCache.TryAdd(processDefinition.Id, canInclude);
				}

				return canInclude;
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if process [{0}] exists in context [{1}]", processDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IChangeLog changeLog)
		{
			try
			{
				// These overloads accept every element of their kind, including null, and do not
				// use the memo; the try block only keeps the logging shape of the other overloads.
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the change history [{0}] exists in context [{1}]", changeLog, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IQueryServiceDefinition queryService)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the query service [{0}] exists in context [{1}]", queryService, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IDataTransferDefinition dataTransfer)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the data transfer [{0}] exists in context [{1}]", dataTransfer, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IServiceAddress serviceAddress)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the service address [{0}] exists in context [{1}]", serviceAddress, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if service process [{0}] exists in context [{1}]", serviceProcessDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if REST service process [{0}] exists in context [{1}]", restServiceProcessDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, $"determining if service process [{grpcServiceProcessDefinition}] exists in context {GetType().Name}");
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if service reference [{0}] exists in context [{1}]", serviceReferenceDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if external process [{0}] exists in context [{1}]", externalProcessDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if external reference [{0}] exists in context [{1}]", externalReferenceDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if external reference resource [{0}] exists in context [{1}]", externalReferenceResource, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, $"determining if the view element compatibility [{viewElementCompatibility}] exists in the context [{this.GetType().Name}]");
				throw;
			}
		}

		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return true;
			}
			catch (Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				if(localeDefinition == null)
				{
					return false;
				}

				bool canInclude;
				// The locale counts when its library is the implementation library or one of its
				// dependencies, using the default equality of library definitions. Example: a
				// locale from a dependency library yields true and is memoised under its Id.
				if(!this.DependencyCache.TryGetValue(localeDefinition.Id, out canInclude))
				{
					canInclude = this.ReferencedLibraries.Contains(localeDefinition.LibraryDefinition);
					this.DependencyCache.TryAdd(localeDefinition.Id, canInclude);
				}

				return canInclude;
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining whether the locale definition [{0}] can be included in the context [{1}]", localeDefinition, this.GetType().Name);
				throw;
			}
		}

		/// <inheritdoc />
		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				if(themeResource == null)
				{
					return false;
				}

				bool canInclude;
				if(!this.DependencyCache.TryGetValue(themeResource.Id, out canInclude))
				{
					// Theme resources follow the same library membership rule as locales and share
					// the same memo.
					canInclude = this.ReferencedLibraries.Contains(themeResource.LibraryDefinition);
					this.DependencyCache.TryAdd(themeResource.Id, canInclude);
				}

				return canInclude;
			}
			catch(Exception exc)
			{
				ExceptionLogger.LogException(exc, "determining whether the theme resource [{0}] can be included in the context [{1}]", themeResource, this.GetType().Name);
				throw;
			}
		}

		/// <summary>
		/// Works for processes owned by an element pack. Outside resource projects and resource
		/// libraries, the pack is first swapped for its current replacement before the process is
		/// checked.
		/// </summary>
		private bool CanIncludeNonTransformedElementPackProcess(IProcessDefinition process, IViewElementPackDefinition initialElementPack)
		{
			// Either a resource project or a resource library is enough to skip the replacement
			// lookup and the process property check.
			if (ProjectDefinition.ProjectType == ProjectType.Resource
				|| process.LibraryDefinition.LibraryType == LibraryType.Resource)
			{
				// We are appraising a process of a resource project or a process in a resource library.
				// Thus, we do not have to transform the element pack and verify that the process exists in that element pack.
				return CanInclude(initialElementPack);
			}

			// Is the given element pack being derived from another element pack?
			// If it is then retrieve the current element pack state.
			IViewElementPackDefinition currentElementPack = TranslationModelManagementService.Current.FindReplacementElementPack(initialElementPack, this);

			// The process is only included for an extended element pack of the context in which no process property derives from the process.
			return this.CanInclude(currentElementPack)
				&& currentElementPack is IExtendedViewElementPackDefinition extended
				&& extended.ProcessProperties.All(processProperty => !Equals(processProperty.ProcessDefinition.BaseProcessDefinition, process));
		}

		/// <summary>
		/// Determines whether any given process property defines a local implementation for the given process.
		/// </summary>
		private bool IsProcessImplementedLocally(IPropertiesProviderModelDefinition provider, IProcessDefinition definition)
		{
			// The result is false when the provider has no process properties. Otherwise a
			// property matches only when it is flagged as a local implementation and its process
			// equals the given definition by that process's own Equals.
			return provider.ProcessProperties.Any(processProperty => processProperty.IsLocalImplementation && processProperty.ProcessDefinition.Equals(definition));
		}
	}
}
