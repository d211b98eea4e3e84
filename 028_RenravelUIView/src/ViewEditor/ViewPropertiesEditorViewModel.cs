/*
 * Holds the inputs for a view-properties editor as bindable properties and builds two option lists
 * the first time they are read. The change monitor, view definition provider, library definition
 * and project definition each raise changing and changed notifications only when the new value
 * differs from the stored one. Translation keys are collected from the library definition through
 * the aggregator service. Modal size options are a fixed list built in place.
 */
using System;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.View;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ViewEditor
{
    public class ViewPropertiesEditorViewModel : DataEditorViewModel, IViewPropertiesEditorViewModel
    {
        /// <summary>
        /// Readonly and filled in place, so every reader and binding keeps the same collection
        /// instance.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<string> _translationKeys;
        private System.Collections.ObjectModel.ObservableCollection<string> _modalSizeOptions;
        private ChangeMonitor _changeMonitor;
        private IViewDefinitionProvider _viewDefinitionProvider;
        private ILibraryDefinition _libraryDefinition;
        private IProjectDefinition _projectDefinition;

        public ChangeMonitor ChangeMonitor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _changeMonitor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Equals returns early when the value is unchanged, so no notifications fire; the
                // other setters follow the same pattern.
                if (Equals(_changeMonitor, value)) return;
                OnPropertyChanging(nameof(ChangeMonitor));
                _changeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        public IViewDefinitionProvider ViewDefinitionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _viewDefinitionProvider;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_viewDefinitionProvider, value)) return;
                OnPropertyChanging(nameof(ViewDefinitionProvider));
                _viewDefinitionProvider = value;
                OnPropertyChanged(nameof(ViewDefinitionProvider));
            }
        }

        public ILibraryDefinition LibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _libraryDefinition;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_libraryDefinition, value)) return;
                // TranslationKeys is announced as well, because the keys are gathered from the
                // library definition. The collection is refilled only while it is empty, so keys
                // already collected stay in it after the library changes.
                OnPropertyChanging(nameof(TranslationKeys));
                OnPropertyChanging(nameof(LibraryDefinition));
                _libraryDefinition = value;
                OnPropertyChanged(nameof(TranslationKeys));
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        public IProjectDefinition ProjectDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _projectDefinition;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_projectDefinition, value)) return;
                OnPropertyChanging(nameof(ProjectDefinition));
                _projectDefinition = value;
                OnPropertyChanged(nameof(ProjectDefinition));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> TranslationKeys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The first read with an empty collection asks the aggregator to fill it from
                // LibraryDefinition, Dispatcher and OperatingContext. If the collection is still
                // empty afterwards, each later read calls the aggregator again.
                if (_translationKeys.Count == 0)
                {
                    TranslationKeyAggregatorService.Current.CollectAggregateTranslationKeys(_translationKeys,
                        LibraryDefinition, Dispatcher, OperatingContext);
                }
                return _translationKeys;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> ModalSizeOptions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // IsNullOrEmpty covers the field's initial null. The six entries are built once
                // and the same collection is returned after that.
                if (_modalSizeOptions.IsNullOrEmpty())
                {
                    _modalSizeOptions = new System.Collections.ObjectModel.ObservableCollection<string>
                    {
                        "Auto", "Full Screen", "Large", "Medium", "Small", "Custom"
                    };
                }
                return _modalSizeOptions;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewPropertiesEditorViewModel(IViewPropertiesEditorView view) : base(view)
        {
            // Created here so the TranslationKeys getter can read Count without a null check,
            // while the modal size options are left to their getter.
            _translationKeys = new System.Collections.ObjectModel.ObservableCollection<string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformCommitChanges()
        {
        }
    }
}
