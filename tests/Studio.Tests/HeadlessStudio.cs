using System;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using MiriRa.BoundedContext;
using MiriRa.Project;
using Prism.Regions;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Unity;
using Xunit;

// The studio keeps its services, project and application object in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Studio.Tests
{
    /// <summary>
    /// The studio's own start-up (Bootstrapper's container, Prism's defaults, the service locator) without its WPF shell:
    /// the regions its views declare are added by hand and every view is a headless user control that only holds its view model.
    /// </summary>
    internal class HeadlessStudio : Renravel.UI.Bootstrapper, IDisposable
    {
        private static readonly ProxyGenerator Proxies = new ProxyGenerator();

        private static readonly string[] ShellRegions = { RegionNames.PrimaryWorkSpace, RegionNames.DialogRegion, RegionNames.MessageRegion, RegionNames.HiddenRegion };

        public readonly string Root = Path.Combine(Path.GetTempPath(), "Studio.Tests." + Guid.NewGuid().ToString("N"));

        public HeadlessStudio()
        {
            // The application object App.xaml makes, on this test's thread; view models reach their dispatcher through it.
            new System.Windows.Application().Resources["RenravelWaitCursorProviderElement"] = new System.Windows.FrameworkElement();
            Logger = CreateLogger();
            Container = CreateContainer();
            // Settings' constructor roots its default folders at the Windows system drive, which Mono does not have.
            var settings = (MiriRa.Configuration.Settings)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MiriRa.Configuration.Settings));
            typeof(MiriRa.Configuration.Settings).GetProperty("BuildPath").SetValue(settings, Path.Combine(Root, "build"));
            Container.RegisterInstance<Renravel.Common.Configuration.ISettings>(settings);
            ConfigureContainer(true);
            ConfigureServiceLocator();
            // A new process each time: no singletons, workspace region or open project from an earlier test's studio.
            Renravel.Common.ServiceLocation.ServiceFactory.Current = null;
            ProjectDefinition.Current = null;
            typeof(ViewModelBase).GetField("mPrimaryWorkspaceRegion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            var regionManager = Container.Resolve<IRegionManager>();
            // The shell's regions; each view declares the others in the region manager its view model is given.
            foreach (var name in ShellRegions)
                regionManager.Regions.Add(new Region { Name = name });

            var views = Container.Registrations.Where(registration => registration.RegisteredType.IsInterface && typeof(IView).IsAssignableFrom(registration.RegisteredType)).Select(registration => registration.RegisteredType).ToList();
            foreach (var view in views)
                Container.RegisterFactory(view, container => Proxies.CreateClassProxy(typeof(System.Windows.Controls.UserControl), new[] { view }, new HeadlessView()));
        }

        public IRegion Region(string name) => Container.Resolve<IRegionManager>().Regions[name];

        /// <summary>Saves entity <paramref name="name"/> (with text properties) through the entity editor, as a user would.</summary>
        public Renravel.UI.View.EntityEditor.IEntityEditorViewModel SaveEntity(ILibraryDefinition library, string name, params string[] textProperties)
        {
            Renravel.Infrastructure.Navigation.NavigationService.Current.NavigateTo<Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters, Renravel.UI.View.EntityEditor.IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new Renravel.UI.View.EntityEditor.EntityEditorNavigationParameters(library.Id) { Name = name });
            var editor = Region(RegionNames.PrimaryWorkSpace).ActiveViews.OfType<Renravel.UI.View.EntityEditor.IEntityEditorViewModel>().Single(open => open.EntityDefinition.Name == name);
            foreach (var property in textProperties)
                editor.EntityDefinition.Properties.AddSimpleProperty(property, new MiriRa.TypeDefinition.TextTypeDefinition(), false);
            AwaitEditorStatus();
            editor.SaveCommand.Execute();
            return editor;
        }

        /// <summary>The tab the user selects in an entity editor, as the view hands it to its view model, and the editor it opens.</summary>
        public static T Tab<T>(Renravel.UI.View.EntityEditor.IEntityEditorViewModel editor, Renravel.UI.View.ModelEditorTabItemType tab, string region)
        {
            ((Renravel.UI.View.EntityEditor.EntityEditorViewModel)editor).HandleEntityEditorTabControlOnSelectionChanged(new Renravel.UI.View.ModelEditorTabItem(tab));
            return editor.RegionManager.Regions[region].ActiveViews.OfType<T>().Single();
        }

        /// <summary>
        /// Waits for the version-control status an editor queries in the background when it opens: a user saves seconds
        /// later, a test at once (before it arrives the status is Unknown and the save is skipped).
        /// </summary>
        public static void AwaitEditorStatus()
        {
            var cooperationLock = (System.Threading.AutoResetEvent)typeof(EditorViewModelBase).GetField("libraryDefinitionCooperationLock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            cooperationLock.WaitOne();
            cooperationLock.Set();
        }

        /// <summary>Writes project Acme/Shop with library Sales through the Dal and opens it as the studio does.</summary>
        public IProjectDefinition OpenProject()
        {
            var location = new LocationSettings(LocationType.LocalFileSystem, "Local") { LocalProjectPath = Path.Combine(Root, "projects") };
            var libraryDco = new LibraryDco(LibraryType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Sales");
            var projectDco = new ProjectDco(ProjectType.Library, Identifier.Parse(Guid.NewGuid().ToString()), "Shop", "Acme")
            {
                LocationDco = LocationDco.FromLocationSettings(location),
                DefaultTheme = "washington",
                AttachedLibraryIds = new[] { libraryDco.Id },
            };
            var locationDao = Container.Resolve<Renravel.Dal.Interface.ILocationDaoFactory>().Create(projectDco.LocationDco);
            locationDao.CreateProject(projectDco);
            locationDao.CreateLibrary(projectDco, libraryDco);
            return ProjectDefinitionService.Current.LoadProjectDefinition(projectDco.LocationDco, projectDco, GlobalContext.Current);
        }

        public void Dispose()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        /// <summary>
        /// A view without a window: keeps the view model it is given and, as its markup would, declares the editors'
        /// regions in the region manager its view model is given.
        /// </summary>
        private class HeadlessView : IInterceptor
        {
            private object _viewModel;

            public void Intercept(IInvocation invocation)
            {
                switch (invocation.Method.Name)
                {
                    case "set_ViewModel":
                        _viewModel = invocation.Arguments[0];
                        if (_viewModel is IViewModel viewModel)
                            viewModel.PropertyChanged += (sender, args) =>
                            {
                                if (args.PropertyName != nameof(IViewModel.RegionManager) || viewModel.RegionManager == null) return;
                                foreach (var name in typeof(RegionNames).GetProperties().Select(property => (string)property.GetValue(null)).Except(ShellRegions))
                                    if (!viewModel.RegionManager.Regions.ContainsRegionWithName(name))
                                        viewModel.RegionManager.Regions.Add(new Region { Name = name });
                            };
                        break;
                    case "get_ViewModel": invocation.ReturnValue = _viewModel; break;
                    default:
                        if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                            invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
                        break;
                }
            }
        }
    }
}
