using System;

using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Common;
using MiriRa.Localization;
using MiriRa.View;

namespace MiriRa.BoundedContext
{
   /// <summary>
   /// Represents a library project test build context in a bounded domain model.
   /// </summary>
   public class LibraryProjectTestBuildContext : LibraryProjectBuildContext
   {
      /// <summary>
      /// Creates a new library project test build context.
      /// </summary>
      /// <param name="projectDefinition">The project definition associated with this context.</param>
      public LibraryProjectTestBuildContext(IProjectDefinition projectDefinition)
         : base(projectDefinition)
      {
      }

      /// <summary>
      /// Determines if the test process definition exists in the context.
      /// </summary>
      /// <param name="processDefinition">The test process definition being tested.</param>
      /// <returns>A value indicating whether the test process definition exists in the bounded domain containing
      /// context A.</returns>
      public override bool CanInclude(IProcessDefinition processDefinition)
      {
         // Only processes, locales, themes and view kinds are overridden; every other kind keeps
         // the build context's answer, including the exclusion of view element compatibility.
         try
         {
            // The null check has to come before Owner is read, or a null process would throw
            // instead of returning false.
            if (processDefinition == null)
            {
               return false;
            }

            // The cast to IModelDefinition chooses which CanInclude overload runs, so the process
            // is in scope only if its owner is. An owner that is not an IModelDefinition makes the
            // cast throw, and that is logged and rethrown below.
            return this.CanInclude((IModelDefinition)processDefinition.Owner);
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if process [{processDefinition}] exists in context {this.GetType().Name}");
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
            // Locales are left out of test builds even though the normal build includes them.
            return false;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining whether the locale [{0}] exists in the context [{1}]", localeDefinition, this.GetType().Name);
            throw;
         }
      }

      /// <summary>
      /// Determines if a theme resource exists in this context.
      /// </summary>
      /// <param name="themeResource">The theme resource.</param>
      /// <returns>A value indicating if the theme resource exists in this context.</returns>
      public override bool CanInclude(ThemeResource themeResource)
      {
         try
         {
            // Theme resources are left out of test builds.
            return false;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, "determining whether the theme resource [{0}] exists in the context [{1}]", themeResource, this.GetType().Name);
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
            // Element packs are left out of test builds, along with view elements and views below.
            return false;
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
            // View elements are never part of a test build.
            return false;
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
            // Views are never part of a test build.
            return false;
         }
         catch (Exception ex)
         {
            ExceptionLogger.LogException(ex, $"determining if the view [{viewDefinition}] exists in the context [{this.GetType().Name}]");
            throw;
         }
      }
   }
}
