/*
 * Shows the resources of a chosen library and theme as thumbnails, and opens a separate editor to
 * add new ones. Picking a library fills the theme list. Picking a theme, or typing a name for a
 * new one, sets SelectedThemeName. Reading ShowThumbnails starts UpdateResourceList, which clears
 * Thumbnails and queues a background build of the tiles. A version counter and the isSaving flag
 * are shared between that method and its queued action so that stale builds are dropped.
 * AddResourceCommand opens the file editor, passes it the current selection and gives it
 * UpdateResourceList to call after it saves.
 */
namespace Renravel.UI.View.ResourceEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Threading;

    using Renravel.Common.Extension;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Project;
    using MiriRa.View;

    using JetBrains.Annotations;

    using Prism.Commands;
    using Prism.Regions;

    using PropertyChanged;

    public class ResourceEditorViewModel : ViewModelBase, IResourceEditorViewModel
    {
        /// <summary>
        /// True while a queued thumbnail build for savingLibraryDefinition and savingThemeName is
        /// pending; only UpdateResourceList and its queued action set or clear it.
        /// </summary>
        private bool isSaving;
        /// <summary>
        /// Incremented on each refresh that passes the guard; a queued build only adds tiles, and
        /// only clears isSaving, if its captured version still equals this value.
        /// </summary>
        private int updateVersion;
        private ILibraryDefinition savingLibraryDefinition;
        private string savingThemeName;
        /// <summary>
        /// Set only while MakeAvailable is inside its navigation call; CanMakeAvailable reads it.
        /// </summary>
        private bool isCompiling;
        private SelectableTheme selectedTheme;
        private DelegateCommand addResourceCommand;
        private ILibraryDefinition selectedLibraryDefinition;
        private string newThemeName;
        private ObservableCollection<Thumbnail> thumbnails;

        public DelegateCommand AddResourceCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.addResourceCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.addResourceCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.AddResourceCommand));
                this.addResourceCommand = value;
                this.OnPropertyChanged(nameof(this.AddResourceCommand));
            }
        }

        /// <summary>
        /// In a library project, InitializeModel leaves the library unselected, so the theme list
        /// stays empty until the user picks one.
        /// </summary>
        public bool IsLibraryProject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProjectDefinition.Current.ProjectType == ProjectType.Library; }
        }

        public ObservableCollection<ILibraryDefinition> LibraryDefinitions
        {
            // Builds a new collection on each read: the attached libraries plus the implementation
            // library, with Union dropping duplicates, nulls removed and the result sorted by
            // Name.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ProjectDefinition.Current.AttachedLibraries.Union(new[] { ProjectDefinition.Current.ImplementationLibrary }).Where(library => library != null).OrderBy(definition => definition.Name).ToObservable(); }
        }

        public ObservableCollection<SelectableTheme> SelectableThemes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // With no library chosen, the theme list is empty, so no theme can be picked yet.
                if (this.SelectedLibraryDefinition == null)
                {
                    return new ObservableCollection<SelectableTheme>();
                }

                // Theme names come from the current project, not from the selected library. A
                // "(New)" entry is added, and OrderByDescending on IsNew puts it first, with the
                // rest sorted by name; for example, "Light", "Dark" becomes "(New)", "Dark",
                // "Light".
                return ThemeResourceService.Current.RetrieveThemeNamesForProject(ProjectDefinition.Current).Select(themeName => new SelectableTheme { Name = themeName }).Union(new[] { new SelectableTheme { IsNew = true, Name = "(New)" } }).OrderByDescending(theme => theme.IsNew).ThenBy(theme => theme.Name).ToObservable();
            }
        }

        public ILibraryDefinition SelectedLibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.selectedLibraryDefinition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.selectedLibraryDefinition, value))
                {
                    return;
                }

                // The theme list depends on whether a library is chosen, and ShowThumbnails
                // reloads the list when it is read again, so both are announced with the library.
                this.OnPropertyChanging(nameof(this.SelectableThemes));
                this.OnPropertyChanging(nameof(this.ShowThumbnails));
                this.OnPropertyChanging(nameof(this.SelectedLibraryDefinition));
                this.selectedLibraryDefinition = value;
                this.OnPropertyChanged(nameof(this.SelectableThemes));
                this.OnPropertyChanged(nameof(this.ShowThumbnails));
                this.OnPropertyChanged(nameof(this.SelectedLibraryDefinition));
            }
        }

        public SelectableTheme SelectedTheme
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.selectedTheme; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.selectedTheme, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ShowThumbnails));
                this.OnPropertyChanging(nameof(this.SelectedThemeName));
                this.OnPropertyChanging(nameof(this.SelectedTheme));
                this.selectedTheme = value;
                this.OnPropertyChanged(nameof(this.ShowThumbnails));
                this.OnPropertyChanged(nameof(this.SelectedThemeName));
                this.OnPropertyChanged(nameof(this.SelectedTheme));

                // Clearing the typed name when leaving "(New)" means a later null selection cannot
                // turn SelectedThemeName into a stale name, and a return to "(New)" starts blank.
                if (this.selectedTheme == null || !this.selectedTheme.IsNew)
                {
                    this.NewThemeName = null;
                }
            }
        }

        public string NewThemeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.newThemeName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (string.Equals(this.newThemeName, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ShowThumbnails));
                this.OnPropertyChanging(nameof(this.SelectedThemeName));
                this.OnPropertyChanging(nameof(this.NewThemeName));
                this.newThemeName = value;
                this.OnPropertyChanged(nameof(this.ShowThumbnails));
                this.OnPropertyChanged(nameof(this.SelectedThemeName));
                this.OnPropertyChanged(nameof(this.NewThemeName));
            }
        }

        public bool ShowThumbnails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // True for an existing theme, or for "(New)" once NewThemeName is not empty; a
                // null selection gives false.
                var showThumbnails = this.SelectedTheme != null && (!this.SelectedTheme.IsNew || (this.SelectedTheme.IsNew && this.NewThemeName.IsNotEmpty()));
                // Reading this property is what reloads the list: each read that gives true calls
                // UpdateResourceList, so the setters that announce ShowThumbnails cause a reload
                // when a listener reads it again.
                if (showThumbnails)
                {
                    this.UpdateResourceList();
                }

                return showThumbnails;
            }
        }

        /// <summary>
        /// Assigned once in the constructor; UpdateResourceList clears and refills this same
        /// collection rather than replacing it.
        /// </summary>
        public ObservableCollection<Thumbnail> Thumbnails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.thumbnails; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.OnPropertyChanging(nameof(this.ShowThumbnails));
                this.OnPropertyChanging(nameof(this.Thumbnails));
                if (Equals(this.Thumbnails, value))
                {
                    return;
                }

                this.thumbnails = value;
                this.OnPropertyChanged(nameof(this.ShowThumbnails));
                this.OnPropertyChanged(nameof(this.Thumbnails));
            }
        }

        /// <summary>
        /// A null theme or "(New)" gives NewThemeName, while an existing theme gives its Name; for
        /// example, "Dark" gives "Dark", and "(New)" with "Blue" typed gives "Blue".
        /// </summary>
        [DependsOn(nameof(NewThemeName), nameof(SelectedTheme))]
        private string SelectedThemeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var result = this.NewThemeName;
                if (this.SelectedTheme != null && !this.SelectedTheme.IsNew)
                {
                    result = this.SelectedTheme.Name;
                }

                return result;
            }
        }

        public ResourceEditorViewModel([NotNull] IResourceEditorView view)
            : base(view)
        {
            this.Thumbnails = new ObservableCollection<Thumbnail>();
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            // A library is preselected only outside library projects: the first Implementation
            // library in name order, or null if there is none.
            if (!this.IsLibraryProject)
            {
                this.SelectedLibraryDefinition = this.LibraryDefinitions.FirstOrDefault(library => library.LibraryType == LibraryType.Implementation);
            }
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // The command can run only while CanMakeAvailable returns true, that is, when no
            // navigation started by MakeAvailable is in progress.
            this.AddResourceCommand = new DelegateCommand(this.MakeAvailable, this.CanMakeAvailable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateResourceList()
        {
            // isSaving guards the queued thumbnail build, so a refresh asked for the same selection
            // while one is pending is dropped rather than run twice.
            if (this.isSaving && Equals(this.savingLibraryDefinition, this.SelectedLibraryDefinition) && string.Equals(this.savingThemeName, this.SelectedThemeName))
            {
                return;
            }

            // Once the guard passes, the old tiles are removed at once, before the new resources
            // are read and their tiles are built.
            this.Thumbnails.Clear();

            var resources = ThemeResourceService.Current.RetrieveThemeResources(this.SelectedLibraryDefinition, this.SelectedThemeName).ToList();
            // Each refresh takes a new version. For example, a build queued as 3 is overtaken when
            // a selection change calls this method again and raises the version to 4.
            var version = ++this.updateVersion;
            // With no resources, nothing is queued and isSaving stays false, so the list stays
            // empty.
            this.isSaving = false;
            if (resources.Any())
            {
                this.isSaving = true;
                this.savingLibraryDefinition = this.SelectedLibraryDefinition;
                this.savingThemeName = this.SelectedThemeName;
                // Background priority runs the build later on the dispatcher thread, after work of
                // higher priority such as input and rendering.
                this.Dispatcher.QueueAction(DispatcherPriority.Background, () =>
                {
                    try
                    {
                        // A newer refresh has already cleared the list and queued its own build,
                        // so this stale one adds nothing.
                        if (version != this.updateVersion)
                        {
                            return;
                        }

                        var thumbnails = resources.Select(this.CreateThumbnail).ToList();
                        this.Thumbnails.AddRange(thumbnails);
                    }
                    finally
                    {
                        // Only the build that matches the current version clears the flag, so a
                        // stale build cannot reset a flag that a newer build owns.
                        if (version == this.updateVersion)
                        {
                            this.isSaving = false;
                        }
                    }
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Thumbnail CreateThumbnail(ThemeResource resource)
        {
            // Images other than SVG get a thumbnail read from their persistence path, with 100
            // passed as the size argument. SVGs and other resource types use the shared
            // IconGenericFileImage application resource. The "svg" test is an ordinal,
            // case-sensitive comparison.
            var thumbnailImage = resource.ThemeResourceType == ThemeResourceType.Image && resource.Extension != "svg"
                ? Renravel.Common.Utility.BitmapUtil.CreateThumbnail(resource.PersistencePathDetails.GetPersistencePath(), 100)
                : (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.Resources["IconGenericFileImage"];
            // Images show only their name, while other types add the extension; for example, Name
            // "styles" with Extension "css" gives "styles.css".
            var title = resource.ThemeResourceType == ThemeResourceType.Image ? resource.Name : $"{resource.Name}.{resource.Extension}";
            return new Thumbnail { ThumbnailImage = thumbnailImage, Title = title, Resource = resource };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanMakeAvailable()
        {
            return !this.isCompiling;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MakeAvailable()
        {
            // The wait cursor lasts until the navigation call returns and the using block disposes
            // it.
            using (WaitCursor.StartWait())
            {
                this.isCompiling = true;
                // NavigateTo is given PopulateImportFileEditor so that the editor opened in the
                // hidden region receives the current selection.
                NavigationService.Current.NavigateTo<IResourceFileEditorViewModel>(RegionNames.HiddenRegion, this.PopulateImportFileEditor);
                this.isCompiling = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateImportFileEditor(IResourceFileEditorViewModel resourceFileEditorViewModel)
        {
            // The theme name is SelectedThemeName, so for "(New)" it is the typed name. Handing
            // over UpdateResourceList as PostSaveProcessingAction lets the editor reload these
            // thumbnails after it saves.
            resourceFileEditorViewModel.ThemeName = this.SelectedThemeName;
            resourceFileEditorViewModel.PostSaveProcessingAction = this.UpdateResourceList;
            resourceFileEditorViewModel.LibraryDefinition = this.SelectedLibraryDefinition;
        }
    }
}
