using System;

using Renravel.Common;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
   /// <summary>
   /// Represents a library project build context in a bounded domain model.
   /// </summary>
   public class LibraryProjectBuildContext : ProjectContext, IBuildContext
   {
      /// <summary>
      /// Creates a new library project build context.
      /// </summary>
      /// <param name="projectDefinition">The project definition associated with this context.</param>
      public LibraryProjectBuildContext(IProjectDefinition projectDefinition)
         : base(projectDefinition)
      {
      }

      /// <summary>
      /// Determines if an entity exists in the context.
      /// </summary>
      /// <param name="entityDefinition">The entity definition being tested.</param>
      /// <returns>A value indicating if an entity exists in the context.</returns>
      public override bool CanInclude(IEntityDefinition entityDefinition)
      {
         // Every answer from this build context goes through this try block, so a failure is
         // logged with the element and the concrete context type before it is rethrown to the
         // caller.
         try
         {
            // A null entity is reported as not included, not thrown; callers may pass a missing
            // definition and rely on a plain no.
            if (entityDefinition == null)
            {
               return false;
            }

            // Every non-null entity is included in a library build, with no filter by kind or
            // classification.
            return true;
         }
         catch (Exception ex)
         {
            // The context name comes from GetType, so a failure in the test build subclass logs
            // that subclass's name even though this method is inherited.
            ExceptionLogger.LogException(ex, $"determining if entity {entityDefinition} exists in the context {this.GetType().Name}");
            // The bare throw keeps the original stack trace after logging; the caller still sees
            // the failure.
            throw;
         }
      }

      /// <summary>
      /// Determines if a type exists in the context.
      /// </summary>
      /// <param name="typeDefinition">The type definition being tested.</param>
      /// <returns>A value indicating whether the type exists in the context.</returns>
      public override bool CanInclude(ITypeDefinition typeDefinition)
      {
         try
         {
            // A null type gets false here, unlike the editing context, which reads Classification
            // without a null check.
            if (typeDefinition == null)
            {
               return false;
            }

            // Dynamic types are included in the build scope, while the editing context excludes
            // them.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if type {typeDefinition} exists in the context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if a process exists in the context.
      /// </summary>
      /// <param name="processDefinition">The process definition being tested.</param>
      /// <returns>A value indicating whether the process exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IProcessDefinition processDefinition)
      {
         try
         {
            // The test build subclass keeps this null rule in its own override before it reads the
            // process owner.
            if (processDefinition == null)
            {
               return false;
            }

            // Every non-null process is part of the build; the test build context narrows this by
            // the owner instead.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if process [{processDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the service address exists in the context.
      /// </summary>
      /// <param name="serviceAddress">The service address being tested.</param>
      /// <returns>A value indicating whether the service address exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IServiceAddress serviceAddress)
      {
         try
         {
            // A null service address is reported as not included, the same as entities, types and
            // processes here.
            if (serviceAddress == null)
            {
               return false;
            }

            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if service address [{serviceAddress}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the service process exists in the context.
      /// </summary>
      /// <param name="serviceProcessDefinition">The service process being tested.</param>
      /// <returns>A value indicating whether the service process exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
      {
         try
         {
            // No null check on this method, so a null service process is still reported as
            // included.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if service process [{serviceProcessDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the service process exists in the context.
      /// </summary>
      /// <param name="restServiceProcessDefinition">The service process being tested.</param>
      /// <returns>A value indicating whether the service process exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
      {
         try
         {
            // A null REST service process is reported as included as well.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if REST service process [{restServiceProcessDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the service process exists in the context.
      /// </summary>
      /// <param name="grpcServiceProcessDefinition">The service process being tested.</param>
      /// <returns>A value indicating whether the service process exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
      {
         try
         {
            // A null gRPC service process is reported as included as well.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if service process [{grpcServiceProcessDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the service reference exists in the context.
      /// </summary>
      /// <param name="serviceReferenceDefinition">The service reference being tested.</param>
      /// <returns>A value indicating whether the service reference exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
      {
         try
         {
            // Service references are included whatever they point to.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if service reference [{serviceReferenceDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the external process exists in the context.
      /// </summary>
      /// <param name="externalProcessDefinition">The external process being tested.</param>
      /// <returns>A value indicating whether the external process exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
      {
         try
         {
            // External processes are always part of the build scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if external process [{externalProcessDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the external reference exists in the context.
      /// </summary>
      /// <param name="externalReferenceDefinition">The external reference being tested.</param>
      /// <returns>A value indicating whether the external reference exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
      {
         try
         {
            // External reference definitions are always included.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if external reference [{externalReferenceDefinition}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the external reference exists in the context.
      /// </summary>
      /// <param name="externalReferenceResource">The external reference being tested.</param>
      /// <returns>A value indicating whether the external reference exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
      {
         try
         {
            // External reference resources are always included, with no null check.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if external reference [{externalReferenceResource}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the specified locale exists in the context.
      /// </summary>
      /// <param name="localeDefinition">The locale being tested.</param>
      /// <returns>A value indicating whether the locale exists in the bounded domain containing the context.</returns>
      public override bool CanInclude(ILocaleDefinition localeDefinition)
      {
         try
         {
            // Locales are included in the build, but the test build subclass overrides this to
            // exclude them.
            return true;
         }
         catch (Exception ex)
         {
            // This logging overload takes a format string and arguments; the locale and context
            // name fill the two placeholders.
            ExceptionLogger.LogException(ex, "determining whether the locale [{0}] exists in the context [{1}]", localeDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if a theme resource exist in this context.
      /// </summary>
      /// <param name="themeResource">The theme resource.</param>
      /// <returns>A value indicating if the theme resource exists in this context.</returns>
      public override bool CanInclude(ThemeResource themeResource)
      {
         try
         {
            // Theme resources are included in the build; the test build subclass excludes them.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining whether the theme resource [{0}] exists in the context [{1}]", themeResource, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if the change history exists in the context.
      /// </summary>
      /// <param name="changeLog">The change history being tested.</param>
      /// <returns>A value indicating whether the change history exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IChangeLog changeLog)
      {
         try
         {
            // Change history is always included in the build scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the change history [{changeLog}] exists in context {this.GetType().Name}");
            throw;
         }
      }

      /// <summary>
      /// Determines if the query service exists in the context.
      /// </summary>
      /// <param name="queryService">The query service being tested.</param>
      /// <returns>A value indicating whether the query service exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IQueryServiceDefinition queryService)
      {
         try
         {
            // Query services are always included in the build scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the query service [{0}] exists in context [{1}]", queryService, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if the data transfer exists in the context.
      /// </summary>
      /// <param name="dataTransfer">The data transfer being tested.</param>
      /// <returns>A value indicating whether the data transfer exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IDataTransferDefinition dataTransfer)
      {
         try
         {
            // Data transfers are always included in the build scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the data transfer [{0}] exists in context [{1}]", dataTransfer, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if a view element compatibility exists in the context.
      /// </summary>
      /// <param name="viewElementCompatibility">The view element compatibility to test for inclusion in the context.</param>
      /// <returns>A value indicating if the view element compatibility exists in the context.</returns>
      public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
      {
         try
         {
            // View element compatibility is the one kind this build context always leaves out,
            // while the editing context includes it; the test build context inherits this false.
            return false;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the view element compatibility [{viewElementCompatibility}] exists in the context [{this.GetType().Name}]");
            throw;
         }
      }

      /// <summary>
      /// Determines if an element pack exists in the context.
      /// </summary>
      /// <param name="viewElementPackDefinition">The element pack being tested.</param>
      /// <returns>A value indicating whether the element pack exists in the context.</returns>
      public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
      {
         try
         {
            // Element packs are included in the build; the test build subclass overrides this to
            // false.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if a view element exists in the context.
      /// </summary>
      /// <param name="viewElementDefinition">The view element being tested.</param>
      /// <returns>A value indicating whether the view element exists in the context.</returns>
      public override bool CanInclude(IViewElementDefinition viewElementDefinition)
      {
         try
         {
            // View elements are included in the build; the test build subclass overrides this to
            // false.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the view element [{viewElementDefinition}] exists in the context [{this.GetType().Name}]");
            throw;
         }
      }

      /// <summary>
      /// Determines if the element definition exists in the context.
      /// </summary>
      /// <param name="viewDefinition">The view being tested.</param>
      /// <returns>A value indicating whether the view exists in the context.</returns>
      public override bool CanInclude(IViewDefinition viewDefinition)
      {
         try
         {
            // Views are included in the build; the test build subclass overrides this to false.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the view [{viewDefinition}] exists in the context [{this.GetType().Name}]");
            throw;
         }
      }
   }
}
