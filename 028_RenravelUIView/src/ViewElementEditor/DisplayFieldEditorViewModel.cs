/*
 * Drives a form that either creates a display field on a view element definition or edits an
 * existing one. Assigning ViewElementField copies that field into the bindable form properties
 * (UpdateFormValues) and rebuilds InputOutputVariables from its behavior parameters. The form also
 * has sub-modes for adding a mapping, adding a select-box option, or adding or editing a variable,
 * and the OK and Cancel overrides finish or drop the active sub-mode before falling back to the
 * base behavior. PerformCommitChanges writes the form back: it adds a new ViewElementDisplayField
 * to ViewElementDefinition when ViewElementField is null, and otherwise updates the existing field
 * in place. Changing EditorType resets the sub-modes and, outside initialization, clears the
 * editor-specific state.
 */
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace Renravel.UI.View.ViewElementEditor
{
    public class DisplayFieldEditorViewModel : DataEditorViewModel, IDisplayFieldEditorViewModel
    {
        private ObservableCollection<ViewElementDisplayFieldOption> options;

        /// <summary>
        /// Select-box options being edited. UpdateFormValues reloads them from the field,
        /// ExecuteOkCommand adds to them in add-option mode, and a change of EditorType outside
        /// initialization clears them.
        /// </summary>
        public ObservableCollection<ViewElementDisplayFieldOption> Options
        {
            get
            {
                return options; 
            }
            private set
            {
                OnPropertyChanging("Options");
                if (Equals(Options, value))
                {
                    return;
                }
                options = value;
                OnPropertyChanged("Options");
            }
        }

        private IViewElementDefinition viewElementDefinition; 

        /// <summary>
        /// Definition that owns the field. A new field is appended to its LocalDisplayFieldDetails
        /// on commit, and TextProperties is derived from its properties.
        /// </summary>
        public IViewElementDefinition ViewElementDefinition
        {
            get
            {
                return viewElementDefinition; 
            }
            set
            {
                if (Equals(viewElementDefinition, value))
                {
                    return;
                }
                // TextProperties is computed from this definition, so bindings to it are notified
                // together with the definition itself.
                OnPropertyChanging(nameof(TextProperties));
                OnPropertyChanging("ViewElementDefinition");
                viewElementDefinition = value;
                OnPropertyChanged(nameof(TextProperties));
                OnPropertyChanged("ViewElementDefinition"); 
            }
        }

        private ObservableCollection<ViewElementDisplayFieldValueBinding> mappings; 

        /// <summary>
        /// Value bindings being edited. UpdateFormValues loads every binding held by the field, and
        /// UpdateMappings syncs them back on commit.
        /// </summary>
        public ObservableCollection<ViewElementDisplayFieldValueBinding> Mappings
        {
            get
            {
                return mappings; 
            }
            set
            {
                OnPropertyChanging("Mappings");
                if (Equals(Mappings, value))
                {
                    return;
                }
                mappings = value;
                OnPropertyChanged("Mappings");
            }
        }

        private bool inAddMappingMode; 

        /// <summary>
        /// OkButtonText and IsAddVariableEnabled both read this flag, so their notifications are
        /// raised with it. The setter is private and only ExecuteAddMapping, ExecuteOkCommand and
        /// ExecuteCancelCommand change it.
        /// </summary>
        public bool InAddMappingMode
        {
            get
            {
                return inAddMappingMode;
            }
            private set
            {
                if (inAddMappingMode == value)
                {
                    return;
                }
                OnPropertyChanging("OkButtonText");
                OnPropertyChanging("IsAddVariableEnabled");
                OnPropertyChanging(nameof(InAddMappingMode));
                inAddMappingMode = value;
                OnPropertyChanged("OkButtonText");
                OnPropertyChanged("IsAddVariableEnabled");
                OnPropertyChanged(nameof(InAddMappingMode));
            }
        }

        private bool inAddOptionMode;

        /// <summary>
        /// Entered through AddOptionCommand and left by OK or Cancel. OkButtonText is notified
        /// because its label depends on this flag.
        /// </summary>
        public bool InAddOptionMode
        {
            get
            {
                return inAddOptionMode;
            }
            private set
            {
                if (inAddOptionMode == value)
                {
                    return;
                }
                OnPropertyChanging("OkButtonText");
                OnPropertyChanging(nameof(InAddOptionMode));
                inAddOptionMode = value;
                OnPropertyChanged("OkButtonText");
                OnPropertyChanged(nameof(InAddOptionMode));
            }
        }

        private ViewElementDisplayField viewElementField;

        /// <summary>
        /// Field being edited, or null when a new field is being created. Assigning a different
        /// instance fills the form from it and rebuilds the variable list, so it has to be set
        /// after ViewElementDefinition, whose TextProperties the dynamic parameters are looked up
        /// in.
        /// </summary>
        public ViewElementDisplayField ViewElementField
        {
            get
            {
                return viewElementField; 
            }
            set
            {
                if(Equals(viewElementField, value))
                {
                    return;
                }
                OnPropertyChanging("ViewElementField");
                viewElementField = value;
                OnPropertyChanged("ViewElementField");
                // Runs before the variable list is built so that EditorType and the other form
                // values are already in place; its EditorType assignment also resets the variable
                // sub-modes.
                UpdateFormValues();
                // Wraps each behavior parameter of the field in a ProcessVariableData, keeping
                // their order. UpdateBehaviorParameters later turns this collection back into
                // parameters.
                InputOutputVariables = new ObservableCollection<ProcessVariableData>
                    (ViewElementField.BehaviorParameters.Select((o) =>
                {
                    ProcessVariableData result;
                    // A dynamic parameter refers to two text properties by id, one supplying the
                    // variable name and one the data type. When an id has no match among
                    // TextProperties, FirstOrDefault passes null for that provider.
                    if (o.IsDynamic)
                    {
                        // get the elements for this dynamic type.
                        var variable = TextProperties.FirstOrDefault(property => property.Id == o.VariableNameProviderId);
                        var type = TextProperties.FirstOrDefault(property => property.Id == o.DataTypeProviderId);
                        result = new ProcessVariableData(variable, type, o.IsList, o.IsOptional, o.ParameterType)
                        {
                            SendUiParameters = o.SendUiParameters
                        };
                    }
                    else
                    {
                        // A static parameter carries a fixed name and data type. It gets
                        // classification None and the declarable data types from GetDataTypes as
                        // the types to choose from.
                        result = new ProcessVariableData(o.ParameterName, o.ParameterDataType,
                            VariableClassificationType.None, GetDataTypes(), null)
                        {
                            IsOptional = o.IsOptional,
                            SendUiParameters = o.SendUiParameters
                        };
                    }
                    return result;
                }));
            }
        }

        private string fieldName; 

        /// <summary>
        /// Name of the field. Mappings are keyed by it and the default value is stored under it, so
        /// renaming on commit also renames the matching mappings (see UpdateMappingFieldNames).
        /// </summary>
        public string FieldName
        { 
            get
            {
                return fieldName;
            }
            set
            {
                if (string.Equals(fieldName, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("FieldName");
                fieldName = value;
                OnPropertyChanged("FieldName");
            }
        }

        private string grouping; 

        /// <summary>
        /// Comma-separated group names. On commit the text is split on commas and each part is
        /// trimmed; UpdateFormValues joins the stored groups with ", ".
        /// </summary>
        public string Grouping
        {
            get
            {
                return grouping; 
            }
            set
            {
                if(string.Equals(grouping, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("Grouping");
                grouping = value; 
                OnPropertyChanged("Grouping");
            }
        }

        private string label;

        public string Label
        {
            get
            { 
                return label;
            }
            set
            {
                if(string.Equals(label, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("Label");
                label = value; 
                OnPropertyChanged("Label");
            }
        }

        private bool affectsRender; 

        public bool AffectsRender
        {
            get
            {
                return affectsRender; 
            }
            set
            {
                if(affectsRender == value)
                {
                    return;
                }
                OnPropertyChanging("AffectsRender");
                affectsRender = value; 
                OnPropertyChanged("AffectsRender");
            }
        }

        private bool localize; 

        public bool Localize
        {
            get
            {
                return localize; 
            }
            set
            {
                if(localize == value)
                {
                    return;
                }
                OnPropertyChanging("Localize");
                localize = value; 
                OnPropertyChanged("Localize");
            }
        }

        private string description; 

        public string Description
        {
            get
            {
                return description; 
            }
            set
            {
                if(string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("Description");
                description = value; 
                OnPropertyChanged("Description");
            }
        }

        private string descriptionOptions; 

        public string DescriptionOptions
        {
            get
            {
                return descriptionOptions; 
            }
            set
            {
                if(string.Equals(descriptionOptions, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("DescriptionOptions");
                descriptionOptions = value; 
                OnPropertyChanged("DescriptionOptions");
            }
        }

        private bool isExplicit;

        /// <summary>
        /// Stored with the default value through AddDefaultPropertyValue, and only when
        /// DefaultValue is not empty.
        /// </summary>
        public bool IsExplicit 
        {
            get
            {
                return isExplicit;
            }
            set
            {
                if(isExplicit == value)
                {
                    return;
                }
                OnPropertyChanging("IsExplicit");
                isExplicit = value;
                OnPropertyChanged("IsExplicit");
            }
        }

        private string defaultValue; 

        /// <summary>
        /// Only one default value is edited: UpdateFormValues reads the field's first default
        /// value, and a commit replaces all of them with this one.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                if (string.Equals(defaultValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("DefaultValue");
                defaultValue = value;
                OnPropertyChanged("DefaultValue");
            }
        }

        private ObservableCollection<IViewElementDefinition> viewElementDefinitions; 

        /// <summary>
        /// Every view element definition for the operating context, sorted by name, loaded once in
        /// Initialize. It is the list the ViewElement choice is made from.
        /// </summary>
        public ObservableCollection<IViewElementDefinition> ViewElementDefinitions
        {
            get
            {
                return viewElementDefinitions;
            }
            private set
            {
                OnPropertyChanging("ViewElementDefinitions");
                if(Equals(ViewElementDefinitions, value))
                {
                    return;
                }
                viewElementDefinitions = value;
                OnPropertyChanged("ViewElementDefinitions");  
            }
        }

        private DisplayFieldEditorType editorType; 

        /// <summary>
        /// Selected editor kind. Its instances come from EditorTypes, so equality here compares
        /// those cached objects. The commit reads EditorType.Name on both paths, so a value must be
        /// chosen before committing.
        /// </summary>
        public DisplayFieldEditorType EditorType
        { 
            get
            {
                return editorType;
            }
            set
            {
                if (Equals(editorType, value))
                {
                    return;
                }

                // IsSelectBox, IsViewElementChooser, IsBehaviorChooser and IsResourceChooser are
                // all computed from EditorType, so bindings to them are notified as well.
                OnPropertyChanging("IsSelectBox");
                OnPropertyChanging("IsViewElementChooser");
                OnPropertyChanging("IsBehaviorChooser");
                OnPropertyChanging("IsResourceChooser");
                OnPropertyChanging("EditorType");
                editorType = value;
                OnPropertyChanged("IsSelectBox");
                OnPropertyChanged("IsViewElementChooser");
                OnPropertyChanged("IsBehaviorChooser");
                OnPropertyChanged("IsResourceChooser");
                OnPropertyChanged("EditorType");

                // During initialization the editor type is loaded from an existing field, and its
                // serialized-container flag, target element and options must survive. Only a
                // change made afterwards drops them.
                if (!IsInitializing)
                {
                    SerializedFieldContainerProvider = false;
                    ViewElement = null;
                    Options.Clear();   //clear select box options on editor type change
                }
                // The variable, option and staging state is reset on every change, including
                // during initialization. Add-mapping mode is left unchanged.
                InAddVariableMode = false;
                NewOptionDisplayName = null;
                NewOptionValue = null;
                InAddOptionMode = false;
                // ClearCommand is assigned from outside and may still be null, hence the check.
                if (ClearCommand != null)
                {
                    ClearCommand.Execute();
                }
            }
        }

        private string newMappingPropertyPath; 

        /// <summary>
        /// Staged property path of the mapping being added. ExecuteOkCommand builds the binding
        /// from it, the current FieldName and NewPropertyBinding, then clears it.
        /// </summary>
        public string NewMappingPropertyPath
        { 
            get
            {
                return newMappingPropertyPath;
            }
            set
            {
                if (string.Equals(newMappingPropertyPath, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("NewMappingPropertyPath");
                newMappingPropertyPath = value;
                OnPropertyChanged("NewMappingPropertyPath");
            }
        }

        private string newPropertyBinding; 

        /// <summary>
        /// Staged binding value for the mapping being added; cleared by OK and by Cancel.
        /// </summary>
        public string NewPropertyBinding
        {
            get
            {
                return newPropertyBinding;
            }
            set
            {
                if (string.Equals(newPropertyBinding, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("NewPropertyBinding");
                newPropertyBinding = value;
                OnPropertyChanged("NewPropertyBinding");
            }
        }

        public bool IsSelectBox
        {
            get
            {
                // The == operator on strings is an ordinal, case-sensitive comparison, so the name
                // must match the EditorTypes entry exactly.
                return (EditorType != null && EditorType.Name == "SelectBox");
            }
        }

        public bool IsViewElementChooser
        {
            get
            {
                return (EditorType != null && EditorType.Name == "ViewElementChooser");
            }
        }

        private IEnumerable<DisplayFieldEditorType> editorTypes; 
        
        /// <summary>
        /// Fixed set of 19 editor kinds, sorted by name so the list starts at "AlphaNumericTextBox"
        /// and ends at "YesNoToggle".
        /// </summary>
        public IEnumerable<DisplayFieldEditorType> EditorTypes
        {
            get
            {
                // Built on the first read and cached, so every read returns the same instances.
                // This lets UpdateFormValues pick an entry by name and have EditorType's Equals
                // check compare the same objects. A stored name that is not in the list leaves
                // EditorType null.
                return editorTypes ?? (editorTypes = new List<DisplayFieldEditorType>()
                                                     {
                                                         new DisplayFieldEditorType("YesNoToggle"),
                                                         new DisplayFieldEditorType("ColorChooser"),
                                                         new DisplayFieldEditorType("DataSource"),
                                                         new DisplayFieldEditorType("DecimalTextBox"),
                                                         new DisplayFieldEditorType("Hidden"),
                                                         new DisplayFieldEditorType("IconChooser"),
                                                         new DisplayFieldEditorType("ResourceChooser"),
                                                         new DisplayFieldEditorType("IntegerTextBox"),
                                                         new DisplayFieldEditorType("PropertyNodeCreator"),
                                                         new DisplayFieldEditorType("SelectBox"), 
                                                         new DisplayFieldEditorType("TextBox"),
                                                         new DisplayFieldEditorType("AlphaNumericTextBox"),
                                                         new DisplayFieldEditorType("TranslationKeyChooser"),
                                                         new DisplayFieldEditorType("TypeChooser"),
                                                         new DisplayFieldEditorType("ViewBehaviorChooser"),
                                                         new DisplayFieldEditorType("ViewChooser"),
                                                         new DisplayFieldEditorType("ViewElementChooser"),
                                                         new DisplayFieldEditorType("ViewUploadBehaviorChooser"),
                                                         new DisplayFieldEditorType("MaskChooser")
                                                     }.OrderBy((editorType) => editorType.Name).ToList());
            }
        }

        private string newOptionDisplayName; 

        /// <summary>
        /// Staged display name of the option being added; OK adds it to Options together with
        /// NewOptionValue, and Cancel or a change of EditorType clears it.
        /// </summary>
        public string NewOptionDisplayName
        {
            get
            {
                return newOptionDisplayName;
            }
            set
            {
                if (string.Equals(newOptionDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("NewOptionDisplayName");
                newOptionDisplayName = value;
                OnPropertyChanged("NewOptionDisplayName");
            }
        }

        private string newOptionValue; 

        public string NewOptionValue
        {
            get
            {
                return newOptionValue; 
            }
            set
            {
                if(string.Equals(newOptionValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("NewOptionValue");
                newOptionValue = value; 
                OnPropertyChanged("NewOptionValue");
            }
        }

        /// <summary>
        /// Target element type for the ViewElementChooser editor. It is saved as the
        /// "ViewElementType" editor parameter using its Name and is restored by looking that name
        /// up again.
        /// </summary>
        public IViewElementDefinition ViewElement
        {
            get
            {
                return viewElement; 
            }
            set
            {
                if(Equals(viewElement, value))
                {
                    return;
                }
                OnPropertyChanging("ViewElement");
                viewElement = value; 
                OnPropertyChanged("ViewElement");
            }
        }

        private DelegateCommand addMappingCommand; 

        public DelegateCommand AddMappingCommand
        {
            get
            {
                return addMappingCommand;
            }
            private set
            {
                if(Equals(addMappingCommand, value))
                {
                    return;
                }
                OnPropertyChanging("AddMappingCommand");
                addMappingCommand = value;
                OnPropertyChanged("AddMappingCommand");
            }
        }

        private DelegateCommand addOptionCommand; 

        public DelegateCommand AddOptionCommand
        {
            get
            {
                return addOptionCommand; 
            }
            private set
            {
                if(Equals(addOptionCommand, value))
                {
                    return;
                }
                OnPropertyChanging("AddOptionCommand");
                addOptionCommand = value; 
                OnPropertyChanged("AddOptionCommand");
            }
        }

        private DelegateCommand<ViewElementDisplayFieldValueBinding> deleteMappingCommand; 

        public DelegateCommand<ViewElementDisplayFieldValueBinding> DeleteMappingCommand
        {
            get
            {
                return deleteMappingCommand;
            }
            private set
            {
                OnPropertyChanging("DeleteMappingCommand");
                if(Equals(DeleteMappingCommand, value))
                {
                    return;
                }
                deleteMappingCommand = value;
                OnPropertyChanged("DeleteMappingCommand");
            }
        }

        private DelegateCommand<ViewElementDisplayFieldOption> deleteOptionCommand; 

        public DelegateCommand<ViewElementDisplayFieldOption> DeleteOptionCommand
        {
            get
            {
                return deleteOptionCommand;
            }
            private set
            {
                OnPropertyChanging("DeleteOptionCommand");
                if(Equals(DeleteOptionCommand, value))
                {
                    return;
                }
                deleteOptionCommand = value; 
                OnPropertyChanged("DeleteOptionCommand");
            }
        }

        private DelegateCommand addUpdateCommand; 

        /// <summary>
        /// Has a public setter and is assigned from outside. ExecuteOkCommand runs it in add or
        /// edit variable mode without checking it for null, so it must be set before OK is used in
        /// those modes.
        /// </summary>
        public DelegateCommand AddUpdateCommand
        {
            get
            {
                return addUpdateCommand; 
            }
            set
            {
                if(Equals(addUpdateCommand, value))
                {
                    return;
                }
                OnPropertyChanging("AddUpdateCommand");
                addUpdateCommand = value; 
                OnPropertyChanged("AddUpdateCommand");
            }
        }

        private DelegateCommand clearCommand; 

        /// <summary>
        /// Assigned from outside. Cancel in a variable mode and every change of EditorType run it,
        /// in both cases only when it is set.
        /// </summary>
        public DelegateCommand ClearCommand
        {
            get
            {
                return clearCommand; 
            }
            set
            {
                if(Equals(clearCommand, value))
                {
                    return;
                }
                OnPropertyChanging("ClearCommand");
                clearCommand = value; 
                OnPropertyChanged("ClearCommand");
            }
        }

        private IEnumerable<IDynamicPropertyDetailProvider> textProperties; 

        /// <summary>
        /// Text-typed simple properties of ViewElementDefinition, computed on the first read and
        /// then cached. They are the candidates for the name and type providers of dynamic behavior
        /// parameters, and the first read requires ViewElementDefinition to be set.
        /// </summary>
        public IEnumerable<IDynamicPropertyDetailProvider> TextProperties
        {
            get
            {
                return textProperties ?? (textProperties = new List<IDynamicPropertyDetailProvider>(ViewElementDefinition.Properties.OfType<SimpleEntityDefinitionProperty>().Where((property) => property.DataType is TextTypeDefinition)));
            }
        }

        /// <summary>
        /// Creates a new filter instance on each read; GetDataTypes applies it to the declarable
        /// types.
        /// </summary>
        public DisplayFieldBehaviorParameterTypeFilter DisplayFieldBehaviorParameterTypeFilter
        {
            get
            {
                return new DisplayFieldBehaviorParameterTypeFilter();
            }
        }

        /// <summary>
        /// The first matching mode wins: mapping, then option, then variable. For example, with
        /// both InAddOptionMode and InAddVariableMode set the label is "Add Option".
        /// </summary>
        public string OkButtonText
        {
            get
            {
                if (InAddMappingMode)
                {
                    return "Add Mapping";
                }
                else if (InAddOptionMode)
                {
                    return "Add Option";
                }
                else if (InAddVariableMode)
                {
                    return "Add Variable";
                }
                else
                {
                    return "OK";
                }
            }
        }

        private bool serializedFieldContainerProvider; 

        /// <summary>
        /// Copied to and from the field. A change of EditorType outside initialization resets it to
        /// false.
        /// </summary>
        public bool SerializedFieldContainerProvider
        {
            get
            {
                return serializedFieldContainerProvider; 
            }
            set
            {
                if(serializedFieldContainerProvider == value)
                {
                    return;
                }
                OnPropertyChanging("SerializedFieldContainerProvider");
                serializedFieldContainerProvider = value;
                OnPropertyChanged("SerializedFieldContainerProvider");
            }
        }

        private bool inAddVariableMode;

        /// <summary>
        /// Public, so the variable editor can switch it. It blocks adding mappings and options, and
        /// OK and Cancel then go to AddUpdateCommand and ClearCommand.
        /// </summary>
        public bool InAddVariableMode
        {
            get
            {
                return inAddVariableMode;
            }
            set
            {
                if (inAddVariableMode == value)
                {
                    return;
                }
                OnPropertyChanging("OkButtonText");
                OnPropertyChanging(nameof(InAddVariableMode));
                inAddVariableMode = value;
                OnPropertyChanged("OkButtonText");
                OnPropertyChanged(nameof(InAddVariableMode));
            }
        }

        private ObservableCollection<ProcessVariableData> inputOutputVariables; 

        /// <summary>
        /// Variables edited as behavior parameters. Initialize starts it empty, assigning
        /// ViewElementField replaces it, and the commit writes it back in the same order.
        /// </summary>
        public ObservableCollection<ProcessVariableData> InputOutputVariables
        {
            get
            {
                return inputOutputVariables; 
            }
            set
            {
                OnPropertyChanging("InputOutputVariables");
                if(object.Equals(InputOutputVariables, value))
                {
                    return; 
                }
                inputOutputVariables = value;
                OnPropertyChanged("InputOutputVariables");
            }
        }

        /// <summary>
        /// Backs InEditVariableMode.
        /// </summary>
        private bool inEditMode; 

        /// <summary>
        /// Only IsAddVariableEnabled is notified along with it, because OkButtonText does not read
        /// this flag.
        /// </summary>
        public bool InEditVariableMode
        {
            get
            {
                return inEditMode; 
            }
            set
            {
                if(inEditMode == value)
                {
                    return;
                }
                OnPropertyChanging("IsAddVariableEnabled");
                OnPropertyChanging(nameof(InEditVariableMode));
                inEditMode = value; 
                OnPropertyChanged("IsAddVariableEnabled");
                OnPropertyChanged(nameof(InEditVariableMode));
            }
        }

        public bool IsBehaviorChooser
        {
            get
            {
                // Both the plain and the upload behavior choosers count as behavior editors.
                return (EditorType != null &&
                        ((EditorType.Name == "ViewBehaviorChooser") ||
                         (EditorType.Name == "ViewUploadBehaviorChooser")));
            }
        }

        public bool IsAddVariableEnabled
        {
            get
            {
                // Adding a variable is disabled while a mapping is being added or a variable is
                // being edited.
                return !InAddMappingMode && !InEditVariableMode;
            }
        }

        public bool IsResourceChooser
        {
            get
            {
                return (EditorType != null && EditorType.Name == "ResourceChooser");
            }
        }

        private string extensions;
        private IViewElementDefinition viewElement;

        /// <summary>
        /// Saved as the "Extensions" editor parameter whenever it is non-empty, whatever the editor
        /// type; an empty or null value saves no parameter.
        /// </summary>
        public string Extensions
        {
            get
            {
                return extensions; 
            }
            set
            {
                if(string.Equals(extensions, value, StringComparison.Ordinal))
                {
                    return; 
                }
                OnPropertyChanging("Extensions");
                extensions = value; 
                OnPropertyChanged("Extensions");
            }
        }

        /// <summary>
        /// The collections are created once here. Later loads clear and refill them rather than
        /// replace them, so existing bindings to Options and Mappings keep working.
        /// </summary>
        public DisplayFieldEditorViewModel(IDisplayFieldEditorView view)
            : base(view)
        {
            Options = new ObservableCollection<ViewElementDisplayFieldOption>();
            Mappings = new ObservableCollection<ViewElementDisplayFieldValueBinding>();
        }

        /// <summary>
        /// Cancel first leaves whichever sub-mode is active and drops its staged values. Only when
        /// no sub-mode is active does the base cancel behavior run.
        /// </summary>
        protected override void ExecuteCancelCommand()
        {
            if (InAddVariableMode || InEditVariableMode)
            {
                if (ClearCommand != null)
                {
                    ClearCommand.Execute();
                }
            }
            else if(InAddMappingMode)
            {
                NewMappingPropertyPath = null;
                NewPropertyBinding = null;
                InAddMappingMode = false;
            }
            else if (InAddOptionMode)
            {
                NewOptionDisplayName = null;
                NewOptionValue = null;
                InAddOptionMode = false;
            }
            else
            {
                base.ExecuteCancelCommand();
            }
        }

        /// <summary>
        /// The add commands are guarded by the other modes. The delete commands have no guard and
        /// simply remove the item passed in.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            AddMappingCommand = new DelegateCommand(ExecuteAddMapping, CanExecuteAddMapping);
            DeleteMappingCommand = new DelegateCommand<ViewElementDisplayFieldValueBinding>(ExecuteDeleteMapping);
            AddOptionCommand = new DelegateCommand(ExecuteAddOption, CanExecuteAddOption);
            DeleteOptionCommand = new DelegateCommand<ViewElementDisplayFieldOption>(ExecuteDeleteOption);
        }

        private void ExecuteAddMapping()
        {
            InAddMappingMode = true;
        }

        private bool CanExecuteAddMapping()
        {
            // Adding a mapping is refused while an option or a variable is being added or edited.
            return (!InAddOptionMode && !InAddVariableMode && !InEditVariableMode);
        }

        private void ExecuteAddOption()
        {
            InAddOptionMode = true;
        }

        private bool CanExecuteAddOption()
        {
            // Mirror of CanExecuteAddMapping, so the add-option mode and the other modes are not
            // started together.
            return (!InAddMappingMode && !InAddVariableMode && !InEditVariableMode);
        }

        private void ExecuteDeleteOption(ViewElementDisplayFieldOption o)
        {
            // Removes only from the form's list. On an existing field, UpdateOptions drops the
            // option on commit.
            Options.Remove(o); 
        }

        private void ExecuteDeleteMapping(ViewElementDisplayFieldValueBinding o)
        {
            // Removes only from the form's list. UpdateMappings drops it from the field on commit
            // when its FieldName matches the current FieldName.
            Mappings.Remove(o); 
        }

        /// <summary>
        /// Runs after the base initialization, which provides OperatingContext for the definition
        /// lookup.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            ViewElementDefinitions = ViewElementDefinitionService.Current.RetrieveDefinitions(OperatingContext).OrderBy((viewElement) => viewElement.Name).ToObservable();
            InputOutputVariables = new ObservableCollection<ProcessVariableData>();
        }

        /// <summary>
        /// OK confirms the active sub-mode and returns to the main form. Only when no sub-mode is
        /// active does the base OK behavior run.
        /// </summary>
        protected override void ExecuteOkCommand()
        {
            if (InAddVariableMode || InEditVariableMode)
            {
                // The variable editor's own rule decides whether the add or update can happen;
                // when it refuses, OK does nothing.
                if(AddUpdateCommand.CanExecute())
                { 
                    AddUpdateCommand.Execute();
                }
            }
            else if (InAddMappingMode)
            {
                // The new binding takes the FieldName in the form at this moment. If the field is
                // renamed later, UpdateMappingFieldNames rewrites it on commit.
                Mappings.Add(new ViewElementDisplayFieldValueBinding(NewMappingPropertyPath, FieldName, NewPropertyBinding));
                NewMappingPropertyPath = null;
                NewPropertyBinding = null;
                InAddMappingMode = false;
            }
            else if (InAddOptionMode)
            {
                Options.Add(new ViewElementDisplayFieldOption(NewOptionDisplayName, NewOptionValue)); 
                NewOptionDisplayName = null;
                NewOptionValue = null;
                InAddOptionMode = false;
            }
            else
            {
                base.ExecuteOkCommand();
            }
        }

        /// <summary>
        /// Writes the form to the model. With no ViewElementField a new field is built and appended
        /// to ViewElementDefinition. Otherwise the existing field is updated in place; there an
        /// empty Grouping becomes null, and "a, b ,c" becomes the groups a, b and c.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            if (ViewElementField == null)
            {
                // This is a new instance of a view element display field.
                var field = new ViewElementDisplayField(ViewElementDefinition, FieldName, EditorType.Name, Label, AffectsRender,
                    Localize) { SerializedFieldContainerProvider = SerializedFieldContainerProvider };
                // For a new field an empty Grouping leaves the field's grouping unset; otherwise
                // the text is split on commas and trimmed the same way as for an existing field.
                if (!string.IsNullOrEmpty(Grouping))
                {
                    field.Grouping = Grouping.Split(',').Select((group) => group.Trim()).ToArray();
                }
                field.LocalDescription = Description;
                field.LocalDescriptionOptions = DescriptionOptions;

                // The default value is stored under FieldName together with IsExplicit.
                if (!DefaultValue.IsEmpty())
                {
                    field.AddDefaultPropertyValue(FieldName, DefaultValue, IsExplicit);
                }

                // A new field gets the target element type only when the editor is a
                // ViewElementChooser. For an existing field UpdateEditorParameters checks only
                // whether ViewElement is set.
                if (IsViewElementChooser && ViewElement != null)
                {
                    field.AddEditorParameter(new ViewElementDisplayFieldEditorParameter("ViewElementType", ViewElement.Name));
                }
                if (!string.IsNullOrEmpty(Extensions))
                {
                    field.AddEditorParameter(new ViewElementDisplayFieldEditorParameter("Extensions", Extensions));
                }
                // Same conversion as UpdateBehaviorParameters: a dynamic entry saves its two
                // provider ids, so both providers must be set, and a static entry saves its name
                // and effective data type.
                foreach (var data in InputOutputVariables)
                {
                    if (data.IsDynamic)
                    {
                        field.AddDynamicBehaviorParameter(data.VariableNameProvider.Id, data.DataTypeProvider.Id, data.VariableType, data.IsList, data.IsOptional, data.SendUiParameters);
                    }
                    else
                    {
                        field.AddBehaviorParameter(data.VariableName, data.EffectiveDataType, data.VariableType, data.IsOptional, data.SendUiParameters);
                    }
                }
                // The binding instances from the form are shared with the new field, not copied.
                field.LocalFieldDetailValueBindings.AddRange(Mappings);
                // Options are saved only for a select box, and each one is copied into a new
                // option object.
                if (IsSelectBox)
                {
                    foreach(var option in Options)
                    {
                        field.AddOption(new ViewElementDisplayFieldOption(option.DisplayName, option.Value));
                    }
                }
                // The field becomes part of the definition only here, after it is fully built.
                ViewElementDefinition.LocalDisplayFieldDetails.Add(field); 
            }
            else
            {
                // This is an existing instance of a view element display field.
                ViewElementField.Grouping = 
                    string.IsNullOrEmpty(Grouping) ? null : Grouping.Split(',').Select((group) => group.Trim()).ToArray();
                ViewElementField.Label = Label;
                ViewElementField.AffectsRender = AffectsRender;
                ViewElementField.IsLocalizable = Localize;
                ViewElementField.LocalDescription = Description;
                ViewElementField.LocalDescriptionOptions = DescriptionOptions;
                ViewElementField.EditorType = EditorType.Name;
                ViewElementField.SerializedFieldContainerProvider = SerializedFieldContainerProvider;
                // This step must run before FieldName is assigned, because it finds the mappings
                // that still carry the old name. For example, renaming "Color" to "Colour" moves
                // the mappings named "Color" to "Colour".
                UpdateMappingFieldNames();
                ViewElementField.FieldName = FieldName; 
                // Runs after the rename so that the default value is stored under the new
                // FieldName.
                UpdateDefaultValueParameter();
                UpdateEditorParameters();
                UpdateBehaviorParameters();
                UpdateOptions();
                UpdateMappings();
            }
        }

        /// <summary>
        /// Syncs the field's options to the form in two passes: options missing from the field are
        /// added, then field options no longer in the form are removed.
        /// </summary>
        private void UpdateOptions()
        {
            foreach(var option in Options)
            {
                if(!ViewElementField.LocalViewElementDisplayFieldOptions.Contains(option))
                {
                    ViewElementField.AddOption(option);
                }
            }
            // ToList takes a snapshot first, so removing items does not change the collection
            // being enumerated.
            foreach(var option in ViewElementField.LocalViewElementDisplayFieldOptions.Where((o) => !Options.Contains(o)).ToList())
            {
                ViewElementField.LocalViewElementDisplayFieldOptions.Remove(option);
            }
        }

        /// <summary>
        /// Adds the form's mappings that the field lacks, then removes field bindings for this
        /// FieldName that the form no longer has.
        /// </summary>
        private void UpdateMappings()
        {
            foreach(var mapping in Mappings)
            {
                if(!ViewElementField.LocalFieldDetailValueBindings.Contains(mapping))
                {
                    ViewElementField.LocalFieldDetailValueBindings.Add(mapping);
                }
            }
            // Only bindings whose FieldName equals the current FieldName are considered for
            // removal; bindings under any other name are kept.
            ViewElementField.LocalFieldDetailValueBindings.RemoveWhere((o) => o.FieldName == FieldName && !Mappings.Contains(o));
        }

        /// <summary>
        /// Clear and rebuild, so the field's parameters end up matching InputOutputVariables one
        /// for one and in order.
        /// </summary>
        private void UpdateBehaviorParameters()
        {
            ViewElementField.BehaviorParameters.Clear(); 
            foreach (var data in InputOutputVariables)
            {
                if (data.IsDynamic)
                {
                    ViewElementField.AddDynamicBehaviorParameter(data.VariableNameProvider.Id, data.DataTypeProvider.Id, data.VariableType, data.IsList, data.IsOptional, data.SendUiParameters);
                }
                else
                {
                    ViewElementField.AddBehaviorParameter(data.VariableName, data.EffectiveDataType, data.VariableType, data.IsOptional, data.SendUiParameters);
                }
            }
        }

        /// <summary>
        /// Clear and rebuild. ViewElementType is written whenever ViewElement is set, and
        /// Extensions whenever it is non-empty.
        /// </summary>
        private void UpdateEditorParameters()
        {
            ViewElementField.LocalViewElementDisplayFieldEditorParameters.Clear(); 
            if (ViewElement != null)
            {
                ViewElementField.AddEditorParameter(new ViewElementDisplayFieldEditorParameter("ViewElementType", ViewElement.Name)); 
            }
            if(!string.IsNullOrEmpty(Extensions))
            {
                ViewElementField.AddEditorParameter(new ViewElementDisplayFieldEditorParameter("Extensions", Extensions));
            }
        }
        
        /// <summary>
        /// Clear and rebuild. At most one default value remains, stored under the current
        /// FieldName.
        /// </summary>
        private void UpdateDefaultValueParameter()
        {
            ViewElementField.LocalDefaultValues.Clear();
            if(!DefaultValue.IsEmpty())
            {
                ViewElementField.AddDefaultPropertyValue(FieldName, DefaultValue, IsExplicit);
            }
        }

        /// <summary>
        /// Compares the form's name with the name still stored on the field. When they differ, each
        /// mapping that carries the stored name is renamed.
        /// </summary>
        private void UpdateMappingFieldNames()
        {
            if(FieldName != ViewElementField.FieldName)
            {
                foreach(var mapping in Mappings.Where((o) => o.FieldName == ViewElementField.FieldName))
                {
                    mapping.FieldName = FieldName; 
                }
            }
        }

        /// <summary>
        /// Copies the field into the form. Grouping, DefaultValue, IsExplicit, ViewElement and
        /// Extensions are set only when the field has a value for them; otherwise they keep their
        /// current values.
        /// </summary>
        private void UpdateFormValues()
        {
            FieldName = ViewElementField.FieldName; 
            Label = ViewElementField.Label;
            AffectsRender = ViewElementField.AffectsRender;
            Localize = ViewElementField.IsLocalizable;
            // Resolves the stored name to an instance from EditorTypes, or null when no entry has
            // that name. The EditorType setter runs at this point, which is why ViewElement and
            // Options are restored after it.
            EditorType = EditorTypes.FirstOrDefault(o=>o.Name == ViewElementField.EditorType);
            SerializedFieldContainerProvider = ViewElementField.SerializedFieldContainerProvider; 
            Description = ViewElementField.LocalDescription;
            DescriptionOptions = ViewElementField.LocalDescriptionOptions;
            if (ViewElementField.Grouping != null)
            {
                // Joining with ", " round-trips with the commit's split and trim: the groups a and
                // b become "a, b" and then a and b again.
                Grouping = string.Join(", ", ViewElementField.Grouping);
            }
            // Only the first stored default value is shown, and it is the only one kept on commit.
            var defaultValue = ViewElementField.DefaultValues.FirstOrDefault(); 
            if(defaultValue != null)
            {
                DefaultValue = defaultValue.DefaultValue;
                IsExplicit = defaultValue.IsExplicit; 
            }

            var viewElementType = ViewElementField.LocalViewElementDisplayFieldEditorParameters.FirstOrDefault((property) => property.Key == "ViewElementType");
            if (viewElementType != null)
            {
                // The name is resolved through the definition service, and the first match is
                // used. When nothing matches, ViewElement becomes null.
                ViewElement = ViewElementDefinitionService.Current.FindAllByName(viewElementType.Value).FirstOrDefault();
            }

            var extensions = ViewElementField.LocalViewElementDisplayFieldEditorParameters.FirstOrDefault((property) => property.Key == "Extensions");
            if(extensions != null)
            {
                Extensions = extensions.Value; 
            }
            // Cleared and refilled rather than replaced, so the instances created in the
            // constructor stay bound. Mappings gets every binding the field holds, whatever its
            // FieldName.
            Options.Clear();
            Options.AddRange(ViewElementField.LocalViewElementDisplayFieldOptions);
            Mappings.Clear();
            Mappings.AddRange(ViewElementField.LocalFieldDetailValueBindings); 
        }

        /// <summary>
        /// Declarable data types for the operating context, narrowed by
        /// DisplayFieldBehaviorParameterTypeFilter. It supplies the choices for static behavior
        /// parameters built in the ViewElementField setter.
        /// </summary>
        private IEnumerable<ITypeDefinition> GetDataTypes()
        {
            var result = TypeDefinitionService.Current.RetrieveDeclarableDataTypes(OperatingContext);
            if (DisplayFieldBehaviorParameterTypeFilter != null)
            {
                result = result.Filter().Using(DisplayFieldBehaviorParameterTypeFilter);
                
            }
            return result; 
        }
    }
}
