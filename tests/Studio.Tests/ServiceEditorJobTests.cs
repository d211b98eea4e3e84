/*
 * Drives the studio's service editors headlessly: query services, SOAP, REST and gRPC service
 * references with their address and security dialogs, theme resources, localization entries and
 * deployment environments. Each test opens a project in a HeadlessStudio, navigates to an editor
 * the way the studio's menu or home action does, fills its fields, saves, and reads the result
 * back through the model's Current service. The service-reference tests share a fixed order:
 * OpenedServiceReferenceEditor saves the new reference once, and only then does AddServiceAddress
 * select the Reference tab and fill the address dialog. Missing Settings values are set by
 * reflection, and documents the addresses point at are written under studio.Root.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using MiriRa.Deployment;
using MiriRa.Localization;
using MiriRa.QueryService;
using MiriRa.WebService;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.View;
using Renravel.UI.View.DeploymentEnvironments;
using Renravel.UI.View.LocalizationEditor;
using Renravel.UI.View.QueryServiceEditor;
using Renravel.UI.View.QueryServiceEditor.QueryEditor;
using Renravel.UI.View.ResourceEditor;
using Renravel.UI.View.ServiceReferenceCreator;
using Renravel.UI.View.ServiceReferenceEditor;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Service editor jobs (query service, service references and their security dialogs, resources, localization, deployment environments) driven as the studio drives them.</summary>
    public class ServiceEditorJobTests
    {
        [Fact]
        public void QueryServiceEditorCreatesQueryServiceAndSavesIt()
        {
            using (var studio = new HeadlessStudio())
            {
                // The opened project must have exactly one library, which holds the new query
                // service.
                var library = studio.OpenProject().Libraries.Single();

                // ImplementationHome's AddQueryServiceAction.
                NavigationService.Current.NavigateTo<QueryServiceEditorNavigationParameters, IQueryServiceEditorViewModel>(RegionNames.PrimaryWorkSpace, new QueryServiceEditorNavigationParameters(library.Id) { CategoryName = "Queries" });
                // The cast to the concrete editor reaches Name, the tab handler and
                // ModelDefinition.
                var editor = (QueryServiceEditorViewModel)studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IQueryServiceEditorViewModel>().Single();
                editor.Name = "OpenOrders";
                // Selecting the Query tab puts the query editor into the editor's tab region;
                // without it Single() below finds nothing.
                editor.HandleQueryServiceEditorTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Query));
                var query = editor.RegionManager.Regions[RegionNames.QueryServiceEditorQueryTabRegion].ActiveViews.OfType<IQueryServiceQueryEditorViewModel>().Single();
                ((QueryServiceQueryEditorViewModel)query).Query = "select Id from Orders";
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The saved model is found through the Id the editor's model definition carries.
                var saved = QueryServiceDefinitionService.Current.FindById(editor.ModelDefinition.Id);
                Assert.Equal("OpenOrders", saved.Name);
                Assert.Equal("select Id from Orders", saved.Query);
            }
        }

        [Fact]
        public void ServiceReferenceCreatorOpensSoapEditorWhichAddsWsdlAddressAndSaves()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // A minimal WSDL document named Billing is written as a local file, and its path
                // becomes the address.
                var wsdl = WriteFile(studio, "billing.wsdl", "<definitions xmlns=\"http://schemas.xmlsoap.org/wsdl/\" name=\"Billing\"/>");

                // ImplementationHome's AddServiceReferenceAction.
                NavigationService.Current.NavigateTo<ServiceReferenceCreatorNavigationParameters, IServiceReferenceCreatorViewModel>(RegionNames.DialogRegion, new ServiceReferenceCreatorNavigationParameters(library.Id) { CategoryName = "Services" });
                var creator = (ServiceReferenceCreatorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IServiceReferenceCreatorViewModel>().Single();
                creator.ServiceReferenceName = "Billing";
                creator.ReferenceType = ServiceReferenceType.Soap;
                // The creator hands the chosen SOAP type and name on to the SOAP editor in the
                // workspace.
                creator.NavigateToServiceReferenceEditorCommand.Execute();

                // The new reference is saved once here, since an address can only be added to a
                // saved reference.
                var editor = OpenedServiceReferenceEditor<ISoapServiceReferenceEditorViewModel>(studio);
                AddServiceAddress<ISoapServiceReferenceDefinition, ISoapReferenceDetailListEditorViewModel, ISoapReferenceDetailEditorViewModel>(editor, "Billing", wsdl);
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                var saved = SoapServiceReferenceDefinitionService.Current.FindById(((SoapServiceReferenceEditorViewModel)editor).ModelDefinition.Id);
                Assert.Equal("Billing", saved.Name);
                Assert.Contains("wsdl", saved.ServiceAddresses.Single().Content);
                // The library lists exactly this one SOAP reference, so the editor did not save a
                // second copy.
                Assert.Equal(new[] { saved.Id }, library.SoapServiceReferenceDefinitions.Select(definition => definition.Id));
            }
        }

        [Fact]
        public void RestEditorAddsOpenApiAddressAndApiKeyAndBasicSecurityThroughTheirDialogs()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // The OpenAPI document declares an apiKey scheme named X-Key. Its appearance in
                // the saved address content below shows that the document's text was stored, not
                // only its path.
                var openApi = WriteFile(studio, "orders.json", @"{ ""openapi"": ""3.0.0"", ""info"": { ""title"": ""Orders"", ""version"": ""1"" },
  ""paths"": { ""/orders"": { ""get"": { ""operationId"": ""GetOrders"", ""responses"": { ""200"": { ""description"": ""ok"" } } } } },
  ""components"": { ""securitySchemes"": { ""key"": { ""type"": ""apiKey"", ""name"": ""X-Key"", ""in"": ""header"" } } } }");

                // Where the creator sends a REST reference.
                NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(library.Id, ServiceReferenceType.Rest) { ServiceReferenceName = "Orders", CategoryName = "Services" });
                var editor = OpenedServiceReferenceEditor<IRestServiceReferenceEditorViewModel>(studio);
                // The model is kept so that the reference can be reloaded after the editor closes.
                var model = ((RestServiceReferenceEditorViewModel)editor).ModelDefinition;
                AddServiceAddress<IRestServiceReferenceDefinition, IRestReferenceDetailListEditorViewModel, IRestReferenceDetailEditorViewModel>(editor, "Orders", openApi);
                // Its security schemes are applied through Dispatcher.Invoke(Action, DispatcherPriority), which Mono's WindowsBase lacks: not asserted.
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();
                // A second tab in one editor compares tab items with Equals, which Mono's DependencyObject does not implement:
                // the reference is reopened (as the explorer opens it) and its Security tab is the first one chosen.
                editor.CloseCommand.Execute();
                // The reference is reloaded from its service before it is reopened, so the second
                // editor starts from the saved state.
                Renravel.UI.ModelNavigationService.Current.Navigate(RestServiceReferenceDefinitionService.Current.FindById(model.Id), MiriRa.Project.ProjectDefinition.Current.Context);
                editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IRestServiceReferenceEditorViewModel>().Single();

                editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Security));
                var security = editor.RegionManager.Regions[RegionNames.SecurityListEditorTabRegion].ActiveViews.OfType<ISecurityListEditorViewModel>().Single();
                // CanExecute is asserted first, so a disabled command fails the test with a clear
                // assertion.
                Assert.True(security.AddApiKeySecurityCommand.CanExecute());
                security.AddApiKeySecurityCommand.Execute();
                // Dialog takes the last view in the modal region, which is the newest dialog.
                var apiKey = Dialog<IApiKeySecurityEditorViewModel>(editor);
                apiKey.ApiKey = Secret("k-123");
                ((DataEditorViewModel)(object)apiKey).OkButtonCommand.Execute();
                security.AddBasicSecurityCommand.Execute();
                var basic = Dialog<IBasicSecurityEditorViewModel>(editor);
                basic.Password = Secret("p-456");
                ((DataEditorViewModel)(object)basic).OkButtonCommand.Execute();
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                var saved = RestServiceReferenceDefinitionService.Current.FindById(model.Id);
                Assert.Contains("X-Key", saved.ServiceAddresses.Single().Content);
                // Both saved secrets keep their length: "k-123" and "p-456" are 5 characters each.
                Assert.Equal(5, saved.ApiKeySecurityDefinitions.Single().ApiKey.Length);
                Assert.Equal(5, saved.BasicSecurityDefinitions.Single().Password.Length);
            }
        }

        [Fact]
        public void GrpcEditorAddsProtoAddressAndSaves()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // A proto3 file declaring service Stock. The "service Stock" check below finds it
                // in the saved content.
                var proto = WriteFile(studio, "stock.proto", "syntax = \"proto3\";\nservice Stock { rpc Count (Item) returns (Item); }\nmessage Item { string name = 1; }\n");

                NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IGrpcServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(library.Id, ServiceReferenceType.Grpc) { ServiceReferenceName = "Stock", CategoryName = "Services" });
                var editor = OpenedServiceReferenceEditor<IGrpcServiceReferenceEditorViewModel>(studio);
                AddServiceAddress<IGrpcServiceReferenceDefinition, IGrpcReferenceDetailListEditorViewModel, IGrpcReferenceDetailEditorViewModel>(editor, "Stock", proto);
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                var saved = GrpcServiceReferenceDefinitionService.Current.FindById(((GrpcServiceReferenceEditorViewModel)editor).ModelDefinition.Id);
                Assert.Contains("service Stock", saved.ServiceAddresses.Single().Content);
                // The library lists exactly this one gRPC reference.
                Assert.Equal(new[] { saved.Id }, library.GrpcServiceReferenceDefinitions.Select(definition => definition.Id));
            }
        }

        [Fact]
        public void ResourceEditorAddsAnImageToTheProjectsTheme()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // A 1x1 PNG.
                var image = Path.Combine(studio.Root, "logo.png");
                File.WriteAllBytes(image, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));

                // Where a library keeps its themes (Settings' default, which the harness's uninitialized Settings lacks); the
                // project's themes are the descriptions of its "Theme" enumeration (a framework library's in a real project).
                typeof(MiriRa.Configuration.Settings).GetProperty("ThemeResourceBasePath").SetValue(MiriRa.Configuration.Settings.Current, Path.Combine("View", "Styles", "skins"));
                // The enumeration supplies a "washington" theme to the resource editor.
                SaveEnumeration(library, "Theme", "Description", "washington");

                // ImplementationHome's AddViewResourceAction.
                NavigationService.Current.NavigateTo<IResourceEditorViewModel>(RegionNames.DialogRegion);
                var editor = (ResourceEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IResourceEditorViewModel>().Single();
                // The project has one library, so the editor is expected to offer exactly one.
                editor.SelectedLibraryDefinition = editor.LibraryDefinitions.Single();
                // The entry marked IsNew is the option for creating a theme; NewThemeName names
                // it.
                editor.SelectedTheme = editor.SelectableThemes.Single(theme => theme.IsNew);
                editor.NewThemeName = "washington";
                // The file the user picks in the resource file editor's open dialog.
                Microsoft.Win32.OpenFileDialog.NextFileName = image;
                // Record.Exception captures the failure instead of ending the test, so that the
                // stored resource can still be checked.
                var refresh = Record.Exception(() => editor.AddResourceCommand.Execute());
                // After the save the thumbnails are queued with Dispatcher.BeginInvoke(Delegate, DispatcherPriority), which Mono's
                // WindowsBase does not implement: that refresh alone fails headless.
                Assert.True(refresh == null || refresh.InnerException is NotImplementedException, refresh?.ToString());

                // The resource is named after the file without its extension: logo.png gives
                // "logo".
                Assert.Contains(MiriRa.View.ThemeResourceService.Current.RetrieveThemeResources(library, "washington"), resource => resource.Name == "logo");
            }
        }

        [Fact]
        public void LocalizationEditorSavesAnEditedEntry()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // The locales a library supports are the codes of its "Language" enumeration (Settings' defaults, which
                // the harness's uninitialized Settings lacks); the project's default locale is one of them.
                var settings = MiriRa.Configuration.Settings.Current;
                typeof(MiriRa.Configuration.Settings).GetProperty("LocaleProviderEntityName").SetValue(settings, "Language");
                typeof(MiriRa.Configuration.Settings).GetProperty("LocaleProviderEntityPropertyName").SetValue(settings, "Code");
                SaveEnumeration(library, "Language", "Code", "en-US");
                // The default locale is set to the one code the Language enumeration offers.
                MiriRa.Project.ProjectDefinition.Current.DisplaySettings.DefaultLocale = "en-US";

                // NamespaceExplorer's ExecuteEditLocalizationCommand.
                NavigationService.Current.NavigateTo<LocalizationEditorNavigationParameters, ILocalizationEditorViewModel>(RegionNames.DialogRegion, new LocalizationEditorNavigationParameters(library.Id));
                var editor = (LocalizationEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ILocalizationEditorViewModel>().Single();
                // The grid's new row.
                var row = editor.Entries.Single(entry => entry.IsPlaceHolder);
                row.TranslationKey = "Greeting";
                row.CurrentValue = "Hello";
                // Filling the row must enable Save, which is checked before saving.
                Assert.True(editor.SaveCommand.CanExecute());
                HeadlessStudio.AwaitEditorStatus();
                editor.SaveCommand.Execute();

                // The locale is looked up by the editor's LocaleCode, which is expected to be the
                // default locale set above.
                var saved = LocaleDefinitionService.Current.FindLocaleDefinition(library, editor.LocaleCode);
                Assert.Contains(saved.Entries, entry => entry.TranslationKey == "Greeting" && entry.Value == "Hello");
            }
        }

        [Fact]
        public void EnvironmentListAddsEnvironmentThroughItsEditor()
        {
            using (var studio = new HeadlessStudio())
            {
                studio.OpenProject();

                // The shell's deployment environments menu.
                NavigationService.Current.NavigateTo<IEnvironmentListEditorViewModel>(RegionNames.PrimaryWorkSpace);
                var list = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<IEnvironmentListEditorViewModel>().Single();
                // Add opens the environment editor in the dialog region, not in the workspace.
                list.AddEnvironmentCommand.Execute();
                var editor = (EnvironmentEditorViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IEnvironmentEditorViewModel>().Single();
                editor.EnvironmentName = "Staging";
                editor.WebServer = "localhost";
                editor.WebSite = "Shop";
                // The name, server and site together must enable OK.
                Assert.True(editor.OkButtonCommand.CanExecute());
                editor.OkButtonCommand.Execute();

                var saved = DeploymentEnvironmentService.Current.RetrieveAllEnvironments().Single(environment => environment.Name == "Staging");
                // The saved environment is a local deployment environment, so the cast reaches
                // WebSite.
                Assert.Equal("Shop", ((Renravel.Common.Configuration.LocalDeploymentEnvironment)saved).WebSite);
                // After OK the list view holds the new environment, found by Id.
                Assert.Contains(list.Environments, item => item.Id == saved.Id);
            }
        }

        /// <summary>The editor a service reference opens in, saved once (an address can only be added to a saved reference).</summary>
        private static TEditor OpenedServiceReferenceEditor<TEditor>(HeadlessStudio studio) where TEditor : IServiceReferenceEditorViewModel
        {
            // Single() requires exactly one editor of the requested type in the workspace.
            var editor = studio.Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<TEditor>().Single();
            HeadlessStudio.AwaitEditorStatus();
            // This first save makes the reference persistent, which AddServiceAddress needs.
            editor.SaveCommand.Execute();
            return editor;
        }

        /// <summary>The Reference tab's add button and the address dialog's OK.</summary>
        private static void AddServiceAddress<TModel, TList, TDialog>(IServiceReferenceEditorViewModel editor, string name, string address)
            where TModel : class, IServiceReferenceDefinition
            where TList : IServiceReferenceDetailListEditorViewModel<TModel>
            where TDialog : IServiceReferenceDetailEditorViewModel<TModel>
        {
            // Selecting the Reference tab fills the region the address list is taken from.
            editor.HandleTabControlOnSelectionChanged(new ModelEditorTabItem(ModelEditorTabItemType.Reference));
            var list = editor.RegionManager.Regions[RegionNames.ServiceReferenceEditorReferenceTabRegion].ActiveViews.OfType<TList>().Single();
            Assert.True(list.AddServiceAddressCommand.CanExecute());
            list.AddServiceAddressCommand.Execute();
            // The address dialog opens in the editor's modal window region.
            var dialog = Dialog<TDialog>(editor);
            dialog.Name = name;
            dialog.Address = address;
            ((DataEditorViewModel)(object)dialog).OkButtonCommand.Execute();
        }

        /// <summary>An enumeration entity with one entry, saved in the library.</summary>
        private static void SaveEnumeration(MiriRa.Project.ILibraryDefinition library, string name, string key, string value)
        {
            var enumeration = new MiriRa.Enumeration.EnumerationEntityDefinition(name, Renravel.Common.Identifiers.GuidIdentifier.NewGuid, library.LibraryDco);
            // The entry collection is keyed by the given property name; the single entry maps that
            // key to the value.
            enumeration.EnumerationEntries = new MiriRa.Enumeration.EnumerationEntryCollection(enumeration, key);
            enumeration.EnumerationEntries.CreateEntry(Renravel.Common.Identifiers.GuidIdentifier.NewGuid, new System.Collections.Generic.Dictionary<string, string> { { key, value } });
            // The enumeration is saved in the open project's context.
            MiriRa.Entity.EntityDefinitionService.Current.Save(enumeration, MiriRa.Project.ProjectDefinition.Current.Context);
        }

        /// <summary>A document the user points an address at: a local file.</summary>
        private static string WriteFile(HeadlessStudio studio, string name, string text)
        {
            // CreateDirectory does nothing when the folder already exists, so WriteFile can run
            // several times in one studio.
            Directory.CreateDirectory(studio.Root);
            var path = Path.Combine(studio.Root, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Last() picks the newest view when earlier dialogs are still active in the modal region.
        /// </summary>
        private static TDialog Dialog<TDialog>(Renravel.Infrastructure.Composition.IViewModel editor) => editor.RegionManager.Regions[RegionNames.ViewBoundModalWindow].ActiveViews.OfType<TDialog>().Last();

        private static SecureString Secret(string text)
        {
            var secret = new SecureString();
            // The characters are appended one by one, so the SecureString's Length equals the
            // text's length.
            foreach (var character in text) secret.AppendChar(character);
            return secret;
        }
    }
}
