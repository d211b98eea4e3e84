/*
 * Answers whether a definition or resource belongs to this editing context by passing each
 * question to a wrapped IOperatingContext, except for anything view-related. The view, view
 * element, view element pack and view element compatibility overloads return false without asking
 * the wrapped context. The type overload first screens out view-classified types. Each overload
 * logs a failure with the item and the concrete context type name, then rethrows it. Equality and
 * hashing combine the base Context state with the wrapped context.
 */
namespace MiriRa.BoundedContext
{
	using System;

	using Renravel.Common;
	using MiriRa.DataTransfer;
	using MiriRa.Change;
	using MiriRa.Entity;
	using MiriRa.ExternalService;
	using MiriRa.Localization;
	using MiriRa.Process;
	using MiriRa.QueryService;
	using MiriRa.TypeDefinition;
	using MiriRa.View;
	using MiriRa.WebService;

	public class DataTransferEditorOperatingContext : Context
	{
		/// <summary>
		/// Every non-view question is forwarded to this context, which is set once in the
		/// constructor and never replaced. A null value is not rejected, so each forwarding
		/// overload would then fail with a NullReferenceException that its catch block logs and
		/// rethrows.
		/// </summary>
		private readonly IOperatingContext _innerOperatingContext;

		public DataTransferEditorOperatingContext(IOperatingContext innerOperatingContext)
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
			// Requires the exact same runtime type, not just assignability, so a subclass instance
			// never equals an instance of this class even when their state matches.
			if (other.GetType() != this.GetType())
			{
				return false;
			}
			return this.Equals((DataTransferEditorOperatingContext)other);
		}

		public override int GetHashCode()
		{
			// Mixes the base hash with the wrapped context's hash, using 0 when it is null, so
			// equal objects under the typed Equals hash alike. For example, base 2 and inner 5
			// give (2 * 397) ^ 5 = 794 ^ 5 = 799, and with no inner context the result is 794.
			return (base.GetHashCode() * 397) ^ (this._innerOperatingContext != null ? this._innerOperatingContext.GetHashCode() : 0);
		}

		public override bool CanInclude(IEntityDefinition entityDefinition)
		{
			try
			{
				// Entities are not filtered here, so the answer comes entirely from the wrapped
				// context.
				return this._innerOperatingContext.CanInclude(entityDefinition);
			}
			catch (Exception error)
			{
				// Records the failing item and the runtime type name, so a subclass logs under its
				// own name; the other overloads follow the same pattern.
				ExceptionLogger.LogException(error, $"determining if entity [{entityDefinition}] exists in context {this.GetType().Name}");

				// A bare throw keeps the original exception and its stack trace, so the log entry
				// adds context without hiding the failure from the caller.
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
				ExceptionLogger.LogException(error, $"determining if data transfer [{dataTransfer}] exists in context {this.GetType().Name}");

				throw;
			}
		}

		public override bool CanInclude(ITypeDefinition typeDefinition)
		{
			try
			{
				// View-related types are refused before delegation, matching the view overloads
				// below that return false; any one of these four classifications is enough. A null
				// typeDefinition fails on the Classification access and lands in the catch block.
				if (typeDefinition.Classification.HasAnyFlag(
					TypeDefinitionClassification.View, 
					TypeDefinitionClassification.ViewElement, 
					TypeDefinitionClassification.ViewElementPack, 
					TypeDefinitionClassification.DynamicViewRelatedEnumeration))
				{
					return false;
				}

				// Only types that pass the view screen reach the wrapped context, so it never
				// decides view-related types for this context.
				return this._innerOperatingContext.CanInclude(typeDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, $"determining if type [{typeDefinition}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if process [{processDefinition}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if change history [{changeLog}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if query service [{queryService}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if service reference [{serviceReferenceDefinition}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if service address [{serviceAddress}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if service process [{serviceProcessDefinition}] exists in context {this.GetType().Name}");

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
				ExceptionLogger.LogException(error, $"determining if REST service process [{restServiceProcessDefinition}] exists in context {this.GetType().Name}");

				throw;
			}
		}

		public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
		{
			try
			{
				return this._innerOperatingContext.CanInclude(grpcServiceProcessDefinition);
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, $"determining if gRPC service process [{grpcServiceProcessDefinition}] exists in context {this.GetType().Name}");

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
		/// View elements are outside this context for any argument, null included, and the wrapped
		/// context is not consulted.
		/// </summary>
		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, $"determining if the view element [{viewElementDefinition}] exists in the context [{this.GetType().Name}]");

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
				ExceptionLogger.LogException(error, $"determining if the external process [{externalProcessDefinition}] exists in the context [{this.GetType().Name}]");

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
				ExceptionLogger.LogException(error, $"determining if the external reference [{externalReferenceDefinition}] exists in the context [{this.GetType().Name}]");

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
				ExceptionLogger.LogException(error, $"determining if the external reference [{externalReferenceResource}] exists in the context [{this.GetType().Name}]");

				throw;
			}
		}

		/// <summary>
		/// Compatibility entries for view elements are excluded in the same unconditional way.
		/// </summary>
		public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, $"determining if the view element compatibility [{viewElementCompatibility}] exists in the context [{this.GetType().Name}]");

				throw;
			}
		}

		/// <summary>
		/// View definitions get false for every argument, which agrees with the type screen that
		/// rejects View-classified types.
		/// </summary>
		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception error)
			{
				ExceptionLogger.LogException(error, $"determining if the view [{viewDefinition}] exists in the context [{this.GetType().Name}]");

				throw;
			}
		}

		/// <summary>
		/// Element packs are excluded too, matching the ViewElementPack classification refused by
		/// the type overload.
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
		/// Equals(object) calls this once the runtime types are known to match. It checks base
		/// state through Context's Equals and compares the wrapped contexts with static
		/// object.Equals. Two null inner contexts therefore count as equal, and a null on only one
		/// side gives false instead of throwing.
		/// </summary>
		protected bool Equals(DataTransferEditorOperatingContext other)
		{
			return base.Equals(other) && Equals(this._innerOperatingContext, other._innerOperatingContext);
		}
	}
}
