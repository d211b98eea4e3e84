/*
 * Decides which definitions and resources an entity editor may include by forwarding most
 * questions to a wrapped IOperatingContext while keeping views out. The view, view element, view
 * element pack and view element compatibility overloads answer false themselves. The type overload
 * rejects types carrying a view-related classification before delegating. A failure in any
 * overload is logged with the item and the runtime type name, then rethrown unchanged. Two
 * instances are equal when their base Context state and wrapped contexts are equal.
 */
namespace MiriRa.BoundedContext
{
	using System;

	using Renravel.Common;
	using MiriRa.Change;
	using MiriRa.DataTransfer;
	using MiriRa.Entity;
	using MiriRa.ExternalService;
	using MiriRa.Localization;
	using MiriRa.Process;
	using MiriRa.QueryService;
	using MiriRa.TypeDefinition;
	using MiriRa.View;
	using MiriRa.WebService;

	public class EntityEditorOperatingContext : Context
	{
		/// <summary>
		/// Decorated context that supplies every non-view answer. It is assigned only by the
		/// constructor, which accepts null without complaint; a null here surfaces later as an
		/// exception inside each delegating overload.
		/// </summary>
		private readonly IOperatingContext _innerOperatingContext;

		public EntityEditorOperatingContext(IOperatingContext innerOperatingContext)
		{
			this._innerOperatingContext = innerOperatingContext;
		}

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
			// An exact type match is demanded, so a derived context never compares equal to this
			// one, and the cast on the next line cannot fail.
			if (other.GetType() != this.GetType())
			{
				return false;
			}
			return this.Equals((EntityEditorOperatingContext)other);
		}

		public override int GetHashCode()
		{
			// Includes the wrapped context's hash, or 0 when there is none, because equality
			// depends on it as well. With a base hash of 3 and an inner hash of 1: 3 * 397 = 1191,
			// and 1191 ^ 1 = 1190.
			return (base.GetHashCode() * 397) ^ (this._innerOperatingContext != null ? this._innerOperatingContext.GetHashCode() : 0);
		}

		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				// Entity membership is left wholly to the wrapped context; this class adds only
				// logging around the call.
				return this._innerOperatingContext.CanInclude(entityDefinition);
			}
			catch (Exception error)
			{
				// The entity and the concrete type name fill the {0} and {1} placeholders.
				// GetType() reports a derived class by its own name.
				ExceptionLogger.LogException(error, "determining if entity [{0}] exists in context {1}", entityDefinition, this.GetType().Name);

				// Rethrowing with a bare throw leaves the original stack trace intact for callers
				// higher up.
				throw;
			}
		}

		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				// Types classified as views, view elements, element packs or dynamic view-related
				// enumerations stop here with false, whatever the wrapped context would say. A
				// null typeDefinition throws on this access and is logged before rethrowing.
				if (typeDefinition.Classification.HasAnyFlag(
						TypeDefinitionClassification.View,
						TypeDefinitionClassification.ViewElement,
					    TypeDefinitionClassification.ViewElementPack,
					    TypeDefinitionClassification.DynamicViewRelatedEnumeration))
				{
					return false;
				}

				// Reached only by types without any of those view-related classifications.
				return this._innerOperatingContext.CanInclude(typeDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if type [{0}] exists in context {1}", typeDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(themeResource);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the theme resource [{0}] exists in the context [{1}]", themeResource, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IProcessDefinition processDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(processDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if process [{0}] exists in context {1}", processDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IChangeLog changeLog)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(changeLog);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if change history [{0}] exists in context {1}", changeLog, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IQueryServiceDefinition queryService)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(queryService);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if query service [{0}] exists in context {1}", queryService, this.GetType().Name);
				throw;
			}
		}

		public override bool CanInclude(IDataTransferDefinition dataTransfer)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(dataTransfer);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if data transfer [{0}] exists in context {1}", dataTransfer, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IServiceAddress serviceAddress)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(serviceAddress);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if service address [{0}] exists in context {1}", serviceAddress, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(serviceProcessDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if service process [{0}] exists in context {1}", serviceProcessDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
		{
			try
			{
				// gRPC, SOAP and REST service processes are all delegated unchanged; none of the
				// three is filtered.
				return this._innerOperatingContext.CanInclude(grpcServiceProcessDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(restServiceProcessDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if REST service process [{0}] exists in context {1}", restServiceProcessDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(localeDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the locale definition [{0}] exists in the context [{1}]", localeDefinition, this.GetType().Name);

				throw;
			}
		}

		/// <summary>
		/// Returns false for every view element, including null, without consulting the wrapped
		/// context.
		/// </summary>
		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(serviceReferenceDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the service reference [{0}] exists in the context [{1}]", serviceReferenceDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(externalProcessDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the external process [{0}] exists in the context [{1}]", externalProcessDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(externalReferenceDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the external reference [{0}] exists in the context [{1}]", externalReferenceDefinition, this.GetType().Name);

				throw;
			}
		}

		public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(externalReferenceResource);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the external reference [{0}] exists in the context [{1}]", externalReferenceResource, this.GetType().Name);

				throw;
			}
		}

		/// <summary>
		/// View element compatibility is refused just as view elements are, so no view-related item
		/// passes through this context.
		/// </summary>
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the view element compatibility [{0}] exists in the context [{1}]", viewElementCompatibility, this.GetType().Name);

				throw;
			}
		}

		/// <summary>
		/// Every view definition is rejected, consistent with the View classification refused in
		/// the type overload.
		/// </summary>
		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, this.GetType().Name);

				throw;
			}
		}

		/// <summary>
		/// Element packs are always excluded, mirroring the ViewElementPack check on types.
		/// </summary>
		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, this.GetType().Name);

				throw;
			}
		}

		/// <summary>
		/// Used by Equals(object) after the types match. It combines Context's own equality with
		/// object.Equals on the wrapped contexts, which treats two nulls as equal and does not
		/// throw when only one side is null.
		/// </summary>
		protected bool Equals(EntityEditorOperatingContext other)
		{
			return base.Equals(other) && Equals(this._innerOperatingContext, other._innerOperatingContext);
		}
	}
}
