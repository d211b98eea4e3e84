/*
 * Exposes a view element definition's option settings to the Options editor as bindable
 * properties, and writes each edit straight back to ModelDefinition. Most setters follow one
 * sequence: raise PropertyChanging, return early if the value is unchanged, write the model,
 * report the edit through SourceEditor.ChangeMonitor, then raise PropertyChanged. SynchronizeData
 * copies the model's scripts, UI actions, translation keys and data-source display fields into the
 * view model's own observable lists. It also reselects the behavior parameter type and the
 * file-dialog properties. Delete handlers remove an item from the model and then call
 * SynchronizeData to rebuild those lists. Add and edit handlers open dialogs in the dialog region
 * through NavigationService and hand them the model definition.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Prism.Commands;

namespace Renravel.UI.View.ViewElementEditor
{
    public class OptionsEditorViewModel : ModelEditorComponentViewModel<IViewElementDefinition>, IOptionsEditorViewModel
    {
        /// <summary>
        /// Selected entry of BehaviorParameterTypeDefinitions. SynchronizeData assigns this field
        /// directly, so reselecting after a load neither writes the model nor reports a change.
        /// </summary>
        private BehaviorParameterDataTypeViewItem behaviorParameterDataType;
        /// <summary>
        /// Built on the first read of BehaviorParameterTypeDefinitions and only assigned there, so
        /// it stays the same list for the life of this instance.
        /// </summary>
        private ObservableCollection<BehaviorParameterDataTypeViewItem> behaviorParameterTypeDefinitions;
        /// <summary>
        /// These four lists are separate collections filled by SynchronizeData, not the model's own
        /// collections. Editing them alone leaves the definition unchanged.
        /// </summary>
        private ObservableCollection<ViewElementDisplayField> displayFields;
        private ObservableCollection<ViewElementResourceReference> scriptResources;
        private ObservableCollection<ViewElementUiActionDefinition> uiActions;
        private ObservableCollection<TranslationKey> translationKeys;
        private DelegateCommand addWebConfigParametersCommand;
        private DelegateCommand addEditIconCommand;
        private DelegateCommand deleteIconCommand;
        private DelegateCommand addScriptCommand;
        private DelegateCommand<ViewElementResourceReference> deleteScriptCommand;
        private DelegateCommand addUiActionCommand;
        private DelegateCommand<ViewElementUiActionDefinition> editUiActionCommand;
        private DelegateCommand<ViewElementUiActionDefinition> deleteUiActionCommand;
        private DelegateCommand<TranslationKey> deleteLanguageKeyCommand;
        private DelegateCommand addLanguageKeyCommand;
        /// <summary>
        /// Candidate properties for the file-name and file-filter selections. The constructor
        /// assigns this list, and ResolveEntityProperties refills it.
        /// </summary>
        private ObservableCollection<EntityDefinitionProperty> textListProperties;
        private ObservableCollection<EntityDefinitionProperty> textProperties;

        /// <summary>
        /// A list of the scripts & styles sheets associated with the
        /// selected view element.
        /// </summary>
        public ObservableCollection<ViewElementResourceReference> ScriptResources
        {
            // The getter never returns null. SynchronizeData clears and refills this same
            // instance, so bindings keep one reference across reloads.
            get { return scriptResources ?? (scriptResources = new ObservableCollection<ViewElementResourceReference>()); }
        }

        /// <summary>
        /// A list of the UI Actions defined for this view element.
        /// </summary>
        public ObservableCollection<ViewElementUiActionDefinition> UiActions
        {
            get { return uiActions ?? (uiActions = new ObservableCollection<ViewElementUiActionDefinition>()); }
        }

        /// <summary>
        /// A list of the translation keys defined within the scope of a view element.
        /// </summary>
        public ObservableCollection<TranslationKey> TranslationKeys
        {
            get { return translationKeys ?? (translationKeys = new ObservableCollection<TranslationKey>()); }
        }

        /// <summary>
        /// True to indicate that this element is part of Renravel's
        /// system base.
        /// </summary>
        public bool IsBuiltInElement
        {
            get { return ModelDefinition.IsBuiltInElement; }
            set
            {
                OnPropertyChanging(nameof(IsBuiltInElement));

                // When the value is unchanged the setter returns here, so no model write, change
                // report or PropertyChanged happens.
                if (IsBuiltInElement == value)
                {
                    return;
                }

                ModelDefinition.IsBuiltInElement = value;
                // Reports the edit to the owning editor's change monitor; PropertyChanged on the
                // next line only updates bindings.
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsBuiltInElement));
            }
        }

        /// <summary>
        /// The display name of the view element.
        /// </summary>
        public string DisplayName
        {
            get { return ModelDefinition.ViewElementDisplayName; }
            set
            {
                OnPropertyChanging(nameof(DisplayName));

                // The comparison is ordinal, so changing "Grid" to "grid" counts as an edit and is
                // written, while null compared with null counts as equal.
                if (string.Equals(DisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.ViewElementDisplayName = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// True if this behavior should be automatically linked with
        /// any view element to which it applies.
        /// </summary>
        public bool IsAutoReferenced
        {
            get { return ModelDefinition.IsAutoReferenced; }
            set
            {
                OnPropertyChanging(nameof(IsAutoReferenced));

                if (IsAutoReferenced == value)
                {
                    return;
                }

                ModelDefinition.IsAutoReferenced = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsAutoReferenced));
            }
        }

        /// <summary>
        /// Held only in this view model; nothing here copies it to or from ModelDefinition.
        /// </summary>
        private bool isIgnoredPreviewAllowed;

        /// <summary>
        /// True to allow users to exclude this element from viewing
        /// within Monarch Preview
        /// </summary>
        public bool IsIgnoredPreviewAllowed
        {
            get { return isIgnoredPreviewAllowed; }
            set
            {
                // Unlike the model-backed setters, this one compares before raising
                // PropertyChanging and never calls the change monitor, so toggling it only
                // notifies bindings.
                if (isIgnoredPreviewAllowed == value)
                {
                    return;
                }
                OnPropertyChanging(nameof(IsIgnoredPreviewAllowed));
                isIgnoredPreviewAllowed = value;
                OnPropertyChanged(nameof(IsIgnoredPreviewAllowed));
            }
        }

        /// <summary>
        /// True to indicate that this view element should be
        /// globally ignored during view previewing.
        /// </summary>
        public bool IsIgnoredOnPreview
        {
            // The value lives on the owning editor, not on ModelDefinition. SourceEditor must
            // implement IViewElementEditorViewModel, or the cast throws InvalidCastException.
            get { return ((IViewElementEditorViewModel)SourceEditor).IsIgnoredOnPreview; }
            set
            {
                OnPropertyChanging(nameof(IsIgnoredOnPreview));

                if (IsIgnoredOnPreview == value)
                {
                    return;
                }

                ((IViewElementEditorViewModel)SourceEditor).IsIgnoredOnPreview = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsIgnoredOnPreview));
            }
        }

        /// <summary>
        /// True to indicate that this element is part of Monarch's
        /// groundwork for guiding users through the process of
        /// designing an application, rather than being an actual
        /// part of the business application.
        /// </summary>
        public bool IsSystemElement
        {
            get { return ModelDefinition.IsSystemElement; }
            set
            {
                OnPropertyChanging(nameof(IsSystemElement));

                if (IsSystemElement == value)
                {
                    return;
                }

                ModelDefinition.IsSystemElement = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsSystemElement));
            }
        }

        /// <summary>
        /// Command to select the web services to be used by this design element
        /// </summary>
        public DelegateCommand AddWebConfigParametersCommand
        {
            get { return addWebConfigParametersCommand; }
            private set
            {
                // ConfigureCommands always creates a new command object, so this reference
                // comparison fails and the assignment and notifications go through.
                if (Equals(addWebConfigParametersCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddWebConfigParametersCommand));
                addWebConfigParametersCommand = value;
                OnPropertyChanged(nameof(AddWebConfigParametersCommand));
            }
        }

        /// <summary>
        /// An icon which may be displayed when viewing this view element.
        /// </summary>
        public BitmapImage DefaultIcon
        {
            get { return ModelDefinition.DefaultIcon; }
            set
            {
                // IsDefaultIconSpecified and IsIconChosen are computed from DefaultIcon, so they
                // are notified together with it. For example, if HoverIcon is already set,
                // assigning a default icon turns IsIconChosen from false to true.
                OnPropertyChanging(nameof(IsDefaultIconSpecified));
                OnPropertyChanging(nameof(IsIconChosen));
                OnPropertyChanging(nameof(DefaultIcon));

                if (Equals(DefaultIcon, value))
                {
                    return;
                }

                ModelDefinition.DefaultIcon = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsDefaultIconSpecified));
                OnPropertyChanged(nameof(IsIconChosen));
                OnPropertyChanged(nameof(DefaultIcon));
            }
        }

        /// <summary>
        /// An icon to be displayed when a user is hovering their
        /// mouse over a visible element which uses this view element.
        /// </summary>
        public BitmapImage HoverIcon
        {
            get { return ModelDefinition.HoverIcon; }
            set
            {
                // Same sequence as DefaultIcon: IsHoverIconSpecified and IsIconChosen are computed
                // from HoverIcon and are notified alongside it.
                OnPropertyChanging(nameof(IsHoverIconSpecified));
                OnPropertyChanging(nameof(IsIconChosen));
                OnPropertyChanging(nameof(HoverIcon));

                if (Equals(HoverIcon, value))
                {
                    return;
                }

                ModelDefinition.HoverIcon = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsHoverIconSpecified));
                OnPropertyChanged(nameof(IsIconChosen));
                OnPropertyChanged(nameof(HoverIcon));
            }
        }

        /// <summary>
        /// Command to edit the current icons for this element.
        /// </summary>
        public DelegateCommand AddEditIconCommand
        {
            get { return addEditIconCommand; }
            private set
            {
                if (Equals(addEditIconCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddEditIconCommand));
                addEditIconCommand = value;
                OnPropertyChanged(nameof(AddEditIconCommand));
            }
        }

        /// <summary>
        /// Command to delete the current element icons.
        /// </summary>
        public DelegateCommand DeleteIconCommand
        {
            get { return deleteIconCommand; }
            private set
            {
                if (Equals(deleteIconCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(DeleteIconCommand));
                deleteIconCommand = value;
                OnPropertyChanged(nameof(DeleteIconCommand));
            }
        }

        /// <summary>
        /// Command to add a new script or style sheet to this view element.
        /// </summary>
        public DelegateCommand AddScriptCommand
        {
            get { return addScriptCommand; }
            private set
            {
                if (Equals(addScriptCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddScriptCommand));
                addScriptCommand = value;
                OnPropertyChanged(nameof(AddScriptCommand));
            }
        }

        /// <summary>
        /// Command to remove a script or style sheet from this view element.
        /// </summary>
        public DelegateCommand<ViewElementResourceReference> DeleteScriptCommand
        {
            // Command properties are written only by ConfigureCommands through these private
            // setters, and each assignment raises notifications so bindings pick up the new
            // command object.
            get { return deleteScriptCommand; }
            private set
            {
                OnPropertyChanging(nameof(DeleteScriptCommand));

                if (Equals(DeleteScriptCommand, value))
                {
                    return;
                }

                deleteScriptCommand = value;
                OnPropertyChanged(nameof(DeleteScriptCommand));
            }
        }

        /// <summary>
        /// Command to configure new UI Action definitions for this view element.
        /// </summary>
        public DelegateCommand AddUiActionCommand
        {
            get { return addUiActionCommand; }
            private set
            {
                if (Equals(addUiActionCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddUiActionCommand));
                addUiActionCommand = value;
                OnPropertyChanged(nameof(AddUiActionCommand));
            }
        }

        /// <summary>
        /// Command to modify an existing UI Action definition for this view element.
        /// </summary>
        public DelegateCommand<ViewElementUiActionDefinition> EditUiActionCommand
        {
            get { return editUiActionCommand; }
            private set
            {
                OnPropertyChanging(nameof(EditUiActionCommand));

                if (Equals(EditUiActionCommand, value))
                {
                    return;
                }

                editUiActionCommand = value;
                OnPropertyChanged(nameof(EditUiActionCommand));
            }
        }

        /// <summary>
        /// Command to remove an existing UI Action defined for this view element.
        /// </summary>
        public DelegateCommand<ViewElementUiActionDefinition> DeleteUiActionCommand
        {
            get { return deleteUiActionCommand; }
            private set
            {
                OnPropertyChanging(nameof(DeleteUiActionCommand));

                if (Equals(DeleteUiActionCommand, value))
                {
                    return;
                }

                deleteUiActionCommand = value;
                OnPropertyChanged(nameof(DeleteUiActionCommand));
            }
        }

        /// <summary>
        /// Command to delete the selected translation key
        /// </summary>
        public DelegateCommand<TranslationKey> DeleteLanguageKeyCommand
        {
            get { return deleteLanguageKeyCommand; }
            private set
            {
                OnPropertyChanging(nameof(DeleteLanguageKeyCommand));

                if (Equals(DeleteLanguageKeyCommand, value))
                {
                    return;
                }

                deleteLanguageKeyCommand = value;
                OnPropertyChanged(nameof(DeleteLanguageKeyCommand));
            }
        }

        /// <summary>
        /// Command to add a new language key for translation.
        /// </summary>
        public DelegateCommand AddLanguageKeyCommand
        {
            get { return addLanguageKeyCommand; }
            private set
            {
                if (Equals(addLanguageKeyCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddLanguageKeyCommand));
                addLanguageKeyCommand = value;
                OnPropertyChanged(nameof(AddLanguageKeyCommand));
            }
        }

        /// <summary>
        /// True if this view element represents a file download action
        /// </summary>
        public bool IsDownload
        {
            get { return ModelDefinition.IsDownload; }
            set
            {
                OnPropertyChanging(nameof(IsDownload));

                if (IsDownload == value)
                {
                    return;
                }

                ModelDefinition.IsDownload = value;

                // Turning downloading off outside initialization clears all three file-dialog
                // selections. Each of those setters reports its own change, so one edit can raise
                // up to four change reports. Turning downloading on leaves the selections as they
                // are.
                if (!ModelDefinition.IsDownload && !IsInitializing)
                {
                    FileNamesProperty = null;
                    FileDirectoryProperty = null;
                    FileFilterProperty = null;
                }

                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsDownload));
            }
        }

        /// <summary>
        /// Collection of Text list properties for this view element definition
        /// </summary>
        public ObservableCollection<EntityDefinitionProperty> TextListProperties
        {
            get { return textListProperties; }
            set
            {
                OnPropertyChanging(nameof(TextListProperties));

                // Set once by the constructor and otherwise only cleared and refilled, so this
                // reference check normally passes only on that first assignment.
                if (Equals(TextListProperties, value))
                {
                    return;
                }

                textListProperties = value;
                OnPropertyChanged(nameof(TextListProperties));
            }
        }

        /// <summary>
        /// Collection of Text properties for this view element definition
        /// </summary>
        public ObservableCollection<EntityDefinitionProperty> TextProperties
        {
            get { return textProperties; }
            set
            {
                OnPropertyChanging(nameof(TextProperties));

                if (Equals(TextProperties, value))
                {
                    return;
                }

                textProperties = value;
                OnPropertyChanged(nameof(TextProperties));
            }
        }

        /// <summary>
        /// Gets or sets the select file names property for file dialog
        /// </summary>
        public EntityDefinitionProperty FileNamesProperty
        {
            get { return ModelDefinition.FileNamesProperty; }
            set
            {
                // Holds one entry of TextListProperties. ResolveEntityProperties re-points it to
                // the matching instance after each rebuild of that list.
                OnPropertyChanging(nameof(FileNamesProperty));

                if (Equals(FileNamesProperty, value))
                {
                    return;
                }

                ModelDefinition.FileNamesProperty = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(FileNamesProperty));
            }
        }

        /// <summary>
        /// Gets or sets the initial directory property for file dialog
        /// </summary>
        public EntityDefinitionProperty FileDirectoryProperty
        {
            get { return ModelDefinition.FileDirectoryProperty; }
            set
            {
                OnPropertyChanging(nameof(FileDirectoryProperty));

                if (Equals(FileDirectoryProperty, value))
                {
                    return;
                }

                ModelDefinition.FileDirectoryProperty = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(FileDirectoryProperty));
            }
        }

        /// <summary>
        /// Gets or sets the file filter property for file dialog
        /// </summary>
        public EntityDefinitionProperty FileFilterProperty
        {
            get { return ModelDefinition.FileFilterProperty; }
            set
            {
                OnPropertyChanging(nameof(FileFilterProperty));

                if (Equals(FileFilterProperty, value))
                {
                    return;
                }

                ModelDefinition.FileFilterProperty = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(FileFilterProperty));
            }
        }

        /// <summary>
        /// Gets a collection of all data types which may be declared for a 
        /// view element behavior parameter.
        /// </summary>
        public ObservableCollection<BehaviorParameterDataTypeViewItem> BehaviorParameterTypeDefinitions
        {
            get
            {
                if (behaviorParameterTypeDefinitions == null)
                {
                    // The two seed entries come before any service types: an entry with an empty
                    // name, then the related-enumeration entry in the global namespace.
                    // SynchronizeData relies on their names and on TypeDefinition being null to
                    // find them again.
                    behaviorParameterTypeDefinitions = new ObservableCollection<BehaviorParameterDataTypeViewItem>
                                {
                                    new BehaviorParameterDataTypeViewItem(string.Empty, null),
                                    new BehaviorParameterDataTypeViewItem(BehaviorParameterDataTypeViewItem.RelatedEnumerationName,NamespaceInfo.Global)
                                };

                    // Appends every declarable data type the service returns for the current
                    // OperatingContext. The list is built only once, so types declared afterwards
                    // do not show up in this instance.
                    foreach (var typeDefinition in TypeDefinitionService.Current.RetrieveDeclarableDataTypes(OperatingContext))
                    {
                        behaviorParameterTypeDefinitions.Add(new BehaviorParameterDataTypeViewItem(typeDefinition));
                    }
                }

                return behaviorParameterTypeDefinitions;
            }
        }

        /// <summary>
        /// Gets or sets a collection of available display fields retrieved by the design element to be used if item is part of a collection.
        /// </summary>
        public ObservableCollection<ViewElementDisplayField> DisplayFields
        {
            get { return displayFields ?? (displayFields = new ObservableCollection<ViewElementDisplayField>()); }
            set
            {
                OnPropertyChanging(nameof(DisplayFields));

                if (Equals(DisplayFields, value))
                {
                    return;
                }

                displayFields = value;
                OnPropertyChanged(nameof(DisplayFields));
            }
        }

        /// <summary>
        /// Gets or sets the data type for a view element behavior parameter.
        /// </summary>
        public BehaviorParameterDataTypeViewItem BehaviorParameterDataType
        {
            get { return behaviorParameterDataType; }
            set
            {
                // This setter compares before raising PropertyChanging, so an unchanged selection
                // raises nothing and writes nothing to the model.
                if (Equals(behaviorParameterDataType, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(BehaviorParameterDataType));

                behaviorParameterDataType = value;
                OnPropertyChanged(nameof(BehaviorParameterDataType));

                // Associate the actual datatype with the definition...
                ModelDefinition.LocalBehaviorParameterDataType = behaviorParameterDataType.TypeDefinition;
                // The related-entity flag comes from the display name: choosing the
                // related-enumeration entry sets it true, and any other entry sets it false. The
                // value must not be null, because its TypeDefinition and DisplayName are read.
                ModelDefinition.ParameterDataTypeFromRelatedEntity = behaviorParameterDataType.DisplayName == BehaviorParameterDataTypeViewItem.RelatedEnumerationName;

                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
            }
        }

        /// <summary>
        /// True to create a behavior parameter for which a view user may provide
        /// multiple values.
        /// </summary>
        public bool IsListTypeBehaviorParameter
        {
            get { return ModelDefinition.IsListTypeBehaviorParameter; }
            set
            {
                OnPropertyChanging(nameof(IsListTypeBehaviorParameter));

                if (IsListTypeBehaviorParameter == value)
                {
                    return;
                }

                // The setter writes the local flag, while the getter reads the model's
                // IsListTypeBehaviorParameter. What the getter returns after an assignment is
                // therefore decided by the model.
                ModelDefinition.IsLocalListTypeBehaviorParameter = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsListTypeBehaviorParameter));
            }
        }

        /// <summary>
        /// True if this behavior can have multiple values applied
        /// to its parameter and we can change that setting rather
        /// than have it be inherited from the base behavior from
        /// which we're usurping.
        /// </summary>
        public bool IsListTypeBehaviorParameterUpdateAllowed
        {
            // Editing is allowed when there is no base definition, or when the base does not
            // already use a list parameter. For example, a base with IsListTypeBehaviorParameter
            // true gives false here.
            get { return ModelDefinition.BasedOn == null || !ModelDefinition.BasedOn.IsListTypeBehaviorParameter; }
        }

        /// <summary>
        /// True to create a behavior that creates values which can be
        /// provided to other behaviors as one of their parameters.
        /// </summary>
        public bool IsValueProvider
        {
            get { return ModelDefinition.IsValueProvider; }
            set
            {
                OnPropertyChanging(nameof(IsValueProvider));

                if (IsValueProvider == value)
                {
                    return;
                }

                // As with the list flag, the setter writes the local value and the getter reads
                // the model's combined IsValueProvider.
                ModelDefinition.IsLocalValueProvider = value;
                SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
                OnPropertyChanged(nameof(IsValueProvider));
            }
        }

        /// <summary>
        /// True if this behavior is allowed to create values which can be used
        /// as parameters for some other behavior.
        /// </summary>
        public bool IsValueProviderUpdateAllowed
        {
            // Same rule as the list flag: true without a base, or when the base is not itself a
            // value provider.
            get { return ModelDefinition.BasedOn == null || !ModelDefinition.BasedOn.IsValueProvider; }
        }

        /// <summary>
        /// True if a default icon is associated with this element.
        /// </summary>
        public bool IsDefaultIconSpecified
        {
            get { return DefaultIcon != null; }
        }

        /// <summary>
        /// True if a hover icon is associated with this element.
        /// </summary>
        public bool IsHoverIconSpecified
        {
            get { return HoverIcon != null; }
        }

        /// <summary>
        /// True if both the default and hover icons are specified.
        /// </summary>
        public bool IsIconChosen
        {
            // Both icons are required. With only DefaultIcon set, IsDefaultIconSpecified is true
            // but this property is false.
            get { return (DefaultIcon != null) && (HoverIcon != null); }
        }

        public OptionsEditorViewModel(IOptionsEditorView view)
            : base(view)
        {
            // Both lists must exist before SynchronizeData runs, because ResolveEntityProperties
            // calls Clear on them without a null check.
            TextListProperties = new ObservableCollection<EntityDefinitionProperty>();
            TextProperties = new ObservableCollection<EntityDefinitionProperty>();
        }

        /// <summary>
        /// Commands from the Web Config Parameter Editor don't use commands so this will
        /// force the save.
        /// </summary>
        public void RaiseChangeDetectedEventForWebConfigEditor()
        {
            // Lets code outside the command handlers report an edit through the same change
            // monitor the property setters use.
            SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
        }

        protected override void ConfigureCommands()
        {
            // Each handler is wrapped in a new command and assigned through the notifying private
            // setters. The parameterized commands receive the item bound in the view.
            AddWebConfigParametersCommand = new DelegateCommand(AddWebConfigParametersCommandHandler);
            AddScriptCommand = new DelegateCommand(AddScriptCommandHandler);
            DeleteScriptCommand = new DelegateCommand<ViewElementResourceReference>(DeleteScriptCommandHandler);
            AddUiActionCommand = new DelegateCommand(AddUiActionCommandHandler);
            EditUiActionCommand = new DelegateCommand<ViewElementUiActionDefinition>(EditUiActionCommandHandler);
            DeleteUiActionCommand = new DelegateCommand<ViewElementUiActionDefinition>(DeleteUiActionCommandHandler);
            AddLanguageKeyCommand = new DelegateCommand(AddLanguageKeyCommandHandler);
            DeleteLanguageKeyCommand = new DelegateCommand<TranslationKey>(DeleteLanguageKeyCommandHandler);
            AddEditIconCommand = new DelegateCommand(ViewElementIconCommandHandler);
            DeleteIconCommand = new DelegateCommand(DeleteIconCommandHandler);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Runs the base initialization first, then sets the heading shown for this editor.
            Title = "Options";
        }

        protected override void SynchronizeData()
        {
            // We do not want to mark these assignments as being "changes"...
            IsInitializing = true;

            // Registers the model's resource, UI action and translation key collections with the
            // change monitor. This happens on every SynchronizeData call, including the calls made
            // after each delete.
            ChangeMonitor.MonitorCollection<ViewElementResourceReferenceCollection, ViewElementResourceReference>(ModelDefinition.ReferencedResources);
            ChangeMonitor.MonitorCollection<ViewElementUiActionCollection, ViewElementUiActionDefinition>(ModelDefinition.UiActions);
            ChangeMonitor.MonitorCollection<ObservableCollection<TranslationKey>, TranslationKey>(ModelDefinition.LocalTranslationKeys);

            // Picks the selected parameter type in priority order. The related-entity flag wins
            // first, then a matching local type definition, and otherwise the entry with no type
            // definition whose name is not the related-enumeration name.
            if (ModelDefinition.ParameterDataTypeFromRelatedEntity)
            {
                behaviorParameterDataType = BehaviorParameterTypeDefinitions.FirstOrDefault(type => type.DisplayName == BehaviorParameterDataTypeViewItem.RelatedEnumerationName);
            }
            else if (ModelDefinition.LocalBehaviorParameterDataType != null)
            {
                // Entries without a TypeDefinition are filtered out first, so Equals is never
                // called on null. If no entry matches, the selection becomes null.
                behaviorParameterDataType = BehaviorParameterTypeDefinitions.Where(type => type.TypeDefinition != null).FirstOrDefault(type => type.TypeDefinition.Equals(ModelDefinition.LocalBehaviorParameterDataType));
            }
            else
            {
                behaviorParameterDataType = BehaviorParameterTypeDefinitions.FirstOrDefault(type => type.TypeDefinition == null && type.DisplayName != BehaviorParameterDataTypeViewItem.RelatedEnumerationName);
            }

            ResolveEntityProperties();

            // The lists are cleared before refilling so that repeated calls, such as after each
            // delete, do not duplicate items.
            ScriptResources.Clear();
            UiActions.Clear();
            TranslationKeys.Clear();
            DisplayFields.Clear();

            ScriptResources.AddRange(ModelDefinition.ReferencedResources.Scripts);
            // UI actions are sorted by Instruction and keys by Key. For example, keys "title" and
            // "label" appear as "label", then "title".
            UiActions.AddRange(ModelDefinition.UiActions.OrderBy(uiAction => uiAction.Instruction));
            TranslationKeys.AddRange(ModelDefinition.LocalTranslationKeys.OrderBy(key => key.Key));
            // Only display fields whose EditorType is exactly "DataSource" are listed, using an
            // ordinal, case-sensitive comparison.
            DisplayFields.AddRange(ModelDefinition.LocalDisplayFieldDetails.Where(displayField => displayField.EditorType == "DataSource"));

            OnPropertyChanged(nameof(ScriptResources));
            OnPropertyChanged(nameof(UiActions));
            OnPropertyChanged(nameof(TranslationKeys));

            // Initialization ends here, after every list and selection has been rebuilt.
            IsInitializing = false;
        }

        private void ResolveEntityProperties()
        {
            // The Ids are captured before the lists are cleared, because the selections are
            // matched again by Id rather than by object reference after the rebuild.
            var fileNamesPropertyId = FileNamesProperty == null ? null : FileNamesProperty.Id;
            var fileFilterPropertyId = FileFilterProperty == null ? null : FileFilterProperty.Id;
            var fileDirectoryPropertyId = FileDirectoryProperty == null ? null : FileDirectoryProperty.Id;

            TextListProperties.Clear();
            // Keeps only model properties whose type Id equals that of a list-of-text type
            // definition.
            TextListProperties.AddRange(ModelDefinition.Properties.Where(property => property.PropertyTypeId == new ListTypeDefinition(new TextTypeDefinition())
                                                                                                                                                           .Id));

            if (fileNamesPropertyId != null)
            {
                // If the stored Id is no longer among the text-list properties, FirstOrDefault
                // yields null and the selection is cleared through the setter. A selection that
                // was already null is left untouched.
                FileNamesProperty = TextListProperties.FirstOrDefault(property => property.Id == fileNamesPropertyId);
            }
            if (fileFilterPropertyId != null)
            {
                // The file filter is matched against the text-list properties, the same source
                // used for the file names.
                FileFilterProperty = TextListProperties.FirstOrDefault(property => property.Id == fileFilterPropertyId);
            }

            TextProperties.Clear();
            TextProperties.AddRange(ModelDefinition.Properties.Where(property => property.PropertyTypeId == new TextTypeDefinition()
                                                                                                                                                        .Id));
            if (fileDirectoryPropertyId != null)
            {
                // The file directory is matched against the single-text properties, not the
                // text-list ones.
                FileDirectoryProperty = TextProperties.FirstOrDefault(property => property.Id == fileDirectoryPropertyId);
            }
        }

        private void AddWebConfigParametersCommandHandler()
        {
            // The dialog receives the model definition and this view model as its SourceEditor, so
            // it can call back into this instance.
            NavigationService.Current.NavigateTo<IWebConfigParameterEditorViewModel>
            (
                RegionNames.DialogRegion,
                model =>
                {
                    model.ViewElementDefinition = ModelDefinition;
                    model.SourceEditor = this;
                }
            );
        }

        private void ViewElementIconCommandHandler()
        {
            NavigationService.Current.NavigateTo<IIconEditorViewModel>
            (
                RegionNames.DialogRegion,
                model =>
                {
                    // The icon dialog receives this view model itself, so its public DefaultIcon
                    // and HoverIcon setters are available to the dialog.
                    model.OptionsEditorViewModel = this;
                }
            );
        }

        private void DeleteIconCommandHandler()
        {
            // Both icons are cleared through their setters. Each clear raises its own change
            // report and notifications, and an icon that is already null returns early.
            DefaultIcon = null;
            HoverIcon = null;
        }

        private void DeleteLanguageKeyCommandHandler(TranslationKey translationKey)
        {
            // The key is removed from the model first, then SynchronizeData rebuilds
            // TranslationKeys from the model.
            ModelDefinition.LocalTranslationKeys.Remove(translationKey);
            SynchronizeData();
        }

        private void DeleteScriptCommandHandler(ViewElementResourceReference resource)
        {
            // The resource is removed from the model's ReferencedResources, and SynchronizeData
            // then refills ScriptResources from its Scripts.
            ModelDefinition.ReferencedResources.Remove(resource);
            SynchronizeData();
        }

        private void AddScriptCommandHandler()
        {
            // The dialog receives only the model definition; this handler does not refresh
            // ScriptResources after navigating.
            NavigationService.Current.NavigateTo<IScriptEditorViewModel>
            (
                RegionNames.DialogRegion,
                model => model.ViewElementDefinition = ModelDefinition
            );
        }

        private void DeleteUiActionCommandHandler(ViewElementUiActionDefinition uiAction)
        {
            // The action is removed from the model, then SynchronizeData rebuilds the sorted
            // UiActions list.
            ModelDefinition.UiActions.Remove(uiAction);
            SynchronizeData();
        }

        private void AddUiActionCommandHandler()
        {
            // Add mode passes the definition with InEditMode false and no existing action.
            NavigationService.Current.NavigateTo<IUiActionEditorViewModel>
            (
                RegionNames.DialogRegion,
                model =>
                {
                    model.ViewElementDefinition = ModelDefinition;
                    model.InEditMode = false;
                }
            );
        }

        private void EditUiActionCommandHandler(ViewElementUiActionDefinition uiAction)
        {
            NavigationService.Current.NavigateTo<IUiActionEditorViewModel>
            (
                RegionNames.DialogRegion,
                model =>
                {
                    // Edit mode passes the selected action from the list, along with the
                    // definition it belongs to.
                    model.InEditMode = true;

                    model.ViewElementDefinition = ModelDefinition;
                    model.UiActionDefinition = uiAction;
                }
            );
        }

        private void AddLanguageKeyCommandHandler()
        {
            // The translation key dialog receives the model definition; this handler does not
            // refresh TranslationKeys after navigating.
            NavigationService.Current.NavigateTo<ITranslationKeyEditorViewModel>
            (
                RegionNames.DialogRegion,
                model => model.ViewElementDefinition = ModelDefinition
            );
        }
    }
}
