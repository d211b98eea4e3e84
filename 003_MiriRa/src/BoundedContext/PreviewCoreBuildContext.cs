/*
 * Answers inclusion questions for a preview build limited to a project's core and authorization
 * libraries. Entities are accepted only when their library equals one of those two, and types
 * follow their model definition or built-in status. View elements are accepted for any argument,
 * while every other kind of definition is refused. The only state kept is the project definition,
 * so answers are computed fresh on each call, and equality and hashing combine the base Context's
 * result with that project definition.
 */
using System;
using Renravel.Common;
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;
using System.Runtime.CompilerServices;
using MiriRa.ExternalService;

namespace MiriRa.BoundedContext
{
	public class PreviewCoreBuildContext : Context, IBuildContext, IOperatingContext, IPreviewContext
	{
		/// <summary>
		/// Stored as given without a null check; GetHashCode maps a null project to zero and Equals
		/// compares it through the null-tolerant static Equals.
		/// </summary>
		private readonly IProjectDefinition _projectDefinition;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PreviewCoreBuildContext(IProjectDefinition projectDefinition)
		{
			_projectDefinition = projectDefinition;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				// The static object.Equals tolerates nulls, so a null library matches only when
				// the compared project library is null too. A null entity is not screened, so
				// reading its library throws, and the exception is logged and rethrown below.
				return
                    Equals(entityDefinition.LibraryDefinition, _projectDefinition.CoreLibrary) ||
                    Equals(entityDefinition.LibraryDefinition, _projectDefinition.AuthorizationLibrary);
            }
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if entity {0} exists in the context {1}", entityDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				// Dynamic types are not rejected here before the model check, so they follow the
				// same rules as any other type.
				if (typeDefinition == null) { return false; }
				if (typeDefinition.ModelDefinition != null)
				{
					// A model definition decides through the base Context overload, not through
					// the two project libraries.
					return base.CanInclude(typeDefinition.ModelDefinition);
				}
				else
				{
					// Without a model definition, only built-in inner types pass; everything else
					// falls through to false.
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
				// Processes are refused for any argument, as are the other overloads below that
				// return false, so their catch blocks never run.
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if process [{0}] exists in context {1}", processDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IChangeLog changeLog)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the history change [{0}] exists in context {1}", changeLog, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IQueryServiceDefinition queryService)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the query service [{0}] exists in context {1}", queryService, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IDataTransferDefinition dataTransfer)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the data transfer [{0}] exists in context {1}", dataTransfer, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IServiceAddress serviceAddress)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the service address [{0}] exists in context {1}", serviceAddress, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				return false;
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
				return false;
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
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the locale [{0}] can be included in the context [{1}]", localeDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the theme resource [{0}] can be included in the context [{1}]", themeResource, GetType().Name);
				throw;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return false;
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
				return false;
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
				return false;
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
				return false;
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
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the external reference resource [{0}] exists in the context [{1}]", externalReferenceResource, GetType().Name);
				throw;
			}
		}

		#region " Equality "

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object other)
		{
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// Exact runtime type match because the class is not sealed: a subclass instance never
			// equals a plain PreviewCoreBuildContext, even with the same project.
			if (other.GetType() != GetType()) { return false; }
			return Equals((PreviewCoreBuildContext)other);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			unchecked
			{
				// Example: base hash 2 and project hash 5 give (2 * 397) ^ 5 = 794 ^ 5 = 799.
				// Unchecked lets large products wrap instead of throwing when overflow checking is
				// on.
				return (base.GetHashCode() * 397) ^ (_projectDefinition != null ? _projectDefinition.GetHashCode() : 0);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				// View elements are the one kind accepted for every argument, null included.
				return true;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				// Whole views are refused even though their individual view elements are accepted
				// above.
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType().Name);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool Equals(PreviewCoreBuildContext other)
		{
			// Both the base part and the project must agree, mirroring the two inputs of
			// GetHashCode so that equal contexts hash alike.
			return base.Equals(other) && Equals(_projectDefinition, other._projectDefinition);
		}

		#endregion
	}
}
