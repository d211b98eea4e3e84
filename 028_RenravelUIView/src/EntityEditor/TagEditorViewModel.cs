/*
 * Backs the dialog that creates or renames a tag or category and, for categories, picks its
 * default and hover icons. Assigning Tag copies its name and type into editable fields and loads
 * any persisted icons, recording their file paths. Browsing replaces an icon and its path with an
 * image the user picked. OK is enabled only for a non-empty, unused name and, in icon edit mode,
 * only with both icons. Committing replaces a renamed tag in Tags with a new Tag object, then
 * hands each icon path to the category icon editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Renravel.Infrastructure;
using MiriRa;
using Microsoft.Win32;
using Prism.Commands;


namespace Renravel.UI.View.EntityEditor
{
    public class TagEditorViewModel : DataEditorViewModel, ITagEditorViewModel
    {
        #region Private Fields
        private BitmapImage _defaultIcon;
        /// <summary>
        /// Holds the persisted icon's path after UpdateIcons or the picked file after browsing, and
        /// is read on commit, as is the hover path below.
        /// </summary>
        private string _defaultDrawingFilePath;
        private BitmapImage _hoverIcon;
        private string _hoverDrawingFilePath;
        /// <summary>
        /// Set when the icons are deleted and cleared when either icon is browsed; it is forwarded
        /// to the icon editor on commit.
        /// </summary>
        private bool _defaultIconDeleted;
        private bool _inEditIconMode;
        private Tag _tag;
        private string _tagName;
        private ObservableCollection<string> _tagSuggestions;
        /// <summary>
        /// Backs BrowseDefaultIconCommand, and the next field backs BrowseHoverIconCommand.
        /// </summary>
        private DelegateCommand _browseCategoryNotOpenedIconCommand;
        private DelegateCommand _browseCategoryOpenedIconCommand;
        private DelegateCommand _addIconCommand;
        private DelegateCommand _editIconCommand;
        private DelegateCommand _deleteIconCommand;
        /// <summary>
        /// Backs LibraryDco; it locates persisted icons, and its Id goes to the icon editor.
        /// </summary>
        private LibraryDco _defaultLibraryDco;
        private TagType _tagType;
        private TagCollection _tags;
        private bool _allowIcon;
        #endregion Private Fields


        #region Public Properties
        public DelegateCommand BrowseDefaultIconCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _browseCategoryNotOpenedIconCommand;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // Each command setter skips an unchanged value and raises changing and changed
                // notifications around the assignment.
                if (Equals(_browseCategoryNotOpenedIconCommand, value)) return;
                OnPropertyChanging();
                _browseCategoryNotOpenedIconCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand BrowseHoverIconCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _browseCategoryOpenedIconCommand;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (Equals(_browseCategoryOpenedIconCommand, value)) return;
                OnPropertyChanging();
                _browseCategoryOpenedIconCommand = value;
                OnPropertyChanged();
            }
        }
        public DelegateCommand AddIconCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _addIconCommand;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (Equals(_addIconCommand, value)) return;
                OnPropertyChanging();
                _addIconCommand = value;
                OnPropertyChanged();
            }
        }
        public DelegateCommand EditIconCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _editIconCommand;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (Equals(_editIconCommand, value)) return;
                OnPropertyChanging();
                _editIconCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand DeleteIconCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _deleteIconCommand;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (Equals(_deleteIconCommand, value)) return;
                OnPropertyChanging();
                _deleteIconCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This has no backing field, so the setters of InEditIconMode, DefaultIcon and HoverIcon
        /// raise its notifications.
        /// </summary>
        public bool IsIconChosen => !InEditIconMode && DefaultIcon != null && HoverIcon != null;

        public bool InEditIconMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _inEditIconMode;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (_inEditIconMode == value) return;

                OnPropertyChanging(nameof(IsIconChosen));
                OnPropertyChanging();

                _inEditIconMode = value;
                OnPropertyChanged(nameof(IsIconChosen));
                OnPropertyChanged();

                // Entering edit mode disables Add Icon and can change whether OK is allowed, so
                // both commands must already exist when this runs.
                AddIconCommand.RaiseCanExecuteChanged();
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public LibraryDco LibraryDco
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _defaultLibraryDco;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_defaultLibraryDco, value)) return;
                OnPropertyChanging();
                _defaultLibraryDco = value;
                OnPropertyChanged();
            }
        }

        public Tag Tag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tag;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_tag, value)) return;
                OnPropertyChanging();
                _tag = value;
                OnPropertyChanged();

                // Only the editable copies change while the user types; the Tag object itself is
                // replaced only on commit.
                TagName = _tag.TagName;
                TagType = _tag.TagType;
                OkButtonCommand.RaiseCanExecuteChanged();
                // Overwrites both icon path fields with the persisted paths of the new tag.
                UpdateIcons();
            }
        }

        public TagType TagType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tagType;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_tagType == value) return;
                OnPropertyChanging();
                _tagType = value;
                OnPropertyChanged();
            }
        }

        public TagCollection Tags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tags;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_tags, value)) return;
                OnPropertyChanging();
                _tags = value;
                OnPropertyChanged();
            }
        }

        public bool AllowIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _allowIcon;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_allowIcon == value) return;
                OnPropertyChanging();
                _allowIcon = value;
                OnPropertyChanged();
            }
        }

        public string TagName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tagName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and re-evaluates OK.
                if (String.Equals(_tagName, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _tagName = value;
                OnPropertyChanged();
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<string> TagSuggestions
        {
            // The list is built once on first read from the category tags of the operating context
            // and sorted by name; later reads return the cached collection.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tagSuggestions ??= TagAggregationService.Current.RetrieveCategoryTags(OperatingContext)
                                                          .OrderBy(tag => tag.TagName)
                                                          .Select(tag => tag.TagName)
                                                          .ToObservable();
        }

        public BitmapImage DefaultIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _defaultIcon;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_defaultIcon, value)) return;
                OnPropertyChanging(nameof(IsIconChosen));
                OnPropertyChanging();
                _defaultIcon = value;
                OnPropertyChanged(nameof(IsIconChosen));
                OnPropertyChanged();
                // OK is re-queried because, in edit mode, it needs both icons.
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public BitmapImage HoverIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _hoverIcon;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_hoverIcon, value)) return;
                OnPropertyChanging(nameof(IsIconChosen));
                OnPropertyChanging();
                _hoverIcon = value;
                OnPropertyChanged(nameof(IsIconChosen));
                OnPropertyChanged();
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion Public Properties

        
        #region CTOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TagEditorViewModel(ITagEditorView view) : base(view, false)
        {
            PerformInitialize();
        }
        #endregion CTOR
        

        #region Public Methods
        /// <summary>
        /// Add Icon is offered only for a category that allows icons, has neither icon and is not
        /// already being edited; a Tag-type entry or one with a default icon gets false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecuteAddIconCommand() => AllowIcon && 
                                                  TagType == TagType.Category && 
                                                  DefaultIcon == null && 
                                                  HoverIcon == null &&
                                                  !InEditIconMode;
        #endregion Public Methods


        #region Overridden Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands()
        {
            // Of the commands created here, only AddIconCommand has a can-execute predicate, so
            // the others are always enabled.
            base.ConfigureCommands();   
            AddIconCommand = new DelegateCommand(PerformAddIconCommand, CanExecuteAddIconCommand);
            EditIconCommand = new DelegateCommand(PerformEnterEditIconModeCommand);
            BrowseDefaultIconCommand = new DelegateCommand(PerformBrowseDefaultIconCommand);
            BrowseHoverIconCommand = new DelegateCommand(PerformBrowseHoverIconCommand);
            DeleteIconCommand = new DelegateCommand(PerformDeleteIconCommand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CanExecuteOkCommand()
        {
            // Rejects an empty name and a name used by any entry in Tags other than the edited
            // Tag. For example, while editing Red among Red and Blue, the name Blue disables OK
            // and Red passes.
            if (TagName.IsNullOrEmpty() ||
                Tags.Where(o => o != Tag).Any(o => o.TagName == TagName)) return false; 
            // A category may not share the current project's name.
            if (TagType == TagType.Category && TagName == ProjectDefinition.Current.Name) return false;
            // Because && binds tighter than ||, icons are optional outside edit mode, and in edit
            // mode both must be set.
            return !InEditIconMode || DefaultIcon != null && HoverIcon != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Initialize()
        {
            base.Initialize();
            // The title follows TagType as it is when Initialize runs.
            Title = TagType == TagType.Category ? "Category" : "Tag";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformCommitChanges()
        {
            // The paths are copied first because assigning Tag below runs UpdateIcons, which
            // overwrites both path fields with the new tag's persisted paths.
            var defaultDrawingFilePath = _defaultDrawingFilePath;
            var hoverDrawingFilePath = _hoverDrawingFilePath;
            // A new or renamed tag is not modified in place: the old one is removed from Tags, and
            // a new Tag with the edited name and type is added.
            if (Tag == null || Tag.TagName != TagName)
            {
                if (Tag != null) Tags.Remove(Tag);
                Tag = new Tag(TagName, TagType);
                Tags.Add(Tag);
            }
            
            // Without icon support the commit ends here, after the tag itself has been saved.
            if (!AllowIcon) return; 

            // The default icon is sent before the hover icon, each as a separate navigation.
            LoadIcon(defaultDrawingFilePath, false);
            LoadIcon(hoverDrawingFilePath, true);
        }
        #endregion Overridden Methods


        #region Private Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadIcon(string drawingFilePath, bool useHoverIcon)
        {
            // Any existing file is handed on, which can be a browsed image or the tag's already
            // persisted icon, because UpdateIcons records that path too.
            if (!drawingFilePath.IsNullOrEmpty() && File.Exists(drawingFilePath))   // New icon selected? 
            {
                // Opens the category icon editor in the hidden region with the file, the current
                // Tag's name, the library id, the hover flag and the deletion flag.
                NavigationService.Current.NavigateTo<CategoryIconEditorNavigationParameters, ICategoryIconEditorViewModel>(RegionNames.HiddenRegion, 
                    new CategoryIconEditorNavigationParameters(drawingFilePath, Tag.TagName, LibraryDco.Id, useHoverIcon, _defaultIconDeleted));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateIcons()
        {
            // The out arguments write straight into the path fields, so a path is recorded even
            // when no icon file exists there.
            DefaultIcon = LoadCurrentIcon(false, out _defaultDrawingFilePath);
            HoverIcon = LoadCurrentIcon(true, out _hoverDrawingFilePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private BitmapImage LoadCurrentIcon(bool useHoverIcon, out string drawingFilePath)
        {
            // The persisted location depends on the tag, the library and whether the hover variant
            // is wanted.
            var categoryIcon = new CategoryIcon(Tag, LibraryDco, useHoverIcon);
            drawingFilePath = categoryIcon.PersistencePathDetails.GetPersistencePath();

            if (File.Exists(drawingFilePath))
            {
                // The stream is disposed when the method returns, after the image has been read
                // from it.
                using var stream = File.Open(drawingFilePath, FileMode.Open, FileAccess.Read);
                return BitmapUtil.LoadImageFromFile(stream);
            }
            // Returning null means no persisted icon, but the path is still passed out.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private BitmapImage GetIcon(out string selectedFilePath)
        {
            selectedFilePath = null;

            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.gif"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats a cancel and a
            // null result alike.
            if (openFileDialog.ShowDialog() == true)
            {
                selectedFilePath = openFileDialog.FileName;
                // The path is passed out even if the existence check fails, but callers drop it
                // when the image is null.
                if (FileSystemAccessService.Current.FileExists(selectedFilePath)) return BitmapUtil.CreateThumbnail(selectedFilePath, 100);
            }

            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformDeleteIconCommand()
        {
            // The path fields are left unchanged, and the deletion flag is forwarded to the icon
            // editor on commit.
            DefaultIcon =  null;
            HoverIcon = null;
            _defaultIconDeleted = true;
        }
        
        /// <summary>
        /// Adding and editing both only switch on edit mode, which disables Add Icon and makes OK
        /// require both icons.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformEnterEditIconModeCommand() => InEditIconMode = true;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformBrowseDefaultIconCommand()
        {
            // The path is kept only when an image was actually picked.
            var defaultIcon = GetIcon(out var selectedFilePath);
            if (defaultIcon is null) return;
            _defaultDrawingFilePath = selectedFilePath;
            DefaultIcon = defaultIcon;
            _defaultIconDeleted = false;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformBrowseHoverIconCommand()
        {
            var icon = GetIcon(out var selectedFilePath);
            if (icon is null) return;
            _hoverDrawingFilePath = selectedFilePath;
            HoverIcon = icon;
            // Picking a hover image clears the deletion flag just as picking a default image does.
            _defaultIconDeleted = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformAddIconCommand() => InEditIconMode = true;
        #endregion Private Methods
    }
}
