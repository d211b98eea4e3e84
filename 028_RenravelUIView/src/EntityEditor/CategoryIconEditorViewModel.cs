/*
 * Handles a category icon request entirely while the editor is being navigated to, rather than
 * through user editing. InitializeModel builds a CategoryIcon from the navigation parameters
 * (category tag, library, hover flag). It then either reverts a pending delete, checks out and
 * saves; deletes the icon; or creates its folder and saves. The source file path kept from the
 * parameters is what PerformSave streams into CategoryIconService, and IsUpdate compares it with
 * the icon's persistence path. The save command is disabled, refresh and model updates do nothing,
 * and OnNavigatedTo closes the view straight away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Prism.Regions;

namespace Renravel.UI.View.EntityEditor
{
    public class CategoryIconEditorViewModel
        : EditorViewModelBase, ICategoryIconEditorViewModel
    {
        private CategoryIcon categoryIcon;
        private string filePath;

        public override IEditableComponent EditableComponent => CategoryIcon;

        public CategoryIcon CategoryIcon
        {
            get { return categoryIcon; }
            set
            {
                // Assigning the icon already held returns here, raising no notifications and
                // leaving version control status as it was.
                if (Equals(categoryIcon, value))
                {
                    return;
                }

                // EditableComponent returns this same object, so both property names are announced
                // before and after the swap.
                OnPropertyChanging(nameof(EditableComponent));
                OnPropertyChanging(nameof(CategoryIcon));
                categoryIcon = value;
                OnPropertyChanged(nameof(EditableComponent));
                OnPropertyChanged(nameof(CategoryIcon));
                // Refreshing status here means VersionControlStatusInfo already describes the new
                // icon when InitializeModel reads IsDelete right after assigning it.
                UpdateVersionControlStatus(true);
            }
        }

        public CategoryIconEditorViewModel(ICategoryIconEditorView view)
            : base(view)
        {
        }

        /// <summary>
        /// Does all the work here. It updates an existing icon, deletes one on request, or creates
        /// a new one. A Delete request takes precedence over an update, but not over a pending
        /// delete.
        /// </summary>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            var navParams = new CategoryIconEditorNavigationParameters(navigationContext.Parameters);
            var tag = new Tag(navParams.CategoryName, TagType.Category);
            // FirstOrDefault yields null when no library has the requested id, and that result
            // goes to IfNotNull instead of being dereferenced directly.
            var library =
                ProjectDefinition.Current.Libraries.FirstOrDefault(libraryDefinition => libraryDefinition.Id == navParams.LibraryId)
                    .IfNotNull(_ => _.LibraryDco);
            // Stored before the icon is created and saved, because IsUpdate and PerformSave both
            // read this field.
            filePath = navParams.FilePath;

            CategoryIcon = new CategoryIcon(tag, library, navParams.IsHover);
            var persistencePath = CategoryIcon.PersistencePathDetails.GetPersistencePath();
            // An existing file at the persistence path that differs from the chosen source file
            // counts as an update unless a delete is requested. A pending delete is reverted first, so the icon can be checked
            // out and saved again.
            if ((!navParams.Delete && IsUpdate(persistencePath)) || VersionControlStatusInfo.IsDelete)
            {
                if (VersionControlStatusInfo.IsDelete)
                {
                    Undo();
                }

                CheckOut();
                SaveComponent();
            }
            else if (navParams.Delete)
            {
                // The delete branch saves nothing and leaves the source file path unused.
                LibraryDefinitionService.Current.Delete(CategoryIcon, ProjectDefinition.Current, OperatingContext);
            }
            else
            {
                // Reached for a new icon. For example, with Delete false, no file at the
                // persistence path and no pending delete, the folder is created first so the save
                // has somewhere to write.
                FileSystemAccessService.Current.CreateDirectory(Path.GetDirectoryName(persistencePath));
                SaveComponent();
            }
        }

        protected override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The view closes as soon as it is navigated to, since nothing is left for the user to
            // edit.
            ExecuteCloseCommand();
        }

        protected override void PerformSave()
        {
            // With no source path from the navigation parameters, no icon data is written.
            if (filePath != null)
            {
                // The stream is disposed when Save returns, closing the source file.
                using (var stream = File.OpenRead(filePath))
                {
                    CategoryIconService.Current.Save(CategoryIcon, stream);
                }
            }
        }

        protected override void ExecuteSaveCommand()
        {
        }

        protected override bool CanExecuteSaveCommand()
        {
            return false;
        }

        protected override bool TryRefresh()
        {
            return false;
        }

        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
        }

        private void Undo()
        {
            var versionControlComponents = new List<IEditableComponent> { CategoryIcon, };
            ProjectDefinitionService.Current.Undo(ProjectDefinition.Current, versionControlComponents);
            UpdateVersionControlStatus(true);
        }

        /// <summary>
        /// The parameter shadows the field; this.filePath is the chosen source file. If the source
        /// is the persistence file itself, for example both pointing at the same path, the file
        /// exists but this returns false, so no checkout happens.
        /// </summary>
        private bool IsUpdate(string filePath)
        {
            return File.Exists(filePath) && this.filePath != filePath;
        }
    }
}
