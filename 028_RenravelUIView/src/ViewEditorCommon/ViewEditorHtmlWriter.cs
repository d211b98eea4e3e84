/*
 * Builds a standalone HTML preview page for a view or view element pack and saves it to
 * outputPath. GeneratePreviewHtmlFile writes the doctype and html tag, then the head (meta tags,
 * favicon, theme stylesheets), then the body (data attributes for the page script, resource script
 * tags, the view's data script, the project script, an optional preview override script and an
 * inline bootstrap), and finally closes html and flushes. All text goes into the inherited
 * ViewEditorWriter buffer, which is never cleared, so each instance should produce one page. Every
 * IncreaseTab is paired with a DecreaseTab so that indentation returns to zero at the end.
 */
using System;
using System.IO;
using System.Linq;

using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.View.Interface;
using MiriRa.Utility;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// ViewEditorHtmlWriter
    /// </summary>
    public class ViewEditorHtmlWriter : ViewEditorWriter
    {
        #region Public Methods
        /// <summary>
        /// Generate preview html for a given view definition.
        /// </summary>
        /// <param name="previewViewDefinition">The view definition.</param>
        /// <param name="outputPath">The output path.</param>
        public void GeneratePreviewHtmlFile(IViewElementContainerDefinition previewViewDefinition, string outputPath)
        {
            // Read once and passed to the body; a null or empty size means the body gets no
            // screen-size class.
            string defaultScreenSize = ProjectDefinition.Current.DisplaySettings.DefaultViewSize;

            // Head
            this.Write("<!DOCTYPE html>", true);
            this.Write(@"<html lang=""" + ProjectDefinition.Current.DisplaySettings.DefaultLocale + @""" xml:lang=""" + ProjectDefinition.Current.DisplaySettings.DefaultLocale + @""">", true);
            // Head and body are written one level in; the matching DecreaseTab comes just before
            // the closing html tag.
            this.IncreaseTab();

            // Head source
            GeneratePreviewHeadSourceContent();

            // Body
            GeneratePreviewBodyContent(previewViewDefinition, defaultScreenSize);

            // Close
            this.DecreaseTab();
            this.Write("</html>", true);

            // Write to file
            this.WriteFile(outputPath);
        }
        #endregion

        #region Generation Methods
        /// <summary>
        /// Generate html preview head source.
        /// </summary>
        private void GeneratePreviewHeadSourceContent()
        {
            this.Write("<head>", true);
            this.IncreaseTab();
            this.Write(@"<meta content=""text/html; charset=utf-8"" http-equiv=""Content-Type"" />", true);
            this.Write(@"<meta name=""viewport"" content=""width=device-width, initial-scale=1"">", true);
            this.Write(@"<title>Loading...</title>", true);
            // Paths are built by plain concatenation with no separator before "thirdParty/", e.g.
            // content path "/", group "G" and theme "T" give
            // "/thirdParty/G/skins/T/images/FavIcon.ico".
            this.Write(@"<link rel=""icon"" type=""image/x-icon"" href=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + ProjectDefinition.Current.Group + @"/skins/" + ProjectDefinition.Current.DisplaySettings.DefaultTheme + @"/images/FavIcon.ico"" />", true);
            var defaultSkinFolderName = ProjectDefinition.Current.DisplaySettings.DefaultTheme;

            // Styles
            var style = ThemeResourceService.Current.RetrieveStyleResources(defaultSkinFolderName)
                .Where(o => GenerateMinifiedFilesDifferently(o, true))
                .ToList();
            // Only Style resources that are not minified pass the filter. Each one becomes a link
            // tag, in the order the theme service returns them.
            foreach (var item in style)
            {
                this.Write(@"<link rel=""stylesheet"" type=""text/css"" href=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + ProjectDefinition.Current.Group + @"/skins/" + defaultSkinFolderName + @"/styles/" + item.Name + @".css"">", true);
            }

            // Close head
            this.DecreaseTab();
            this.Write("</head>", true);
        }

        /// <summary>
        /// Generate view content with body tag.
        /// </summary>
        /// <param name="viewDefinition">The view definition.</param>
        /// <param name="currentScreenSize">Size of the current screen.</param>
        private void GeneratePreviewBodyContent(IViewElementContainerDefinition viewDefinition, string currentScreenSize)
        {
            // Screen Variables
            var view = viewDefinition as ViewDefinition;
            // The definition must be a ViewDefinition or a ViewElementPackDefinition. If it is
            // neither, both casts yield null and the script selection below dereferences
            // viewElementPack.
            var viewElementPack = viewDefinition as ViewElementPackDefinition;
            var dataJsScreenName = viewDefinition.Name; // Default

            // Non-Global View Check for Modifier Group for FileName (Used for Data Js Variable)
            if (!string.IsNullOrEmpty(viewDefinition.GroupName))
            {
                // A group prefix is joined without a separator, e.g. group "Admin" and name
                // "Users" give "AdminUsers". This is the same name ViewEditorViewJsonWriter uses
                // for data/AdminUsers.js, which the script tag below loads.
                dataJsScreenName = viewDefinition.GroupName + dataJsScreenName;
            }

            // Element packs always report "false". Booleans print as "True"/"False", so they are
            // lowercased to match the script's === 'true' test.
            var isDefaultViewAsString = view == null ? false.ToString().ToLower() : view.ViewDefinitionProperties.IsDefaultView.ToString().ToLower();

            // From create-project tasks view config
            var defaultSkinFolderName = ProjectDefinition.Current.DisplaySettings.DefaultTheme;
            var defaultSpinnerFileName = ProjectDefinition.Current.DisplaySettings.DefaultSpinner;

            // Project/Group
            var currentGroup = ProjectDefinition.Current.Group;
            var currentProject = ProjectDefinition.Current.Name;

            //  BODY WITH DATA SCREEN NAME + STYLE (MODAL + SCREEN SIZE) 
            if (view != null && view.ViewDefinitionProperties.IsModal)
            {
                // Create Body Tag for Modal with Custom Sizes
                var isModalCustomSizeData = string.Empty;

                // The custom height and width attributes are added only when ModalSize is exactly
                // "Custom", compared case-sensitively.
                if ("Custom".Equals(view.ViewDefinitionProperties.ModalSize))
                {
                    isModalCustomSizeData = @" data-custommodalheight=""" + view.ViewDefinitionProperties.ModalHeight + @""" data-custommodalwidth=""" + view.ViewDefinitionProperties.ModalWidth + @"""";
                }

                // Modal views carry data-modalsize and may add a screen-size class. Non-modal
                // views and element packs fall to the branches below.
                if (StringExtensions.IsNotEmpty(currentScreenSize))
                {
                    var bodyModal = @"<body data-viewname=""" + dataJsScreenName + @""" data-defaultpage=""" + isDefaultViewAsString + @""" data-theme=""" + defaultSkinFolderName + @""" data-spinner=""" + defaultSpinnerFileName + @""" data-group=""" + currentGroup + @""" ";
                    // The screen-size class is lowercased, e.g. "Large" gives
                    // aldenor-screen-size-large.
                    bodyModal += @"data-project=""" + currentProject + @""" data-modalsize=""" + view.ViewDefinitionProperties.ModalSize + @"""" + isModalCustomSizeData + @" class=""aldenor-screen-size-" + currentScreenSize.ToLower() + @""">";

                    this.Write(bodyModal, true);
                }
                else
                {
                    // This is the same modal body tag, but without a screen-size class because the
                    // size is empty.
                    this.Write(@"<body data-viewname=""" + dataJsScreenName + @""" data-defaultpage=""" + isDefaultViewAsString + @""" data-theme=""" + defaultSkinFolderName + @""" data-spinner=""" + defaultSpinnerFileName + @""" data-group=""" + currentGroup + @""" data-project=""" + currentProject + @""" data-modalsize=""" + view.ViewDefinitionProperties.ModalSize + @"""" + isModalCustomSizeData + @">", true);
                }
            }

            // Body with Regular View
            else if (StringExtensions.IsNotEmpty(currentScreenSize))
            {
                // This branch covers a regular view or an element pack when a screen size is
                // known.
                this.Write(@"<body data-viewname=""" + dataJsScreenName + @""" data-defaultpage=""" + isDefaultViewAsString + @""" data-theme=""" + defaultSkinFolderName + @""" data-spinner=""" + defaultSpinnerFileName + @""" data-group=""" + currentGroup + @""" data-project=""" + currentProject + @""" class=""aldenor-screen-size-" + currentScreenSize.ToLower() + @""">", true);
            }
            else
            {
                this.Write(@"<body data-viewname=""" + dataJsScreenName + @""" data-defaultpage=""" + isDefaultViewAsString + @""" data-theme=""" + defaultSkinFolderName + @""" data-spinner=""" + defaultSpinnerFileName + @""" data-group=""" + currentGroup + @""" data-project=""" + currentProject + @""">", true);
            }

            // Scripts and the bootstrap block sit one level deeper than the body tag.
            this.IncreaseTab();

            // Scripts 
            var scripts = view != null ? view.ResourceReferences.Scripts.Where(scriptResource => !scriptResource.IsComponent).Distinct().ToList()
                                    : viewElementPack.ResourceReferences.Scripts.Where(scriptResource => !scriptResource.IsComponent).Distinct().ToList();

            // Component scripts were already excluded and duplicates removed. Here, resources with
            // no group or with a "Styles/" group are also skipped.
            foreach (var script in scripts.Where(script => !script.GroupName.IsNullOrEmpty() && !script.GroupName.StartsWith("Styles/")))
            {
                this.ReadAndWriteScript(script);
            }

            // Create script tag
            this.Write(@"<script src=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"data/" + dataJsScreenName + @".js"" type=""text/javascript""></script>", true);
            // Written after the data script, so the view data variable is defined before the
            // project script runs, since plain script tags execute in document order.
            this.Write(@"<script src=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + ProjectDefinition.Current.Group + @"/scripts/" + ProjectDefinition.Current.Name + @".js"" type=""text/javascript""></script>", true);

            // Preview override script name
            var parentPathCoreLibrary = FileSystemPathService.Current.GetScriptsPath(ProjectDefinition.Current, ProjectDefinition.Current.CoreLibrary);
            // The existence check looks in the core library's scripts folder on disk. The emitted
            // tag, however, points at the project group's thirdParty scripts path.
            var fileName = string.Format(MiriRa.Configuration.Settings.Current.PreviewScriptName + ".js");
            var fullPath = Path.Combine(parentPathCoreLibrary, fileName);
            var fileExists = FileSystemAccessService.Current.FileExists(fullPath);

            // When no override file exists on disk, no tag is written at all.
            if (fileExists)
            {
                this.Write(@"<script src=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + ProjectDefinition.Current.Group + @"/scripts/" + MiriRa.Configuration.Settings.Current.PreviewScriptName + @".js"" type=""text/javascript""></script>", true);
            }

            this.Write(@"<script type=""text/javascript"">", true);

            // Generate Body of Scripts
            this.GenerateProxyBodyScriptContent();

            this.Write(@"</script>", true);

            this.DecreaseTab();
            this.Write("</body>", true);
        }

        /// <summary>
        /// Generates the proxy body script content.
        /// </summary>
        private void GenerateProxyBodyScriptContent()
        {
            // Body Scripts
            this.IncreaseTab();
            // The bootstrap runs after the document is parsed. This lets it read the body's data
            // attributes written above.
            this.Write("document.addEventListener('DOMContentLoaded',", true);

            this.IncreaseTab();
            this.Write("function () {", true);

            this.IncreaseTab();
            // The handler detaches itself through arguments.callee, so Page.Setup runs at most
            // once.
            this.Write("document.removeEventListener('DOMContentLoaded', arguments.callee, false);", true);
            // This passes the view name attribute and a boolean parsed from the lowercased
            // data-defaultpage value.
            this.Write("Page.Setup(document.body.getAttribute('data-viewname'), document.body.getAttribute('data-defaultpage') === 'true');", true);
            this.DecreaseTab();

            this.Write("}, false", true); // Listen to up and not down (true)
            this.DecreaseTab();
            this.Write(");", true);
        }

        /// <summary>
        /// Reads and writes the script.
        /// </summary>
        /// <param name="o">The o.</param>
        private void ReadAndWriteScript(ViewElementResourceReference o)
        {
            // For a "Scripts/..." group, the second path segment names the folder, e.g.
            // "Scripts/Vendor" gives thirdParty/Vendor/scripts/Name.js.
            if (StringExtensions.IsNotEmpty(o.GroupName) && o.GroupName.StartsWith("Scripts/"))
            {
                var scriptPath = o.GroupName.Split('/')[1];
                // The special segment "URL" means o.Name already holds a full script address, so
                // it is used as-is without a ".js" suffix.
                if (scriptPath == "URL")
                {
                    this.Write(@"<script src=""" + o.Name + @"""></script>", true);
                }
                else
                {
                    this.Write(@"<script src=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + scriptPath + @"/scripts/" + o.Name + @".js"" type=""text/javascript""></script>", true);
                }
            }
            else
            {
                // Any other group name is used whole as the folder, e.g. "Core" gives
                // thirdParty/Core/scripts/Name.js.
                this.Write(@"<script src=""" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + @"thirdParty/" + o.GroupName + @"/scripts/" + o.Name + @".js"" type=""text/javascript""></script>", true);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Certain resources need to be generated differently (e.g. JqWidgetSettings)
        /// </summary>
        /// <param name="o">The resource.</param>
        /// <param name="s">if set to <c>true</c> [s].</param>
        /// <returns>A bool flag to decide whether or not to return the resource in question.</returns>
        private static bool GenerateMinifiedFilesDifferently(ThemeResource o, bool s)
        {
            // With s true, a resource passes only if it is a Style and IsMinifiedResource is
            // false. With s false, only minified styles would pass.
            return o.ThemeResourceType == Dal.Interface.DataCarrier.ThemeResourceType.Style && o.IsMinifiedResource == !s;
        }
        #endregion
    }
}
