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
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
   /// <summary>
   /// Represents a library project context.
   /// </summary>
   public class LibraryProjectContext : ProjectContext
   {
      /// <summary>
      /// Creates a new library project context.
      /// </summary>
      /// <param name="projectDefinition">The project definition associated with this context.</param>
      public LibraryProjectContext(IProjectDefinition projectDefinition)
         : base(projectDefinition)
      {
      }

      /// <summary>
      /// Determines if an entity exists in the context.
      /// </summary>
      /// <param name="entityDefinition">The entity definition being tested for inclusion in the context.</param>
      /// <returns>A value indicating if the entity exists in the context.</returns>
      public override bool CanInclude(IEntityDefinition entityDefinition)
      {
         // All answers from the editing context go through this try block, which logs the element
         // and context type and then rethrows.
         try
         {
            // There is no null check here, so every entity, null included, is in the editing
            // scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if entity [{0}] exists in context [{1}]", entityDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if an element pack exists in the context.
      /// </summary>
      /// <param name="viewElementPackDefinition">The element pack definition being tested.</param>
      /// <returns>A value indicating whether the element pack exists in the context.</returns>
      public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
      {
         try
         {
            // Element packs are always part of the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, this.GetType().Name);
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
         // Classification is read without a null check, so a null type throws here; the exception
         // is logged below and rethrown instead of returning false.
         try
         {
            // Classification is a flags value, so any type that has the Dynamic bit set is
            // excluded, whatever other bits it also carries.
            if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic))
            {
               return false;
            }

            // Every type that is not dynamic is in the editing scope, and the build context
            // includes dynamic types too.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if type [{0}] exists in context [{1}]", typeDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if a process exists in the context.
      /// </summary>
      /// <param name="processDefinition">The process definition being tested.</param>
      /// <returns>A value indicating whether the process exists in the context.</returns>
      public override bool CanInclude(IProcessDefinition processDefinition)
      {
         try
         {
            // Every process, null included, is in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if process [{0}] exists in context [{1}]", processDefinition, this.GetType().Name);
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
            // Change history is always part of the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the change history [{0}] exists in context [{1}]", changeLog, this.GetType().Name);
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
            // Query services are always part of the editing scope.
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
            // Data transfers are always part of the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the data transfer [{0}] exists in context [{1}]", dataTransfer, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if the service address exists in the context.
      /// </summary>
      /// <param name="serviceAddress">The service address to test for inclusion in the context.</param>
      /// <returns>A value indicating if the service address exists in the context.</returns>
      public override bool CanInclude(IServiceAddress serviceAddress)
      {
         try
         {
            // Service addresses are always in scope here, and null is not turned away as it is in
            // the build context.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the service address [{0}] exists in context [{1}]", serviceAddress, this.GetType().Name);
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
            // SOAP service processes are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if service process [{0}] exists in context [{1}]", serviceProcessDefinition, this.GetType().Name);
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
            // REST service processes are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if REST service process [{0}] exists in context [{1}]", restServiceProcessDefinition, this.GetType().Name);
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
            // gRPC service processes are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            // This message uses string interpolation where its neighbours use format arguments;
            // both give the element and the context name.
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
            // Service references are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if service reference [{0}] exists in context [{1}]", serviceReferenceDefinition, this.GetType().Name);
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
            // External processes are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if external process [{0}] exists in context [{1}]", externalProcessDefinition, this.GetType().Name);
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
            // External reference definitions are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if external reference [{0}] exists in context [{1}]", externalReferenceDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if the external reference resource exists in the context.
      /// </summary>
      /// <param name="externalReferenceResource">The external reference resource being tested.</param>
      /// <returns>A value indicating whether the external reference resource exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
      {
         try
         {
            // External reference resources are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if external reference resource [{0}] exists in context [{1}]", externalReferenceResource, this.GetType().Name);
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
            // View elements are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, this.GetType().Name);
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
            // Compatibility entries are editable in the library, though the build context always
            // excludes them.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the view element compatibility [{viewElementCompatibility}] exists in the context [{this.GetType().Name}]");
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
            // Views are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, this.GetType().Name);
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
            // Locales are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determine if the locale [{0}] exists in the context [{1}]", localeDefinition, this.GetType().Name);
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
            // Theme resources are always in the editing scope.
            return true;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determine if the theme resource [{0}] exists in the context [{1}]", themeResource, this.GetType().Name);
            throw;
         }
      }
   }
}
