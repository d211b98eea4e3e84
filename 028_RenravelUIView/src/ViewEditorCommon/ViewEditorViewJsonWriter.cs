using Renravel.Common.ServiceLocation;
using MiriRa.Project;

using System.IO;

using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Utility;
using MiriRa.View;
using MiriRa.View.Interface;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// ViewEditorViewJsonWriter
    /// </summary>
    public class ViewEditorViewJsonWriter : ViewEditorWriter
    {
        #region Public Methods
        /// <summary>
        /// Generate preview screen file for a given screen definition.
        /// </summary>
        /// <param name="previewDefinition">The view definition.</param>
        /// <param name="projectDefinition">The view editor project definition.</param>
        /// <param name="previewIdentityToken">The view editor preview identity token.</param>
        /// <param name="asJavascriptVariable">Generate data/{name}.js instead of data/{name}.json</param>
        public void GenerateViewJsonFile(IViewElementContainerDefinition previewDefinition, IProjectDefinition projectDefinition, string previewIdentityToken, bool asJavascriptVariable)
        {
            // Start JSON
            this.Write(asJavascriptVariable ? "var viewJson = {" : "{", true);

            // Generate JSON Elements
            this.GenerateViewJsonViewElement(previewDefinition);
            // The view block ends with a comma; this block supplies the members after it and must
            // not end with one.
            this.GenerateViewJsonNonViewElement(previewDefinition);

            // Close JSON
            this.Write(asJavascriptVariable ? "};" : "}", true);

            // Write to File
            var outputFile = previewDefinition is IViewDefinition
                ? this.RetrieveViewOutputFile(projectDefinition, (IViewDefinition)previewDefinition, previewIdentityToken, asJavascriptVariable)
                : this.RetrieveViewElementPackOutputFile(projectDefinition, previewDefinition as IViewElementPackDefinition, previewIdentityToken, asJavascriptVariable);

            // The file name must match the data/{name}.js script the HTML page links.
            this.WriteFile(outputFile);
        }
        #endregion

        #region Generation Methods
        /// <summary>
        /// Generates the JSON view element.
        /// </summary>
        /// <param name="previewDefinition">The view definition.</param>
        private void GenerateViewJsonViewElement(IViewElementContainerDefinition previewDefinition)
        {
            this.IncreaseTab();

            this.Write(@"""View"": ", true);
            // Stays "{}" if the definition is neither a view nor a pack.
            var container = "{}";

            if (previewDefinition is ViewDefinition)
            {
                container = ServiceFactory.Current.Create<IViewJsonGenerator>().GenerateView((IViewDefinition)previewDefinition);
            }

            if (previewDefinition is ViewElementPackDefinition)
            {
                container = ServiceFactory.Current.Create<IViewJsonGenerator>().GenerateElementPack((IViewElementPackDefinition)previewDefinition);
            }

            this.Write(container, true);

            // The comma goes on its own line after the generated object.
            this.Write(",", true);
            this.DecreaseTab();
        }

        /// <summary>
        /// Generates the JSON non-view element.
        /// </summary>
        /// <param name="previewDefinition">The view definition.</param>
        private void GenerateViewJsonNonViewElement(IViewElementContainerDefinition previewDefinition)
        {
            // Identity Token
            this.IncreaseTab();
            this.Write(@"""IdentityToken"": null,", true);

            // Generate TimeoutRedirect
            var context = ProjectDefinition.Current.RetrievePreviewBuildContext(previewDefinition);
            var viewDefinition = ViewDefinitionService.Current.RetrieveDefaultView(context);

            if (viewDefinition != null)
            {
                // TimeoutRedirect is left out entirely when no default view exists.
                this.Write(@"""TimeoutRedirect"": """ + viewDefinition.ViewUrl + @""",", true);
            }

            // Generate Authentication Mode for Model 
            this.Write(@"""AuthenticationMode"": null,", true);

            // Generate UiValidation
            this.Write(@"""UiValidation"": {", true);
            {
                this.IncreaseTab();
                this.Write(@"""Title"": null,", true);

                this.Write(@"""EventDetailId"": null,", true);
                this.Write(@"""UiValidationResults"": [],", true);
                this.Write(@"""ContainsError"": ""No"",", true);
                // Last member of UiValidation, so no trailing comma.
                this.Write(@"""ValidationExists"": ""No""", true);
                this.DecreaseTab();
                this.Write(@"},", true);
            }

            // Generate NotificationInstructions
            this.Write(@"""NotificationInstructions"": null,", true);

            // Generate IdentityTokenTimeout
            this.Write(@"""IdentityTokenTimeout"": -1", true);

            this.DecreaseTab();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Temp or permanent output file path for a given view
        /// </summary>
        /// <param name="projectDefinition">The project definition</param>
        /// <param name="viewDefinition">The view definition.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        /// <param name="asJavascriptVariable">Generate data/{name}.js instead of data/{name}.json</param>
        /// <returns>The output file path as a string.</returns>
        private string RetrieveViewOutputFile(IProjectDefinition projectDefinition, IViewDefinition viewDefinition, string previewIdentityToken, bool asJavascriptVariable)
        {
            var viewDefinitionName = viewDefinition.Name;
            if (!string.IsNullOrEmpty(viewDefinition.GroupName))
            {
                viewDefinitionName = viewDefinition.GroupName + viewDefinitionName;
            }
            // Example: group "Admin", name "Users", js gives
            // wwwroot{contentPath}data/AdminUsers.js under the preview path.
            return this.RetrieveScreenOutputFile(projectDefinition, viewDefinitionName, previewIdentityToken, asJavascriptVariable ? "js" : "json");
        }

        /// <summary>
        /// Temp or permanent output file path for a given view element pack
        /// </summary>
        /// <param name="projectDefinition">The project definition</param>
        /// <param name="viewDefinition">The view definition.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        /// <param name="asJavascriptVariable">Generate data/{name}.js instead of data/{name}.json</param>
        /// <returns>The output file path as a string.</returns>
        private string RetrieveViewElementPackOutputFile(IProjectDefinition projectDefinition, IViewElementPackDefinition viewDefinition, string previewIdentityToken, bool asJavascriptVariable)
        {
            var viewDefinitionName = viewDefinition.Name;
            if (!string.IsNullOrEmpty(viewDefinition.GroupName))
            {
                viewDefinitionName = viewDefinition.GroupName + viewDefinitionName;
            }
            return this.RetrieveScreenOutputFile(projectDefinition, viewDefinitionName, previewIdentityToken, asJavascriptVariable ? "js" : "json");
        }

        /// <summary>
        /// Temp or permanent output file path for a given screen
        /// </summary>
        /// <param name="projectDefinition">The project definition</param>
        /// <param name="name">The name.</param>
        /// <param name="previewIdentityToken">The preview identity token.</param>
        /// <param name="ending">The ending of the file</param>
        /// <returns>The output file path as a string.</returns>
        private string RetrieveScreenOutputFile(IProjectDefinition projectDefinition, string name, string previewIdentityToken, string ending)
        {
            var previewViewPath = FileSystemPathService.Current.GetPreviewViewBuildPath(projectDefinition.ProjectDco, previewIdentityToken);
            // Content path is concatenated directly, so it must start and end with a slash.
            var previewViewData = "wwwroot" + ProjectDefinition.Current.DisplaySettings.DefaultContentPath + "data";
            var fileName = name + "." + ending;
            return Path.Combine(previewViewPath, previewViewData, fileName);
        }
        #endregion
    }
}
