/*
 * Edits one UI action of a view element. Setting UiActionDefinition runs Populate, which copies
 * the definition's text, its nine input objects and clones of its static UI parameters into
 * bindable properties. PerformCommitChanges writes them back, and when InEditMode is false it
 * first creates a new definition and then appends it to ViewElementDefinition.UiActions.
 * InEditMode has to be set before UiActionDefinition, because Populate reads it to decide which
 * input sections to open. The one OK and Cancel pair also drives a nested builder for static UI
 * parameters and, inside it, an option form for SelectBox parameters; the flags
 * InAddStaticUiParameterMode, m_OkEditStaticUiParameterMode and InAddOptionMode decide which form
 * OK and Cancel act on. A handler registered on the view model and on two of its inputs re-queries
 * the OK command on every property change and keeps the derived labels in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

using Prism;
using Prism.Commands;
using Prism.Regions;

using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.View;

namespace Renravel.UI.View.ViewElementEditor
{
	/// <summary>
	/// OkButtonCommand, AutoCleanupAction and the dialog-level OK and Cancel come from
	/// DataEditorViewModel; this class overrides the can-execute, commit, OK, Cancel and
	/// command-setup hooks so they also serve the nested builder forms.
	/// </summary>
	public class UiActionEditorViewModel : DataEditorViewModel, IUiActionEditorViewModel
	{
		/// <summary>
		/// Holds the definition being edited, or the new one created inside PerformCommitChanges;
		/// that method writes the field directly, so creating a definition there neither raises a
		/// notification nor reruns Populate.
		/// </summary>
		ViewElementUiActionDefinition m_UiActionDefinition;

		/// <summary>
		/// Backing fields for the nine inputs; each getter creates an empty input of its own type
		/// when its field is null, so bindings and PerformCommitChanges never read null, and a
		/// definition loaded with a null input receives a fresh empty one on commit.
		/// </summary>
		ViewElementUiActionInputDefinition m_ViewElementListInput;
		ViewElementUiActionInputDefinition m_ViewElementInput;
		ViewElementUiActionInputDefinition m_ElementNameListInput;
		ViewElementUiActionInputDefinition m_ValueInput;
		ViewElementUiActionInputDefinition m_FileInput;
		ViewElementUiActionInputDefinition m_FilesInput;
		ViewElementUiActionInputDefinition m_StaticUiParameterListInput;
		ViewElementUiActionInputDefinition m_DynamicUiParameterListInput;
		ViewElementUiActionInputDefinition m_BehaviorUiParameterListInput;

		/// <summary>
		/// Built on the first read of EditorTypes and then reused, so every read returns the same
		/// editor type instances.
		/// </summary>
		IEnumerable<StaticUiParameterEditorType> m_EditorTypes;

		/// <summary>
		/// Set only by EditStaticUiParameterCommand_Execute; marks that the parameter form is
		/// updating m_EditStaticUiParameter rather than adding a new entry. As a plain field it
		/// raises no notification, so OkButtonText refreshes only when a notifying mode setter runs
		/// after this flag changes.
		/// </summary>
		bool m_OkEditStaticUiParameterMode;
		/// <summary>
		/// The entry of StaticUiParameters under edit; because Populate fills that collection with
		/// clones, writing to it changes only the dialog's copy until commit. Cancel leaves the
		/// reference set, but it is read only while m_OkEditStaticUiParameterMode is true and is
		/// replaced on the next edit.
		/// </summary>
		ViewElementUiActionStaticUiParameterInputDefinition m_EditStaticUiParameter;

		bool m_InEditMode;
		IViewElementDefinition m_ViewElementDefinition;
		string m_Instruction;
		string m_Description;
		string m_PrePostProcessorTag;
		string m_DynamicUiParameterLabelFieldLabel;
		string m_DynamicUiParameterLabelFieldWaterMark;
		string m_DynamicUiParameterDescriptionFieldWaterMark;

		/// <summary>
		/// Expanded states of the optional input sections; Populate only ever sets them to true,
		/// for the sections the loaded definition already fills.
		/// </summary>
		bool m_IsPrePostProcessorTagInputOpen;

		bool m_IsViewElementListInputOpen;
		bool m_IsViewElementInputOpen;
		bool m_IsElementNameListInputOpen;
		bool m_IsValueInputOpen;
		bool m_IsFileInputOpen;
		bool m_IsFilesInputOpen;
		bool m_IsStaticUiParameterListInputOpen;
		bool m_IsDynamicUiParameterListInputOpen;
		bool m_IsBehaviorUiParameterListInputOpen;

		/// <summary>
		/// Working list shown in the dialog; PerformCommitChanges clears
		/// StaticUiParameterListInput's own list and refills it from this one.
		/// </summary>
		ObservableCollection<ViewElementUiActionStaticUiParameterInputDefinition> m_StaticUiParameters;

		bool m_InAddStaticUiParameterMode;

		/// <summary>
		/// Fields of the parameter form, shared by add and edit; OK and Cancel both reset them to
		/// null when the form closes.
		/// </summary>
		string m_NewStaticUiParameterName;
		string m_NewStaticUiParameterLabel;
		string m_NewStaticUiParameterDescription;

		bool m_HideStaticUiParameterDescription;
		StaticUiParameterEditorType m_NewStaticUiParameterEditorType;

		/// <summary>
		/// Fields of the option form; OK resets them after each option so several options can be
		/// entered in a row.
		/// </summary>
		string m_NewStaticUiParameterOptionDisplayName;
		string m_NewStaticUiParameterOptionValue;


		/// <summary>
		/// Options gathered for a SelectBox parameter; they are moved into the parameter and
		/// cleared on OK, and replaced by the parameter's own options when an existing SelectBox
		/// parameter is edited.
		/// </summary>
		ObservableCollection<ViewElementDisplayFieldOption> m_Options;

		bool m_InAddOptionMode;

		DelegateCommand m_AddStaticUiParameterCommand;
		DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> m_EditStaticUiParameterCommand;
		DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> m_DeleteStaticUiParameterCommand;
		DelegateCommand m_AddOptionCommand;
		DelegateCommand<ViewElementDisplayFieldOption> m_DeleteOptionCommand;


		public ViewElementUiActionDefinition UiActionDefinition
		{
			get { return m_UiActionDefinition; }
			set
			{
				if (Equals(m_UiActionDefinition, value)) return;

				OnPropertyChanging("UiActionDefinition");
				m_UiActionDefinition = value;
				OnPropertyChanged("UiActionDefinition");

				// Populate runs only when a different reference is assigned, so assigning the same
				// definition again does not reload the form; the value must not be null, because
				// Populate reads its members immediately.
				Populate();
			}
		}

		public bool InEditMode
		{
			get { return m_InEditMode; }
			set
			{
				if (m_InEditMode == value) return;

				// DialogTitle is computed from InEditMode, so its change is announced together
				// with the flag.
				OnPropertyChanging("DialogTitle");
				OnPropertyChanging("InEditMode");

				m_InEditMode = value;

				OnPropertyChanged("DialogTitle");
				OnPropertyChanged("InEditMode");
			}
		}

		public string DialogTitle
		{
			get
			{
				string title = "Add New Action";

				if (InEditMode) title = "Update Ui Action";

				return title;
			}
		}

		public string OkButtonText
		{
			get
			{
				string text = "OK";

				// The checks run from the innermost form outward. While an option is added to a
				// parameter under edit, both InAddOptionMode and m_OkEditStaticUiParameterMode are
				// true and the text is "Add Option"; once the option is saved it falls back to
				// "Update".
				if (InAddOptionMode) text = "Add Option";
				else if (m_OkEditStaticUiParameterMode) text = "Update";
				else if (InAddStaticUiParameterMode) text = "Add";

				return text;
			}
		}

		public IViewElementDefinition ViewElementDefinition
		{
			get { return m_ViewElementDefinition; }
			set
			{
				if (Equals(m_ViewElementDefinition, value)) return;

				OnPropertyChanging("ViewElementDefinition");
				m_ViewElementDefinition = value;
				OnPropertyChanged("ViewElementDefinition");
			}
		}

		public string Instruction
		{
			get { return m_Instruction; }
			set
			{
				if (String.Equals(m_Instruction, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("Instruction");
				m_Instruction = value;
				OnPropertyChanged("Instruction");

				// With no builder form open, CanExecuteOkCommand requires a non-empty Instruction,
				// so the OK button is re-queried here.
				OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public string Description
		{
			get { return m_Description; }
			set
			{
				if (String.Equals(m_Description, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("Description");
				m_Description = value;
				OnPropertyChanged("Description");
			}
		}

		public string PrePostProcessorTag
		{
			get { return m_PrePostProcessorTag; }
			set
			{
				if (String.Equals(m_PrePostProcessorTag, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("PrePostProcessorTag");
				m_PrePostProcessorTag = value;
				OnPropertyChanged("PrePostProcessorTag");
			}
		}

		public ViewElementUiActionInputDefinition ViewElementListInput
		{
			// The getter lazily creates a ViewElementList input, so reading never yields null; the
			// input properties below follow the same pattern, each with its own input type.
			get { return m_ViewElementListInput ?? (m_ViewElementListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ViewElementList)); }
			set
			{
				if (Equals(m_ViewElementListInput, value)) return;

				OnPropertyChanging("ViewElementListInput");
				m_ViewElementListInput = value;
				OnPropertyChanged("ViewElementListInput");
			}
		}

		public ViewElementUiActionInputDefinition ViewElementInput
		{
			get { return m_ViewElementInput ?? (m_ViewElementInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ViewElement)); }
			set
			{
				if (Equals(m_ViewElementInput, value)) return;

				OnPropertyChanging("ViewElementInput");
				m_ViewElementInput = value;
				OnPropertyChanged("ViewElementInput");
			}
		}

		public ViewElementUiActionInputDefinition ElementNameListInput
		{
			get { return m_ElementNameListInput ?? (m_ElementNameListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ElementNameList)); }
			set
			{
				if (Equals(m_ElementNameListInput, value)) return;

				OnPropertyChanging("ElementNameListInput");
				m_ElementNameListInput = value;
				OnPropertyChanged("ElementNameListInput");
			}
		}

		public ViewElementUiActionInputDefinition ValueInput
		{
			get { return m_ValueInput ?? (m_ValueInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.Value)); }
			set
			{
				if (Equals(m_ValueInput, value)) return;

				OnPropertyChanging("ValueInput");
				m_ValueInput = value;
				OnPropertyChanged("ValueInput");
			}
		}

		public ViewElementUiActionInputDefinition FileInput
		{
			get { return m_FileInput ?? (m_FileInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.File)); }
			set
			{
				if (Equals(m_FileInput, value)) return;

				OnPropertyChanging("FileInput");
				m_FileInput = value;
				OnPropertyChanged("FileInput");
			}
		}

		public ViewElementUiActionInputDefinition FilesInput
		{
			get { return m_FilesInput ?? (m_FilesInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.Files)); }
			set
			{
				if (Equals(m_FilesInput, value)) return;

				OnPropertyChanging("FilesInput");
				m_FilesInput = value;
				OnPropertyChanged("FilesInput");
			}
		}

		public ViewElementUiActionInputDefinition StaticUiParameterListInput
		{
			get { return m_StaticUiParameterListInput ?? (m_StaticUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.StaticUiParameterList)); }
			set
			{
				if (Equals(m_StaticUiParameterListInput, value)) return;

				OnPropertyChanging("StaticUiParameterListInput");
				m_StaticUiParameterListInput = value;
				OnPropertyChanged("StaticUiParameterListInput");
			}
		}

		public ViewElementUiActionInputDefinition DynamicUiParameterListInput
		{
			get { return m_DynamicUiParameterListInput ?? (m_DynamicUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.DynamicUiParameterList)); }
			set
			{
				if (Equals(m_DynamicUiParameterListInput, value)) return;

				OnPropertyChanging("DynamicUiParameterListInput");
				// The handler moves to the new input, so its IsUiParameterBuilderList still updates
				// the labels and the cleanup unsubscribes from the input it is on.
				DynamicUiParameterListInput.PropertyChanged -= ViewModel_OnPropertyChanged;
				m_DynamicUiParameterListInput = value;
				// If value is null, this read goes through the getter, which creates a new empty
				// DynamicUiParameterList input and subscribes to that one.
				DynamicUiParameterListInput.PropertyChanged += ViewModel_OnPropertyChanged;
				OnPropertyChanged("DynamicUiParameterListInput");
			}
		}

		public ViewElementUiActionInputDefinition BehaviorUiParameterListInput
		{
			get { return m_BehaviorUiParameterListInput ?? (m_BehaviorUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.BehaviorUiParameterList)); }
			set
			{
				if (Equals(m_BehaviorUiParameterListInput, value)) return;

				OnPropertyChanging("BehaviorUiParameterListInput");
				m_BehaviorUiParameterListInput = value;
				OnPropertyChanged("BehaviorUiParameterListInput");
			}
		}

		public string DynamicUiParameterLabelFieldLabel
		{
			get { return m_DynamicUiParameterLabelFieldLabel; }
			set
			{
				if (String.Equals(m_DynamicUiParameterLabelFieldLabel, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("DynamicUiParameterLabelFieldLabel");
				m_DynamicUiParameterLabelFieldLabel = value;
				OnPropertyChanged("DynamicUiParameterLabelFieldLabel");
			}
		}

		public string DynamicUiParameterLabelFieldWaterMark
		{
			get { return m_DynamicUiParameterLabelFieldWaterMark; }
			set
			{
				if (String.Equals(m_DynamicUiParameterLabelFieldWaterMark, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("DynamicUiParameterLabelFieldWaterMark");
				m_DynamicUiParameterLabelFieldWaterMark = value;
				OnPropertyChanged("DynamicUiParameterLabelFieldWaterMark");
			}
		}

		public string DynamicUiParameterDescriptionFieldWaterMark
		{
			get { return m_DynamicUiParameterDescriptionFieldWaterMark; }
			set
			{
				if (String.Equals(m_DynamicUiParameterDescriptionFieldWaterMark, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("DynamicUiParameterDescriptionFieldWaterMark");
				m_DynamicUiParameterDescriptionFieldWaterMark = value;
				OnPropertyChanged("DynamicUiParameterDescriptionFieldWaterMark");
			}
		}

		public bool IsPrePostProcessorTagInputOpen
		{
			get { return m_IsPrePostProcessorTagInputOpen; }
			set
			{
				if (m_IsPrePostProcessorTagInputOpen == value) return;

				OnPropertyChanging("IsPrePostProcessorTagInputOpen");
				m_IsPrePostProcessorTagInputOpen = value;
				OnPropertyChanged("IsPrePostProcessorTagInputOpen");
			}
		}

		public bool IsViewElementListInputOpen
		{
			get { return m_IsViewElementListInputOpen; }
			set
			{
				if (m_IsViewElementListInputOpen == value) return;

				OnPropertyChanging("IsViewElementListInputOpen");
				m_IsViewElementListInputOpen = value;
				OnPropertyChanged("IsViewElementListInputOpen");
			}
		}

		public bool IsViewElementInputOpen
		{
			get { return m_IsViewElementInputOpen; }
			set
			{
				if (m_IsViewElementInputOpen == value) return;

				OnPropertyChanging("IsViewElementInputOpen");
				m_IsViewElementInputOpen = value;
				OnPropertyChanged("IsViewElementInputOpen");
			}
		}

		public bool IsElementNameListInputOpen
		{
			get { return m_IsElementNameListInputOpen; }
			set
			{
				if (m_IsElementNameListInputOpen == value) return;

				OnPropertyChanging("IsElementNameListInputOpen");
				m_IsElementNameListInputOpen = value;
				OnPropertyChanged("IsElementNameListInputOpen");
			}
		}

		public bool IsValueInputOpen
		{
			get { return m_IsValueInputOpen; }
			set
			{
				if (m_IsValueInputOpen == value) return;

				OnPropertyChanging("IsValueInputOpen");
				m_IsValueInputOpen = value;
				OnPropertyChanged("IsValueInputOpen");
			}
		}

		public bool IsFileInputOpen
		{
			get { return m_IsFileInputOpen; }
			set
			{
				if (m_IsFileInputOpen == value) return;

				OnPropertyChanging("IsFileInputOpen");
				m_IsFileInputOpen = value;
				OnPropertyChanged("IsFileInputOpen");
			}
		}

		public bool IsFilesInputOpen
		{
			get { return m_IsFilesInputOpen; }
			set
			{
				if (m_IsFilesInputOpen == value) return;

				OnPropertyChanging("IsFilesInputOpen");
				m_IsFilesInputOpen = value;
				OnPropertyChanged("IsFilesInputOpen");
			}
		}

		public bool IsStaticUiParameterListInputOpen
		{
			get { return m_IsStaticUiParameterListInputOpen; }
			set
			{
				if (m_IsStaticUiParameterListInputOpen == value) return;

				OnPropertyChanging("IsStaticUiParameterListInputOpen");
				m_IsStaticUiParameterListInputOpen = value;
				OnPropertyChanged("IsStaticUiParameterListInputOpen");
			}
		}

		public bool IsDynamicUiParameterListInputOpen
		{
			get { return m_IsDynamicUiParameterListInputOpen; }
			set
			{
				if (m_IsDynamicUiParameterListInputOpen == value) return;

				OnPropertyChanging("IsDynamicUiParameterListInputOpen");
				m_IsDynamicUiParameterListInputOpen = value;
				OnPropertyChanged("IsDynamicUiParameterListInputOpen");
			}
		}

		public bool IsBehaviorUiParameterListInputOpen
		{
			get { return m_IsBehaviorUiParameterListInputOpen; }
			set
			{
				if (m_IsBehaviorUiParameterListInputOpen == value) return;

				OnPropertyChanging("IsBehaviorUiParameterListInputOpen");
				m_IsBehaviorUiParameterListInputOpen = value;
				OnPropertyChanged("IsBehaviorUiParameterListInputOpen");
			}
		}

		public ObservableCollection<ViewElementUiActionStaticUiParameterInputDefinition> StaticUiParameters
		{
			get { return m_StaticUiParameters; }
			private set
			{
				OnPropertyChanging("StaticUiParameters");
				if (Equals(StaticUiParameters, value)) return;

				m_StaticUiParameters = value;
				OnPropertyChanged("StaticUiParameters");
			}
		}

		public bool InAddStaticUiParameterMode
		{
			get { return m_InAddStaticUiParameterMode; }
			private set
			{
				if (m_InAddStaticUiParameterMode == value) return;

				// OkButtonText and IsNewStaticUiParameterSelectBox are both derived from this
				// flag, so their changes are announced with it.
				OnPropertyChanging("OkButtonText");
				OnPropertyChanging("IsNewStaticUiParameterSelectBox");
				OnPropertyChanging("InAddStaticUiParameterMode");

				m_InAddStaticUiParameterMode = value;

				OnPropertyChanged("OkButtonText");
				OnPropertyChanged("IsNewStaticUiParameterSelectBox");
				OnPropertyChanged("InAddStaticUiParameterMode");
			}
		}

		public string NewStaticUiParameterName
		{
			get { return m_NewStaticUiParameterName; }
			set
			{
				if (String.Equals(m_NewStaticUiParameterName, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("NewStaticUiParameterName");
				m_NewStaticUiParameterName = value;
				OnPropertyChanged("NewStaticUiParameterName");
			}
		}

		public string NewStaticUiParameterLabel
		{
			get { return m_NewStaticUiParameterLabel; }
			set
			{
				if (String.Equals(m_NewStaticUiParameterLabel, value, StringComparison.Ordinal)) return;
				
				OnPropertyChanging("NewStaticUiParameterLabel");
				m_NewStaticUiParameterLabel = value;
				OnPropertyChanged("NewStaticUiParameterLabel");
			}
		}

		public string NewStaticUiParameterDescription
		{
			get { return m_NewStaticUiParameterDescription; }
			set
			{
				if (String.Equals(m_NewStaticUiParameterDescription, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("NewStaticUiParameterDescription");
				m_NewStaticUiParameterDescription = value;
				OnPropertyChanged("NewStaticUiParameterDescription");
			}
		}

		public bool HideStaticUiParameterDescription
		{
			get { return m_HideStaticUiParameterDescription; }
			// Set only by ViewModel_OnPropertyChanged when the editor type changes: it takes the
			// selected type's DisplayDescription, or false when no type is selected.
			private set
			{
				if (m_HideStaticUiParameterDescription == value) return;
				
				OnPropertyChanging("HideStaticUiParameterDescription");
				m_HideStaticUiParameterDescription = value;
				OnPropertyChanged("HideStaticUiParameterDescription");
			}
		}

		public StaticUiParameterEditorType NewStaticUiParameterEditorType
		{
			get { return m_NewStaticUiParameterEditorType; }
			set
			{
				if (Equals(m_NewStaticUiParameterEditorType, value)) return;

				// IsNewStaticUiParameterSelectBox depends on the editor type, so it is announced
				// too; the view model's own handler then sees the NewStaticUiParameterEditorType
				// change and updates HideStaticUiParameterDescription.
				OnPropertyChanging("IsNewStaticUiParameterSelectBox");
				OnPropertyChanging("NewStaticUiParameterEditorType");
				m_NewStaticUiParameterEditorType = value;
				OnPropertyChanged("IsNewStaticUiParameterSelectBox");
				OnPropertyChanged("NewStaticUiParameterEditorType");
			}
		}

		public bool IsNewStaticUiParameterSelectBox
		{
			// True only while the parameter form is open and the selected editor type's name is
			// exactly "SelectBox"; OK uses this to decide whether Options are moved into the
			// parameter.
			get { return (InAddStaticUiParameterMode && NewStaticUiParameterEditorType != null && NewStaticUiParameterEditorType.Name == "SelectBox"); }
		}

		public string NewStaticUiParameterOptionDisplayName
		{
			get { return m_NewStaticUiParameterOptionDisplayName; }
			set
			{
				if (String.Equals(m_NewStaticUiParameterOptionDisplayName, value, StringComparison.Ordinal)) return;
				
				OnPropertyChanging("NewStaticUiParameterOptionDisplayName");
				m_NewStaticUiParameterOptionDisplayName = value;
				OnPropertyChanged("NewStaticUiParameterOptionDisplayName");
			}
		}

		public string NewStaticUiParameterOptionValue
		{
			get { return m_NewStaticUiParameterOptionValue; }
			set
			{
				if (String.Equals(m_NewStaticUiParameterOptionValue, value, StringComparison.Ordinal)) return;

				OnPropertyChanging("NewStaticUiParameterOptionValue");
				m_NewStaticUiParameterOptionValue = value;
				OnPropertyChanged("NewStaticUiParameterOptionValue");
			}
		}

		public ObservableCollection<ViewElementDisplayFieldOption> Options
		{
			get { return m_Options; }
			private set
			{
				OnPropertyChanging("Options");
				if (Equals(Options, value)) return;
				m_Options = value;
				OnPropertyChanged("Options");
			}
		}

		public bool InAddOptionMode
		{
			get { return m_InAddOptionMode; }
			private set
			{
				if (m_InAddOptionMode == value) return;

				// OkButtonText reads InAddOptionMode first, so its change is announced along with
				// the flag.
				OnPropertyChanging("OkButtonText");
				OnPropertyChanging("InAddOptionMode");

				m_InAddOptionMode = value;

				OnPropertyChanged("OkButtonText");
				OnPropertyChanged("InAddOptionMode");
			}
		}

		public IEnumerable<StaticUiParameterEditorType> EditorTypes
		{
			get
			{
				// Eleven editor types, built once and cached. OrderBy is applied on every read, so
				// callers get a name-sorted sequence over the same cached instances, and the item
				// FirstOrDefault finds in EditStaticUiParameterCommand_Execute is one of the
				// listed ones.
				return m_EditorTypes ?? (m_EditorTypes = new List<StaticUiParameterEditorType>()
				{
					new StaticUiParameterEditorType("AlphaNumericTextBox", true),
					new StaticUiParameterEditorType("ColorChooser", false),
					new StaticUiParameterEditorType("DecimalTextBox", true),
					new StaticUiParameterEditorType("IconChooser", false),
					new StaticUiParameterEditorType("IntegerTextBox", true),
					new StaticUiParameterEditorType("MaskChooser", false),
					new StaticUiParameterEditorType("ResourceChooser", false),
					new StaticUiParameterEditorType("SelectBox", false),
					new StaticUiParameterEditorType("TextBox", true),
					new StaticUiParameterEditorType("ViewChooser", false),
					new StaticUiParameterEditorType("YesNoToggle", false)
				}).OrderBy(editorType => editorType.Name);
			}
		}

		/// <summary>
		/// The five commands are created in ConfigureCommands without a can-execute predicate, so
		/// Prism reports them as always executable.
		/// </summary>
		public DelegateCommand AddStaticUiParameterCommand
		{
			get
			{
				return m_AddStaticUiParameterCommand;
			}
			private set
			{
				if (Equals(m_AddStaticUiParameterCommand, value)) return;

				OnPropertyChanging("AddStaticUiParameterCommand");
				m_AddStaticUiParameterCommand = value;
				OnPropertyChanged("AddStaticUiParameterCommand");
			}
		}

		public DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> EditStaticUiParameterCommand
		{
			get
			{
				return m_EditStaticUiParameterCommand;
			}
			private set
			{
				OnPropertyChanging("EditStaticUiParameterCommand");
				if (Equals(EditStaticUiParameterCommand, value)) return;

				m_EditStaticUiParameterCommand = value;
				OnPropertyChanged("EditStaticUiParameterCommand");
			}
		}

		public DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> DeleteStaticUiParameterCommand
		{
			get
			{
				return m_DeleteStaticUiParameterCommand;
			}
			private set
			{
				OnPropertyChanging("DeleteStaticUiParameterCommand");
				if (Equals(DeleteStaticUiParameterCommand, value)) return;

				m_DeleteStaticUiParameterCommand = value;
				OnPropertyChanged("DeleteStaticUiParameterCommand");
			}
		}

		public DelegateCommand AddOptionCommand
		{
			get
			{
				return m_AddOptionCommand;
			}
			private set
			{
				if (Equals(m_AddOptionCommand, value)) return;

				OnPropertyChanging("AddOptionCommand");
				m_AddOptionCommand = value;
				OnPropertyChanged("AddOptionCommand");
			}
		}

		public DelegateCommand<ViewElementDisplayFieldOption> DeleteOptionCommand
		{
			get
			{
				return m_DeleteOptionCommand;
			}
			private set
			{
				OnPropertyChanging("DeleteOptionCommand");
				if (Equals(DeleteOptionCommand, value)) return;

				m_DeleteOptionCommand = value;
				OnPropertyChanged("DeleteOptionCommand");
			}
		}


		public UiActionEditorViewModel(IUiActionEditorView view) : base(view)
		{
			// The collections are created first, because Populate, OK and Cancel call Clear, Add
			// and Remove on them without null checks.
			StaticUiParameters = new ObservableCollection<ViewElementUiActionStaticUiParameterInputDefinition>();
			Options = new ObservableCollection<ViewElementDisplayFieldOption>();

			// Sets the dynamic parameter labels from the default, lazily created
			// DynamicUiParameterListInput before any definition is loaded.
			SetStaticUiParameterBuilderTitle();

			// Each AutoCleanupAction call takes a subscribe action and an unsubscribe action; the
			// lambdas read the inputs through their getters, so each acts on whichever input
			// object is current when it runs.
			AutoCleanupAction(
				() => DynamicUiParameterListInput.PropertyChanged += ViewModel_OnPropertyChanged,
				() => DynamicUiParameterListInput.PropertyChanged -= ViewModel_OnPropertyChanged
			);

			AutoCleanupAction(
				() => BehaviorUiParameterListInput.PropertyChanged += ViewModel_OnPropertyChanged,
				() => BehaviorUiParameterListInput.PropertyChanged -= ViewModel_OnPropertyChanged
			);

			// The view model listens to its own PropertyChanged, so every property change, the
			// builder fields included, re-queries the OK command.
			AutoCleanupAction(() => PropertyChanged += ViewModel_OnPropertyChanged, () => PropertyChanged -= ViewModel_OnPropertyChanged);
		}

		protected override bool CanExecuteOkCommand()
		{
			// The innermost open form decides. For example, with the option form open, display
			// name "Red" and an empty value, OK stays disabled even when the parameter fields are
			// filled. Description is never required in any form.
			if (InAddOptionMode)
			{
				return (!String.IsNullOrEmpty(NewStaticUiParameterOptionDisplayName) &&
				        !String.IsNullOrEmpty(NewStaticUiParameterOptionValue));
			}
			else if (InAddStaticUiParameterMode)
			{
				// ExecuteOkCommand dereferences NewStaticUiParameterEditorType.Name when adding or
				// editing, so a missing or unnamed editor type keeps OK disabled here.
				return (!String.IsNullOrEmpty(NewStaticUiParameterName) &&
				        !String.IsNullOrEmpty(NewStaticUiParameterLabel) &&
				        NewStaticUiParameterEditorType != null &&
				        !String.IsNullOrEmpty(NewStaticUiParameterEditorType.Name));
			}
			else
			{
				return !String.IsNullOrEmpty(Instruction);
			}
		}

		protected override void PerformCommitChanges()
		{
			// A new definition is created only when adding; in edit mode the loaded definition is
			// changed in place. When adding, ViewElementDefinition must be set before commit,
			// because this line and the final Add both read it.
			if (!InEditMode) m_UiActionDefinition = new ViewElementUiActionDefinition(ViewElementDefinition.LibraryDefinition.LibraryDco);
			
			m_UiActionDefinition.Instruction = Instruction;
			m_UiActionDefinition.PrePostProcessorTag = PrePostProcessorTag;
			m_UiActionDefinition.Description = Description;
			
			// The input objects assigned here are the same ones the dialog's controls were bound
			// to.
			m_UiActionDefinition.ViewElementListInput = ViewElementListInput;
			
			m_UiActionDefinition.ViewElementInput = ViewElementInput;
			
			m_UiActionDefinition.ElementNameListInput = ElementNameListInput;
			
			m_UiActionDefinition.ValueInput = ValueInput;
			
			m_UiActionDefinition.FileInput = FileInput;
			
			m_UiActionDefinition.FilesInput = FilesInput;
			
			m_UiActionDefinition.StaticUiParameterListInput = StaticUiParameterListInput;
			if (StaticUiParameters != null)
			{
				// Clearing and then refilling from the working list makes parameters deleted in
				// the dialog disappear and edits made on the clones take effect.
				m_UiActionDefinition.StaticUiParameterListInput.ClearStaticUiParameters();
				m_UiActionDefinition.StaticUiParameterListInput.AddRangeStaticUiParameters(StaticUiParameters);
			}

			m_UiActionDefinition.DynamicUiParameterListInput = DynamicUiParameterListInput;

			m_UiActionDefinition.BehaviorUiParameterListInput = BehaviorUiParameterListInput;

			// Only a new definition is appended; an edited one is already in UiActions.
			if (!InEditMode) ViewElementDefinition.UiActions.Add(m_UiActionDefinition);
		}

		protected override void ExecuteOkCommand()
		{
			//if in static ui parameter add mode
			if (InAddStaticUiParameterMode || m_OkEditStaticUiParameterMode)
			{
				// if in option add mode
				if (InAddOptionMode)
				{
					//add the option and reset the input model
					Options.Add(new ViewElementDisplayFieldOption(NewStaticUiParameterOptionDisplayName, NewStaticUiParameterOptionValue));
					// Only the option fields are reset, so the parameter being built keeps its
					// name, label and editor type and the next option can be entered.
					NewStaticUiParameterOptionDisplayName = null;
					NewStaticUiParameterOptionValue = null;
				}
				else if (m_OkEditStaticUiParameterMode)
				{
					// The editor type cannot be null here, because CanExecuteOkCommand requires it
					// while the parameter form is open.
					m_EditStaticUiParameter.Name = NewStaticUiParameterName;
					m_EditStaticUiParameter.Label = NewStaticUiParameterLabel;
					m_EditStaticUiParameter.Description = NewStaticUiParameterDescription;
					m_EditStaticUiParameter.EditorType = NewStaticUiParameterEditorType.Name;
					// Options are written only when the editor type is SelectBox; for any other
					// type the parameter's existing Options stay as they are. Options is cleared
					// after ToArray, so the next parameter form starts empty.
					if (IsNewStaticUiParameterSelectBox)
					{
						m_EditStaticUiParameter.Options = Options.ToArray();
						Options.Clear();
					}
					// Drops the edit target, so a later add cannot write into this entry.
					m_EditStaticUiParameter = null;
				}
				else
				{
					//otherwise we are saving the new static ui parameter
					ViewElementUiActionStaticUiParameterInputDefinition staticUiParam = new ViewElementUiActionStaticUiParameterInputDefinition(
						NewStaticUiParameterName, NewStaticUiParameterLabel, NewStaticUiParameterDescription, NewStaticUiParameterEditorType.Name
					);

					if (IsNewStaticUiParameterSelectBox)
					{
						staticUiParam.Options = Options.ToArray();
						Options.Clear();
					}

					// The new entry goes only into the working list; the definition receives it at
					// commit.
					StaticUiParameters.Add(staticUiParam);
				}

				//if not in option add mode, then also reset all the other static ui params and exit the add static ui param mode
				if (!InAddOptionMode)
				{
					NewStaticUiParameterName = null;
					NewStaticUiParameterLabel = null;
					NewStaticUiParameterDescription = null;
					NewStaticUiParameterEditorType = null;

					// The plain flag is cleared before InAddStaticUiParameterMode, because that
					// setter announces OkButtonText and the re-read text must no longer be
					// "Update".
					m_OkEditStaticUiParameterMode = false;
					InAddStaticUiParameterMode = false;
				}

				// After an option is saved, this returns from the option form to the parameter
				// form, which stays open because the reset block above was skipped.
				InAddOptionMode = false;
			}
			else
			{
				//otherwise we are saving the wizard
				base.ExecuteOkCommand();
			}

		}

		protected override void ExecuteCancelCommand()
		{
			//if in static ui parameter builder mode
			if (InAddStaticUiParameterMode || InAddOptionMode || m_OkEditStaticUiParameterMode)
			{
				//cancel all sates and return to the list select mode
				NewStaticUiParameterName = null;
				// Cancel from the option form closes the whole parameter form, not only the option
				// form, and throws away any options gathered so far.
				NewStaticUiParameterLabel = null;
				NewStaticUiParameterDescription = null;
				NewStaticUiParameterEditorType = null;

				NewStaticUiParameterOptionDisplayName = null;
				NewStaticUiParameterOptionValue = null;

				// As in OK, the plain flag is cleared first, so OkButtonText reads "OK" when
				// InAddStaticUiParameterMode announces it.
				m_OkEditStaticUiParameterMode = false;
				InAddStaticUiParameterMode = false;
				InAddOptionMode = false;

				Options.Clear();
			}
			else
			{
				// Cancel reaches the base dialog cancel only when no builder form is open.
				base.ExecuteCancelCommand();
			}
		}

		protected override void ConfigureCommands()
		{
			// The base commands are set up first, then the builder commands are added.
			base.ConfigureCommands();
			AddStaticUiParameterCommand = new DelegateCommand(AddStaticUiParameterCommand_Execute);
			EditStaticUiParameterCommand = new DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition>(EditStaticUiParameterCommand_Execute);
			DeleteStaticUiParameterCommand = new DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition>(DeleteStaticUiParameterCommand_Execute);
			AddOptionCommand = new DelegateCommand(AddOptionCommand_Execute);
			DeleteOptionCommand = new DelegateCommand<ViewElementDisplayFieldOption>(DeleteOptionCommand_Execute);
		}

		private void ViewModel_OnPropertyChanged(object o, PropertyChangedEventArgs s)
		{
			// IsUiParameterBuilderList is raised by DynamicUiParameterListInput or
			// BehaviorUiParameterListInput, both registered to this handler, but the labels are
			// recomputed from the dynamic input alone.
			if (String.Equals(s.PropertyName, "IsUiParameterBuilderList"))
			{
				SetStaticUiParameterBuilderTitle();
			}

			if (String.Equals(s.PropertyName, "NewStaticUiParameterEditorType"))
			{
				// This change comes from the view model itself, through its
				// NewStaticUiParameterEditorType setter.
				HideStaticUiParameterDescription = (NewStaticUiParameterEditorType != null && NewStaticUiParameterEditorType.DisplayDescription);
			}

			// CanExecuteOkCommand reads the modes and the builder and option inputs, so OK is
			// re-queried on every property change.
			OkButtonCommand.RaiseCanExecuteChanged();
		}

		private void SetStaticUiParameterBuilderTitle()
		{
			// For example, switching the dynamic input to a builder list changes the label field
			// caption from "Variable Label" to "Element Label" and swaps both watermarks.
			if (DynamicUiParameterListInput.IsUiParameterBuilderList)
			{
				DynamicUiParameterLabelFieldLabel = "Element Label";
				DynamicUiParameterLabelFieldWaterMark = "(Enter a label for the Dynamic UiParameter list element chooser)";
				DynamicUiParameterDescriptionFieldWaterMark = "(Enter a description for the Dynamic UiParameter list value input)";
			}
			else
			{
				DynamicUiParameterLabelFieldLabel = "Variable Label";
				DynamicUiParameterLabelFieldWaterMark = "(Enter a label for the Dynamic UiParameter list variable input)";
				DynamicUiParameterDescriptionFieldWaterMark = "(Enter a description for the Dynamic UiParameter list variable input)";
			}
		}

		private void Populate()
		{
			// These go through the property setters, so each raises its notifications; setting
			// Instruction also re-queries OK.
			Instruction = m_UiActionDefinition.Instruction;
			PrePostProcessorTag = m_UiActionDefinition.PrePostProcessorTag;
			Description = m_UiActionDefinition.Description;
			ViewElementListInput = m_UiActionDefinition.ViewElementListInput;
			ViewElementInput = m_UiActionDefinition.ViewElementInput;
			ElementNameListInput = m_UiActionDefinition.ElementNameListInput;
			ValueInput = m_UiActionDefinition.ValueInput;
			FileInput = m_UiActionDefinition.FileInput;
			FilesInput = m_UiActionDefinition.FilesInput;
			StaticUiParameterListInput = m_UiActionDefinition.StaticUiParameterListInput;
			// Assigning through the setter moves the property-change handler to the loaded input
			// before SetStaticUiParameterBuilderTitle reads it.
			DynamicUiParameterListInput = m_UiActionDefinition.DynamicUiParameterListInput;
			BehaviorUiParameterListInput = m_UiActionDefinition.BehaviorUiParameterListInput;

			// Runs after the dynamic input is loaded, so the labels match the loaded
			// IsUiParameterBuilderList.
			SetStaticUiParameterBuilderTitle();

			// Sections are opened only when an existing definition is edited; when adding, every
			// open flag keeps its current value.
			if (InEditMode)
			{
				// update prepostprocessor input
				if (!String.IsNullOrEmpty(m_UiActionDefinition.PrePostProcessorTag)) IsPrePostProcessorTagInputOpen = true;

				// For example, a ValueInput with the label "Amount" opens the Value section, while
				// an empty label leaves the flag unchanged, so a section opened earlier stays
				// open. The static list opens when it holds at least one parameter, and the
				// behavior section opens on BehaviorType rather than on Label.
				if (m_UiActionDefinition.ViewElementListInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.ViewElementListInput.Label)) IsViewElementListInputOpen = true;
				if (m_UiActionDefinition.ViewElementInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.ViewElementInput.Label)) IsViewElementInputOpen = true;
				if (m_UiActionDefinition.ElementNameListInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.ElementNameListInput.Label)) IsElementNameListInputOpen = true;
				if (m_UiActionDefinition.ValueInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.ValueInput.Label)) IsValueInputOpen = true;
				if (m_UiActionDefinition.FileInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.FileInput.Label)) IsFileInputOpen = true;
				if (m_UiActionDefinition.FilesInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.FilesInput.Label)) IsFilesInputOpen = true;
				if (m_UiActionDefinition.StaticUiParameterListInput != null && m_UiActionDefinition.StaticUiParameterListInput.StaticUiParameters.Count > 0) IsStaticUiParameterListInputOpen = true;
				if (m_UiActionDefinition.DynamicUiParameterListInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.DynamicUiParameterListInput.Label)) IsDynamicUiParameterListInputOpen = true;
				if (m_UiActionDefinition.BehaviorUiParameterListInput != null && !String.IsNullOrEmpty(m_UiActionDefinition.BehaviorUiParameterListInput.BehaviorType)) IsBehaviorUiParameterListInputOpen = true;
			}

			//load static ui param wizard list
			if (m_UiActionDefinition.StaticUiParameterListInput != null && m_UiActionDefinition.StaticUiParameterListInput.StaticUiParameters != null)
			{
				// Copies of the parameters go into the dialog's own collection, so adding, editing
				// or deleting in the dialog does not touch the definition until commit.
				StaticUiParameters.Clear();
				// If the definition's static parameter input or its list is null, this block is
				// skipped and the working list keeps its previous contents.
				StaticUiParameters.AddRange(m_UiActionDefinition.StaticUiParameterListInput.StaticUiParameters.Select(parameter => (ViewElementUiActionStaticUiParameterInputDefinition)parameter.Clone()));
			}
		}

		private void AddStaticUiParameterCommand_Execute()
		{
			// Opens an empty parameter form; the setter announces OkButtonText and
			// IsNewStaticUiParameterSelectBox.
			InAddStaticUiParameterMode = true;
		}

		private void EditStaticUiParameterCommand_Execute(ViewElementUiActionStaticUiParameterInputDefinition param)
		{
			// The plain flag and the target are set before InAddStaticUiParameterMode, so when
			// that setter announces OkButtonText the text already reads "Update".
			m_OkEditStaticUiParameterMode = true;
			m_EditStaticUiParameter = param;

			// This must be true before the editor type is set and checked, because
			// IsNewStaticUiParameterSelectBox requires it.
			InAddStaticUiParameterMode = true;
			NewStaticUiParameterName = param.Name;
			NewStaticUiParameterLabel = param.Label;
			NewStaticUiParameterDescription = param.Description;
			// An EditorType name that is not in the list gives null, which keeps OK disabled until
			// a type is chosen.
			NewStaticUiParameterEditorType = EditorTypes.FirstOrDefault(editor => editor.Name == param.EditorType);
			// Only for SelectBox parameters, Options is replaced by a collection built from the
			// parameter's stored options.
			if (IsNewStaticUiParameterSelectBox) Options = param.Options.ToObservable();
		}

		private void DeleteStaticUiParameterCommand_Execute(ViewElementUiActionStaticUiParameterInputDefinition param)
		{
			// Removes the clone from the working list only; the definition loses the parameter at
			// commit. A parameter that is not in the list leaves the list unchanged.
			StaticUiParameters.Remove(param);
		}

		private void AddOptionCommand_Execute()
		{
			// Opens the option form inside the parameter form; its fields were reset after the
			// last saved option or by Cancel.
			InAddOptionMode = true;
		}

		private bool AddOptionCommand_CanExecute()
		{
			return (InAddStaticUiParameterMode && IsNewStaticUiParameterSelectBox);
		}

		private void DeleteOptionCommand_Execute(ViewElementDisplayFieldOption o)
		{
			// Removes the option from the set gathered for the parameter being built; the
			// parameter receives that set only on OK.
			Options.Remove(o);
		}

	}
}
