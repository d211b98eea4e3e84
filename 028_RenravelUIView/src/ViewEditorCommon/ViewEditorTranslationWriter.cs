using System;
using System.IO;

using System.Linq;
using System.Web;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Localization;
using MiriRa.Utility;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// ViewEditorTranslationWriter
    /// </summary>
    public class ViewEditorTranslationWriter : ViewEditorWriter
    {
        #region Public Methods
        /// <summary>
        /// Generate preview locale file for a given locale.
        /// </summary>
        /// <param name="previewDefinition">The current view definition.</param>
        /// <param name="projectDefinition">The current project definition.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        public void GeneratePreviewLocaleFile(IViewElementContainerDefinition previewDefinition, IProjectDefinition projectDefinition, string previewIdentityToken)
        {
            // The build context is taken from the current project, while output paths use the
            // projectDefinition argument.
            var buildContext = ProjectDefinition.Current.RetrievePreviewBuildContext(previewDefinition);
            var implementationLibrary = ProjectDefinition.Current.ImplementationLibrary;

            if (implementationLibrary == null && previewDefinition != null)
            {
                // Falls back to the library owning the definition; the cast throws if the
                // definition does not implement IEditableComponent.
                implementationLibrary = previewDefinition.LibraryDefinition;
            }

            if (implementationLibrary == null)
            {
                return;
            }

            var supportedLocales = LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, implementationLibrary).ToList();

            // With no supported locales no file is written at all.
            if (!supportedLocales.IsNotEmpty())
            {
                return;
            }

            foreach (var localeName in supportedLocales)
            {
                // The same writer buffer is reused, so each locale file also holds the text of
                // every locale written before it.
                GenerateLocaleFileForLocale(localeName, projectDefinition, implementationLibrary, buildContext, previewIdentityToken);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the output file path for a given locale.
        /// </summary>
        /// <param name="localeName">Name of the locale.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        /// <returns>A string containing the output file path.</returns>
        private static string GetOutputFilePath(string localeName, IProjectDefinition projectDefinition, string previewIdentityToken)
        {
            var previewViewPath = FileSystemPathService.Current.GetPreviewViewBuildPath(projectDefinition.ProjectDco, previewIdentityToken);
            var previewViewTranslationsPath = "wwwroot" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + "locales";

            // Example: locale "en" gives {previewPath}/wwwroot{contentPath}locales/en/locale.json.
            return Path.Combine(previewViewPath, previewViewTranslationsPath, localeName, "locale.json");
        }

        /// <summary>
        /// Generates the locale file for the given locale.
        /// </summary>
        /// <param name="localeName">Name of the locale.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="library">The current library.</param>
        /// <param name="context">The current context.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        private void GenerateLocaleFileForLocale(string localeName, IProjectDefinition projectDefinition, ILibraryDefinition library, IOperatingContext context, string previewIdentityToken)
        {
            this.GenerateLocaleContent(localeName, library, context);

            this.WriteFile(GetOutputFilePath(localeName, projectDefinition, previewIdentityToken));
        }

        /// <summary>
        /// Generates the locale content for the given library.
        /// </summary>
        /// <param name="localeName">Name of the locale.</param>
        /// <param name="library">The current library.</param>
        /// <param name="context">The current context.</param>
        private void GenerateLocaleContent(string localeName, ILibraryDefinition library, IOperatingContext context)
        {
            try
            {
                var localeEntries = LocaleDefinitionService.Current.FindAggregateLocaleEntries(library, localeName, context);

                // Empty entries leave the buffer untouched, yet the caller still writes the file.
                if (!localeEntries.IsNotEmpty())
                {
                    return;
                }

                this.Write("{", true);

                //increase tabs
                this.IncreaseTab();

                // Write locales
                var lastEntry = localeEntries.Last();

                foreach (var item in localeEntries)
                {
                    // Keys and values are escaped as JSON string content.
                    var itemLine = "\"" + HttpUtility.JavaScriptStringEncode(item.Key) + "\": \"" + HttpUtility.JavaScriptStringEncode(item.Value.Value) + "\"";

                    // Equals, not position, finds the last entry, so a duplicate of it earlier in
                    // the list also loses its comma.
                    if (!item.Equals(lastEntry))
                    {
                        itemLine += ",";
                    }

                    this.Write(itemLine, true);
                }

                this.DecreaseTab();

                //End Screen
                this.Write("}", true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating file [locale.json] for locale [{1}]", localeName);

                // Logged then rethrown, so one locale failing stops the rest.
                throw;
            }
        }
        #endregion
    }
}
