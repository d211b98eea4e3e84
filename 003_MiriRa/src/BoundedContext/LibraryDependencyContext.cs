/*
 * Decides whether a definition belongs to a given library or to the libraries it depends on. Each
 * CanInclude overload answers by checking the component's owning library against that list.
 * Answers are memoised per component identifier in a concurrent dictionary, which is emptied
 * whenever the entity definition service reports a newer update timestamp. The library list itself
 * is built once on first use and then kept. Types are judged by their model definition or built-in
 * status rather than by library, change logs are always accepted, and two contexts compare equal
 * when they wrap equal library definitions.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;
using MiriRa.ExternalService;

namespace MiriRa.BoundedContext
{
	public sealed class LibraryDependencyContext : Context
	{
		/// <summary>
		/// Cache of include answers keyed by component identifier; it is read only through
		/// CurrentContains, so it is reset after definitions change.
		/// </summary>
		private readonly ConcurrentDictionary<Identifier, bool> _contains;
		private readonly ILibraryDefinition _libraryDefinition;
		/// <summary>
		/// When true, the library itself counts alongside its dependencies; when false, only the
		/// dependencies match.
		/// </summary>
		private readonly bool _inclusive;
		private IEnumerable<ILibraryDefinition> _libraries;
		/// <summary>
		/// Service timestamp seen at the last reset. It starts at zero, so the first read of
		/// CurrentContains with a positive service timestamp clears the still empty cache.
		/// </summary>
		private long _lastUpdateTimestamp;

		private IEnumerable<ILibraryDefinition> Libraries
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Built once and never rebuilt, even when CurrentContains later resets, so later
				// changes to the library's dependencies are not reflected in this list.
				if (_libraries == null)
				{
					IEnumerable<ILibraryDefinition> libraries = _libraryDefinition.Dependencies;
					// Union also drops duplicates, so a library that lists itself as a dependency
					// appears once; for example, dependencies A and B with inclusive set give A, B
					// and the library itself.
					if (_inclusive) { libraries = _libraryDefinition.Dependencies.Union(new [] { _libraryDefinition }); }
					// ToList fixes the sequence, so later Contains calls walk a list instead of
					// re-running Dependencies and the Union each time.
					_libraries = libraries.ToList();
				}
				return _libraries;
			}
		}

		private ConcurrentDictionary<Identifier, bool> CurrentContains
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Example: answers were cached while the service stood at 100; once it reports
				// 105, the stamp becomes 105 and every cached answer is dropped, so each component
				// is looked up again.
				if (_lastUpdateTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp)
				{
					_lastUpdateTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;
					_contains.Clear();
				}
				return _contains;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LibraryDependencyContext(ILibraryDefinition libraryDefinition, bool inclusive = true)
		{
			_contains = new ConcurrentDictionary<Identifier, bool>();
			Guard.NullArgument(libraryDefinition);
			_libraryDefinition = libraryDefinition;
			_inclusive = inclusive;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				// A null entity is answered false without touching the cache.
				if (entityDefinition == null) { return false; }
				return CanIncludeCore(entityDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if entity [{0}] exists in context {1}", entityDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				if (typeDefinition == null) { return false; }
				// Dynamic types are never included, whatever their model definition.
				if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic)) { return false; }
				if (typeDefinition.ModelDefinition != null)
				{
					// Types with a model definition defer to the base Context overload for that
					// model rather than to a library lookup.
					return base.CanInclude(typeDefinition.ModelDefinition);
				}
				else
				{
					// Without a model definition, only built-in inner types are accepted; all
					// others fall through to false.
					if (typeDefinition.InnerTypeDefinition.IsBuiltIn()) { return true; }
				}
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if type [{0}] exists in context {1}", typeDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IProcessDefinition processDefinition)
		{
			try
			{
				if (processDefinition == null) { return false; }
				return CanIncludeCore(processDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if process [{0}] exists in the context {1}", processDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IChangeLog changeLog)
		{
			try
			{
				// Change logs are accepted for any argument, null included.
				return true;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if change history [{0}] exists in context {1}", changeLog, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IQueryServiceDefinition queryService)
		{
			try
			{
				if (queryService == null) { return false; }
				return CanIncludeCore(queryService);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the query service [{0}] exists in context [{1}]", queryService, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IDataTransferDefinition dataTransfer)
		{
			try
			{
				// No null test precedes this call, so a null argument reaches CanIncludeCore, and
				// the exception raised there is logged and rethrown.
				return CanIncludeCore(dataTransfer);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if data transfer [{0}] exists in context {1}", dataTransfer, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IServiceAddress serviceAddress)
		{
			try
			{
				if (serviceAddress == null) { return false; }
				return CanIncludeCore(serviceAddress);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the service address [{0}] exists in context [{1}]", serviceAddress, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				return CanIncludeCore(serviceProcessDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if service process [{0}] exists in context {1}", serviceProcessDefinition, GetType().Name);
				throw;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
		{
			try
			{
				return CanIncludeCore(restServiceProcessDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if REST service process [{0}] exists in context {1}", restServiceProcessDefinition, GetType().Name);
				throw;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
		{
			try
			{
				return CanIncludeCore(grpcServiceProcessDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return CanIncludeCore(viewElementDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name);
				throw;
			}
		}		
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return CanIncludeCore(viewElementCompatibility);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the view element compatibility [{0}] exists in the context [{1}]", viewElementCompatibility, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
		{
			try
			{
				return CanIncludeCore(serviceReferenceDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the service reference [{0}] exists in the context [{1}]", serviceReferenceDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
		{
			try
			{
				return CanIncludeCore(externalProcessDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the external process [{0}] exists in the context [{1}]", externalProcessDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
		{
			try
			{
				return CanIncludeCore(externalReferenceDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the external reference [{0}] exists in the context [{1}]", externalReferenceDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
		{
			try
			{
				return CanIncludeCore(externalReferenceResource);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the external reference resource [{0}] exists in the context [{1}]", externalReferenceResource, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return CanIncludeCore(viewDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				return CanIncludeCore(viewElementPackDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				return CanIncludeCore(localeDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the locale [{0}] exists in the context [{1}]", localeDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				return CanIncludeCore(themeResource);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType().Name);
				throw;
			}
		}

		#region " Equality "

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object other)
		{
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// Only another LibraryDependencyContext can match; because the class is sealed, the
			// type pattern already means an exact type match.
			return other is LibraryDependencyContext context && Equals(context);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			// The hash uses the library alone, matching Equals, which likewise ignores the
			// inclusive flag and the cached answers.
			return _libraryDefinition.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Equals(LibraryDependencyContext other)
		{
			return _libraryDefinition.Equals(other._libraryDefinition);
		}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CanIncludeCore(IEditableComponent component)
		{
			// Reading CurrentContains may reset the cache before the lookup, and the read in
			// TryAdd below repeats that check.
			if (!CurrentContains.TryGetValue(component.Id, out bool value))
			{
				// Membership relies on the library definition's own equality, walking the list
				// built by Libraries.
				value = Libraries.Contains(component.LibraryDefinition);
				// TryAdd leaves in place an entry another thread stored first; this call still
				// returns its own computed value, which is the same while the library list stays
				// fixed.
				CurrentContains.TryAdd(component.Id, value);
			}
			return value;
		}
	}
}
