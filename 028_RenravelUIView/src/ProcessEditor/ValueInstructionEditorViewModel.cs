/*
 * Edits one page instruction node of a process diagram through a fixed catalog with a single
 * "UpdateElement" action and many instructions. Selecting an instruction runs its OnSelectAction,
 * which sets a ModelControls bit set plus labels and a filtered list of candidate elements. The
 * private AvailableControls property turns those bits into the Show* flags the view binds to, and
 * each Show* flag also needs the base ShowOptions. InitializeNodeEditorViewModel copies the node
 * into the editor fields and PerformCommitChanges writes them back, parsing text through
 * DiagramContext. A small sub-editor keeps a list of UiParameterEntry rows, with add and edit
 * modes that disable all three row commands while either mode is active.
 */
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.View;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Renravel.UI.View.ProcessEditor
{
    public class ValueInstructionEditorViewModel : PageInstructionEditorViewModelBase, IValueInstructionEditorViewModel
    {
        #region Fields and Properties

        #region Backing Fields

        /// <summary>
        /// Cache for the event-name list; filled on the first read of AllEvents and reused after
        /// that.
        /// </summary>
        private List<string> _allEvents;

        /// <summary>
        /// Cache for the action catalog; built on the first read of AvailableActions, so the
        /// catalog and its closures are created once per view model.
        /// </summary>
        private List<PageInstructionActionDetail> _availableActions;

        /// <summary>
        /// Scratch element for the row being added or edited; copied into a UiParameterEntry only
        /// by PerformAdd or PerformEdit.
        /// </summary>
        private ViewDiagramNode _currentUiParameterElement;

        /// <summary>
        /// Scratch value text for the row being added or edited; cleared whenever add or edit mode
        /// ends.
        /// </summary>
        private string _currentUiParameterValue;

        /// <summary>
        /// True between AddUiParameterCommand running and PerformAdd or CancelAdd; while true, none
        /// of the row commands can execute.
        /// </summary>
        private bool _inAddMode;

        /// <summary>
        /// True between EditUiParameterCommand running and PerformEdit or CancelEdit; blocks the
        /// row commands in the same way as add mode.
        /// </summary>
        private bool _inEditMode;

        private DelegateCommand _addUiParameterCommand;

        private DelegateCommand<UiParameterEntry> _editUiParameterCommand;

        private DelegateCommand<UiParameterEntry> _deleteTargetElementCommand;

        private ObservableCollection<UiParameterEntry> _uiParameterCollection;

        /// <summary>
        /// The entry object being edited in place; null outside edit mode.
        /// </summary>
        private UiParameterEntry _currentUiParameterEntry;

        private IEnumerable<ViewDiagramNode> _availableElements;

        private List<string> _availableFilterBoxItems;

        private List<string> _availableValueChooserItems;

        private List<string> _additionalPropertyValueChooserItems;

        private string _additionalPropertyLabel;

        private string _selectedAdditionalPropertyValue;

        private string _additionalPropertyName;

        private string _uiParametersExpressionText;

        private string _selectedEvent;

        private string _selectedValue;

        private ViewDiagramNode _selectedElement;

        private string _valueText;

        private string _valueEntryLabel;

        private string _valueBoxLabel;

        private string _targetElementIdSuffixText;

        private string _filterBoxLabel;

        /// <summary>
        /// Bit set of ModelControls values chosen by the selected instruction; 0 until an
        /// OnSelectAction runs, which makes every Show* flag false.
        /// </summary>
        private ModelControls _availableControls;

        #endregion

        #region Properties

        /// <summary>
        /// A delegate command to define or perform the add action.
        /// </summary>
        public DelegateCommand AddUiParameterCommand
        {
            // Plain notifying property; the setter returns early when the same command instance is
            // assigned.
            get => _addUiParameterCommand;
            set
            {
                if (Equals(_addUiParameterCommand, value)) return;
                OnPropertyChanging();
                _addUiParameterCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A delegate command to define or perform the edit action.
        /// </summary>
        public DelegateCommand<UiParameterEntry> EditUiParameterCommand
        {
            get => _editUiParameterCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(_editUiParameterCommand, value)) return;
                _editUiParameterCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A delegate command to define or perform the delete action.
        /// </summary>
        public DelegateCommand<UiParameterEntry> DeleteTargetElementCommand
        {
            get => _deleteTargetElementCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(_deleteTargetElementCommand, value)) return;
                _deleteTargetElementCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override List<PageInstructionActionDetail> AvailableActions
        {
            get
            {
                // Built once and then cached, so every OnSelectAction closure below captures this
                // instance and reads AllAvailableElements at the moment it runs, not when the
                // catalog is built.
                return _availableActions ?? (_availableActions = new List<PageInstructionActionDetail>
                {
                    #region Update

                    new PageInstructionActionDetail("UpdateElement")
                    {
                        // Every instruction sets AvailableControls, but not every one sets every
                        // label or list, so values such as ValueEntryLabel or FilterBoxLabel can
                        // carry over from the instruction selected before.
                        DisplayName = "Update Element",
                        Instructions = new List<PageInstructionDetail>
                        {
                            new PageInstructionDetail("EventParameters")
                            {
                                // Runs when this instruction is selected; OnPropertyChanged below
                                // runs it again when AllAvailableElements changes, so the filtered
                                // element list follows the current element set.
                                OnSelectAction = () =>
                                {
                                    // FilterBox(2) | AdditionalPropertyParameters(4) |
                                    // ElementChooser(8) | TargetElementId(64) = 78, which shows
                                    // the filter box, parameter option, element chooser and id
                                    // suffix entry but no value entry.
                                    AvailableControls =
                                        ModelControls.FilterBox |
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    // Uses the full event list, so all nine names, including
                                    // "load", can be chosen here.
                                    AvailableFilterBoxItems = AllEvents;
                                    AvailableElements = AllAvailableElements;
                                    FilterBoxLabel = "Event";
                                },
                            },
                            new PageInstructionDetail("EventPath")
                            {
                                OnSelectAction = () =>
                                {
                                    // Same control bits as EventParameters (78); only the offered
                                    // event names differ.
                                    AvailableControls =
                                        ModelControls.FilterBox |
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;

                                    //does not allow selecting 'load' for this type
                                    AvailableFilterBoxItems = AllEvents.Where(eventName => eventName != "load").ToList();

                                    AvailableElements = AllAvailableElements;
                                    FilterBoxLabel = "Event";
                                },
                            },
                            new PageInstructionDetail("Mask")
                            {
                                OnSelectAction = () =>
                                {
                                    // ValueEntry(1) | AdditionalPropertyParameters(4) |
                                    // ElementChooser(8) | TargetElementId(64) = 77.
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Mask";
                                    // The query is deferred: it is not turned into a list, so the
                                    // filter and ordering run again each time the view enumerates
                                    // AvailableElements, and GetViewElementBasedOnName is called
                                    // once per node on each pass.
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            // A node qualifies only if it is not a list and its
                                            // definition IsA the definition found for "MaskField";
                                            // other node types are removed by OfType before this
                                            // test.
                                            return !element.IsList && element.ViewElement.IsA(GetViewElementBasedOnName("MaskField"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("SwitchMask")
                            {
                                OnSelectAction = () =>
                                {
                                    // Uses AdditionalPropertyValueChooser instead of
                                    // AdditionalPropertyParameters, which makes
                                    // PerformCommitChanges write AdditionalPropertyName and
                                    // SelectedAdditionalPropertyValue for this instruction.
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId |
                                        ModelControls.AdditionalPropertyValueChooser;
                                    ValueEntryLabel = "Value";
                                    AdditionalPropertyLabel = "Switch Position";
                                    // Fixed property name, saved with the node together with the
                                    // "Left" or "Right" value chosen from the list set on the next
                                    // line.
                                    AdditionalPropertyName = "Selection";
                                    AdditionalPropertyValueChooserItems = new List<string> { "Left", "Right" };
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            return !element.IsList && element.ViewElement.IsA(GetViewElementBasedOnName("SwitchMaskField"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Options")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;

                                    // The definitions that have option details are fetched once
                                    // per selection and held in a list, so Contains in the filter
                                    // below does not repeat the service call for each node.
                                    var viewElementDefinitions = ViewElementDefinitionService.Current
                                        .RetrieveViewElementsWithOptionDetails(OperatingContext).ToList();

                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(node =>
                                        {
                                            // Matches by membership in the fetched definition list
                                            // instead of by IsA against a single named definition.
                                            return !node.IsList && viewElementDefinitions.Contains(node.ViewElement);
                                        })
                                        .OrderBy(node => node.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("PresentCrumb")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Last Crumb Title";
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            return !element.IsList && element.ViewElement.IsA(GetViewElementBasedOnName("Breadcrumb"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Setting")
                            {
                                OnSelectAction = () =>
                                {
                                    // ValueEntry(1) | AdditionalPropertyParameters(4) |
                                    // LockValueEntry(16) = 21; there is no element chooser, so
                                    // SelectedElement is not offered for this instruction.
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.LockValueEntry;
                                    ValueEntryLabel = "Setting";
                                    // Pre-fills the entry; IsValueEntryLocked reads the
                                    // LockValueEntry bit without checking ShowOptions, so the
                                    // entry stays locked with this text.
                                    ValueText = "Currency";
                                },
                            },
                            new PageInstructionDetail("Status")
                            {
                                OnSelectAction = () =>
                                {
                                    // TargetElementsCollection turns on the UI parameters builder,
                                    // where the user lists element and value pairs in
                                    // UiParameterCollection.
                                    AvailableControls =
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementsCollection |
                                        ModelControls.TargetElementId;
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            // IsAny accepts a node whose definition matches either
                                            // the "Form" or the "TabHeader" definition.
                                            return !element.IsList && element.ViewElement.IsAny(
                                                       GetViewElementBasedOnName("Form"),
                                                       GetViewElementBasedOnName("TabHeader"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Title")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Title";
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            // Accepts any non-list node whose definition has a
                                            // property named exactly "Title" (ordinal string
                                            // compare), with no check on the type hierarchy.
                                            return !element.IsList &&
                                                   element.ViewElement.Properties.Any(property => property.Name == "Title");
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Value")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    // No filter: every available element can be targeted.
                                    AvailableElements = AllAvailableElements;
                                    ValueEntryLabel = "Value";
                                },
                            },
                            new PageInstructionDetail("Values")
                            {
                                OnSelectAction = () =>
                                {
                                    // Uses the parameters builder instead of a single value entry,
                                    // so values for this instruction come from
                                    // UiParameterCollection.
                                    AvailableControls =
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementsCollection |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Value";
                                    AvailableElements = AllAvailableElements;
                                },
                            },
                            new PageInstructionDetail("Badge")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    AvailableElements = AllAvailableElements;
                                    ValueEntryLabel = "Value";
                                },
                            },
                            new PageInstructionDetail("Line")
                            {
                                OnSelectAction = () =>
                                {
                                    // Same bits as Mask (77); only the label and the accepted
                                    // definition differ.
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Address";
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            return !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("AddressList"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Color")
                            {
                                OnSelectAction = () =>
                                {
                                    // ValueEntry(1) | ElementChooser(8) | TargetElementId(64) =
                                    // 73, with no filter on elements.
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Color";
                                    AvailableElements = AllAvailableElements;
                                },
                            },
                            new PageInstructionDetail("Colors")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementsCollection |
                                        ModelControls.TargetElementId;
                                    ValueEntryLabel = "Colors";
                                    // The chosen element here also drives
                                    // AvailableParameterElements, which for "Colors" offers only
                                    // the element's nested DisplayItem nodes.
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            // Because && binds tighter than ||, this reads as: not
                                            // a list and (DisplayDetail or DisplayPanel).
                                            return !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("DisplayDetail")) ||
                                                   !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("DisplayPanel"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("PollingStep")
                            {
                                OnSelectAction = () =>
                                {
                                    // ValueChooser(128) replaces the free-text entry, so
                                    // PerformCommitChanges parses SelectedValue instead of
                                    // ValueText.
                                    AvailableControls =
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId |
                                        ModelControls.ValueChooser;
                                    ValueBoxLabel = "Step";
                                    // The two step names are the only choices; the chosen one is
                                    // passed through DiagramContext.ParseExpression on commit.
                                    AvailableValueChooserItems = new List<string> { "Continue", "Complete" };
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            return !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("ProgressPoll"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Link")
                            {
                                OnSelectAction = () =>
                                {
                                    // No value entry or value chooser, so committing this
                                    // instruction leaves PageInstructionNode.ValueExpression as it
                                    // was.
                                    AvailableControls =
                                        ModelControls.AdditionalPropertyParameters |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            // Grouped the same way as the Colors filter: not a
                                            // list and either UrlLink or MailToLink.
                                            return !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("UrlLink")) ||
                                                   !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("MailToLink"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                },
                            },
                            new PageInstructionDetail("Image")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    AvailableElements = AllAvailableElements;
                                    ValueEntryLabel = "Value";
                                },
                            },
                            new PageInstructionDetail("Selected")
                            {
                                OnSelectAction = () =>
                                {
                                    AvailableControls =
                                        ModelControls.ValueEntry |
                                        ModelControls.ElementChooser |
                                        ModelControls.TargetElementId;
                                    // Accepts only non-list nodes whose definition matches
                                    // "SelectableButton".
                                    AvailableElements = AllAvailableElements.OfType<ViewElementDiagramNode>()
                                        .Where(element =>
                                        {
                                            return !element.IsList && element.ViewElement.IsAny(GetViewElementBasedOnName("SelectableButton"));
                                        })
                                        .OrderBy(element => element.BehaviorAccessElementName);
                                    ValueEntryLabel = "Value";
                                },
                            },
                        },
                    },

                    #endregion
                });
            }
        }

        /// <summary>
        /// Gets or sets a flag to indicate whether this editor is in 'add' mode.
        /// </summary>
        public bool InAddMode
        {
            // Setting this flag also changes InAddOrEditMode, so both names are announced before
            // and after the field changes.
            get => _inAddMode;
            set
            {
                if (_inAddMode == value) return;
                OnPropertyChanging(nameof(InAddOrEditMode));
                OnPropertyChanging();
                _inAddMode = value;
                OnPropertyChanged(nameof(InAddOrEditMode));
                OnPropertyChanged();
                // The three commands must already exist, since ConfigureCommands creates them; the
                // re-query makes the view disable or enable them, as each can execute only while
                // neither mode is active.
                AddUiParameterCommand.RaiseCanExecuteChanged();
                EditUiParameterCommand.RaiseCanExecuteChanged();
                DeleteTargetElementCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a flag to indicate whether this editor is in 'edit' mode.
        /// </summary>
        public bool InEditMode
        {
            // Same notification and command re-query as InAddMode, with the edit flag.
            get => _inEditMode;
            set
            {
                if (_inEditMode == value) return;
                OnPropertyChanging(nameof(InAddOrEditMode));
                OnPropertyChanging();
                _inEditMode = value;
                OnPropertyChanged(nameof(InAddOrEditMode));
                OnPropertyChanged();
                AddUiParameterCommand.RaiseCanExecuteChanged();
                EditUiParameterCommand.RaiseCanExecuteChanged();
                DeleteTargetElementCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets a flag to indicate whether this editor is in 'add' or 'edit' mode.
        /// </summary>
        public bool InAddOrEditMode => InAddMode || InEditMode;

        /// <summary>
        /// Gets a flag to indicate whether we should show the value entry control.
        /// </summary>
        public bool ShowValueEntry => ShowOptions && AvailableControls.HasFlag(ModelControls.ValueEntry);

        /// <summary>
        /// Gets a flag to indicate whether we should show the value chooser control.
        /// </summary>
        public bool ShowValueChooser => ShowOptions && AvailableControls.HasFlag(ModelControls.ValueChooser);

        /// <summary>
        /// Gets a flag to indicate whether we should show the additional property value chooser control.
        /// </summary>
        public bool ShowAdditionalPropertyValueChooser => ShowOptions && AvailableControls.HasFlag(ModelControls.AdditionalPropertyValueChooser);

        /// <summary>
        /// Gets a flag to indicate whether we should show the target element id suffix entry control.
        /// </summary>
        public bool ShowTargetElementIdSuffixEntry => ShowOptions && AvailableControls.HasFlag(ModelControls.TargetElementId);

        /// <summary>
        /// Gets a flag to indicate whether we should show the ui parameters builder control.
        /// </summary>
        public bool ShowUiParametersBuilder => ShowOptions && AvailableControls.HasFlag(ModelControls.TargetElementsCollection);

        /// <summary>
        /// Gets a flag to indicate whether we should show the filter box control.
        /// </summary>
        public bool ShowFilterBox => ShowOptions && AvailableControls.HasFlag(ModelControls.FilterBox);

        /// <summary>
        /// Gets a flag to indicate whether we should show the additional property parameters control.
        /// </summary>
        public bool ShowUiParametersOption => ShowOptions && AvailableControls.HasFlag(ModelControls.AdditionalPropertyParameters);

        /// <summary>
        /// Gets a flag to indicate whether we should show the element chooser control.
        /// </summary>
        public bool ShowElementChooser => ShowOptions && AvailableControls.HasFlag(ModelControls.ElementChooser);

        /// <summary>
        /// Gets a flag to indicate whether the value entry control is locked.
        /// </summary>
        public bool IsValueEntryLocked => AvailableControls.HasFlag(ModelControls.LockValueEntry);

        /// <summary>
        /// Gets or sets the available ui parameters entries.
        /// </summary>
        public ObservableCollection<UiParameterEntry> UiParameterCollection
        {
            // Created once in the constructor and cleared in place after that, so the instance
            // ChangeMonitor watches stays the same.
            get => _uiParameterCollection;
            set
            {
                OnPropertyChanging();
                if (Equals(_uiParameterCollection, value)) return;
                _uiParameterCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The ui parameter entry currently being edited.
        /// </summary>
        public UiParameterEntry CurrentUiParameterEntry
        {
            get => _currentUiParameterEntry;
            set
            {
                // Holds a reference to the entry in the collection; PerformEdit writes into that
                // same object.
                if (Equals(_currentUiParameterEntry, value)) return;
                OnPropertyChanging();
                _currentUiParameterEntry = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores the currently selected element for the current ui parameter.
        /// </summary>
        public ViewDiagramNode CurrentUiParameterElement
        {
            get => _currentUiParameterElement;
            set
            {
                if (Equals(_currentUiParameterElement, value)) return;
                OnPropertyChanging();
                _currentUiParameterElement = value;
                OnPropertyChanged();
                // Tells the add command to re-check whether it can execute.
                AddUiParameterCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Stores the current ui parameter value.
        /// </summary>
        public string CurrentUiParameterValue
        {
            get => _currentUiParameterValue;
            set
            {
                // Ordinal compare, so null assigned over null, or identical text, raises no
                // notifications and skips the command re-query.
                if (string.Equals(_currentUiParameterValue, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _currentUiParameterValue = value;
                OnPropertyChanged();
                AddUiParameterCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available elements.
        /// </summary>
        public IEnumerable<ViewDiagramNode> AvailableElements
        {
            // May hold a deferred LINQ query from an OnSelectAction; the Equals check compares
            // references, so a new query object always counts as a change.
            get => _availableElements;
            set
            {
                OnPropertyChanging();
                if (Equals(_availableElements, value)) return;
                _availableElements = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a filtered collection of view elements. The are used to populate the view elements based on 
        /// the currently selected action and instruction.
        /// </summary>
        public List<ViewDiagramNode> AvailableParameterElements
        {
            get
            {
                // Example: with instruction "Colors" and a DisplayPanel selected, only its
                // non-list nested DisplayItem nodes are returned; with no element selected the
                // result is an empty list; for any other instruction, or with no action or
                // instruction selected, all available elements are returned.
                return SelectedAction != null && SelectedInstruction != null && SelectedInstruction.InstructionName == "Colors"
                    ? SelectedElement?.NestedNodes.OfType<ViewElementDiagramNode>().Where(o => o.ViewElement.IsAny(GetViewElementBasedOnName("DisplayItem")) && !o.IsList).OfType<ViewDiagramNode>().ToList() ?? new List<ViewDiagramNode>()
                    : AllAvailableElements.ToList();
            }
        }

        /// <summary>
        /// Gets or sets the collection of items used to populate the filter box control.
        /// </summary>
        public List<string> AvailableFilterBoxItems
        {
            get => _availableFilterBoxItems;
            set
            {
                OnPropertyChanging();
                if (Equals(_availableFilterBoxItems, value)) return;
                _availableFilterBoxItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the collection of items used to populate the value box and value chooser control.
        /// </summary>
        public List<string> AvailableValueChooserItems
        {
            get => _availableValueChooserItems;
            set
            {
                OnPropertyChanging();
                if (Equals(_availableValueChooserItems, value)) return;
                _availableValueChooserItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the additional property value collection.
        /// </summary>
        public List<string> AdditionalPropertyValueChooserItems
        {
            get => _additionalPropertyValueChooserItems;
            set
            {
                OnPropertyChanging();
                if (Equals(_additionalPropertyValueChooserItems, value)) return;
                _additionalPropertyValueChooserItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the additional property label.
        /// </summary>
        public string AdditionalPropertyLabel
        {
            get => _additionalPropertyLabel;
            set
            {
                if (string.Equals(_additionalPropertyLabel, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _additionalPropertyLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected additional property value.
        /// </summary>
        public string SelectedAdditionalPropertyValue
        {
            get => _selectedAdditionalPropertyValue;
            set
            {
                if (string.Equals(_selectedAdditionalPropertyValue, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _selectedAdditionalPropertyValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the additional property name.
        /// </summary>
        public string AdditionalPropertyName
        {
            get => _additionalPropertyName;
            set
            {
                if (string.Equals(_additionalPropertyName, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _additionalPropertyName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets all of the event names.
        /// </summary>
        public List<string> AllEvents
        {
            get
            {
                // Created on the first read; later reads return the same list instance, which the
                // EventPath filter reads without changing it.
                return _allEvents ?? (_allEvents = new List<string>
                {
                    "change",
                    "click",
                    "load",
                    "reset",
                    "save",
                    "submit",
                    "remove",
                    "drop",
                    "nodedrop",
                }.ToSortedList());
            }
        }

        /// <summary>
        /// Gets or sets the ui parameter expression text.
        /// </summary>
        public string UiParametersExpressionText
        {
            get => _uiParametersExpressionText;
            set
            {
                if (string.Equals(_uiParametersExpressionText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _uiParametersExpressionText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected event.
        /// </summary>
        public string SelectedEvent
        {
            get => _selectedEvent;
            set
            {
                if (string.Equals(_selectedEvent, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();

                _selectedEvent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        public string SelectedValue
        {
            get => _selectedValue;
            set
            {
                if (string.Equals(_selectedValue, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _selectedValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected element.
        /// </summary>
        public ViewDiagramNode SelectedElement
        {
            // AvailableParameterElements depends on this value for the "Colors" instruction, so
            // its change notifications are raised together with this property's own.
            get => _selectedElement;
            set
            {
                if (Equals(_selectedElement, value)) return;
                OnPropertyChanging(nameof(AvailableParameterElements));
                OnPropertyChanging();
                _selectedElement = value;
                OnPropertyChanged(nameof(AvailableParameterElements));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the value text.
        /// </summary>
        public string ValueText
        {
            get => _valueText;
            set
            {
                if (string.Equals(_valueText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _valueText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the label for the value text entry.
        /// </summary>
        public string ValueEntryLabel
        {
            get => _valueEntryLabel;
            set
            {
                if (string.Equals(_valueEntryLabel, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _valueEntryLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the label for the value box control.
        /// </summary>
        public string ValueBoxLabel
        {
            get => _valueBoxLabel;
            set
            {
                if (string.Equals(_valueBoxLabel, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _valueBoxLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the target element id suffix.
        /// </summary>
        public string TargetElementIdSuffixText
        {
            get => _targetElementIdSuffixText;
            set
            {
                if (string.Equals(_targetElementIdSuffixText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _targetElementIdSuffixText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the label for the filter box control.
        /// </summary>
        public string FilterBoxLabel
        {
            get => _filterBoxLabel;
            set
            {
                if (string.Equals(_filterBoxLabel, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _filterBoxLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the controls available for the selected instruction.
        /// </summary>
        private ModelControls AvailableControls
        {
            // Private because the view binds to the derived Show* flags and IsValueEntryLocked,
            // not to the raw bits.
            get => _availableControls;
            set
            {
                // Enum equality on the whole bit set, so assigning the same combination again
                // raises nothing.
                if (_availableControls == value) return;

                // All nine derived flags are computed from these bits with no backing field, so
                // each must be announced here; otherwise bound controls would keep showing the
                // previous instruction's layout.
                OnPropertyChanging(nameof(ShowValueEntry));
                OnPropertyChanging(nameof(ShowValueChooser));
                OnPropertyChanging(nameof(ShowAdditionalPropertyValueChooser));
                OnPropertyChanging(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanging(nameof(ShowUiParametersBuilder));
                OnPropertyChanging(nameof(ShowFilterBox));
                OnPropertyChanging(nameof(ShowUiParametersOption));
                OnPropertyChanging(nameof(ShowElementChooser));
                OnPropertyChanging(nameof(IsValueEntryLocked));
                OnPropertyChanging();

                _availableControls = value;

                OnPropertyChanged(nameof(ShowValueEntry));
                OnPropertyChanged(nameof(ShowValueChooser));
                OnPropertyChanged(nameof(ShowAdditionalPropertyValueChooser));
                OnPropertyChanged(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanged(nameof(ShowUiParametersBuilder));
                OnPropertyChanged(nameof(ShowFilterBox));
                OnPropertyChanged(nameof(ShowUiParametersOption));
                OnPropertyChanged(nameof(ShowElementChooser));
                OnPropertyChanged(nameof(IsValueEntryLocked));
                OnPropertyChanged();
            }
        }

        #endregion

        #endregion

        #region Construction

        /// <inheritdoc />
        public ValueInstructionEditorViewModel(IValueInstructionEditorView view)
            : base(view)
        {
            // Assigned through the property so that a collection exists before ChangeMonitor
            // starts watching it below.
            UiParameterCollection = new ObservableCollection<UiParameterEntry>();

            // Watches this one collection instance, which is why later code clears it instead of
            // replacing it.
            ChangeMonitor.MonitorCollection(UiParameterCollection);

            // Registers the eight editable values that PerformCommitChanges writes back; labels,
            // chooser lists and the add or edit scratch fields are not in this list.
            ChangeMonitor.MonitorProperties(this, new Expression<Func<ValueInstructionEditorViewModel, object>>[]
            {
                model => model.UiParametersExpressionText,
                model => model.ValueText,
                model => model.SelectedElement,
                model => model.TargetElementIdSuffixText,
                model => model.SelectedEvent,
                model => model.SelectedValue,
                model => model.AdditionalPropertyName,
                model => model.SelectedAdditionalPropertyValue
            });
        }

        /// <inheritdoc />
        public override void PerformAdd()
        {
            // A row is added only when both an element and non-empty value text were given;
            // otherwise the input is dropped without a message.
            if (CurrentUiParameterElement != null && CurrentUiParameterValue.IsNotEmpty())
            {
                UiParameterCollection.Add(new UiParameterEntry
                {
                    TargetViewDiagramNode = CurrentUiParameterElement,
                    ValueExpressionText = CurrentUiParameterValue
                });
            }

            // Runs in every case, so add mode always ends and the scratch fields are emptied for
            // the next add.
            CurrentUiParameterElement = null;
            CurrentUiParameterValue = null;
            InAddMode = false;
        }

        /// <inheritdoc />
        public override void CancelAdd()
        {
            // Same reset as PerformAdd without adding a row; UiParameterCollection is not changed.
            CurrentUiParameterElement = null;
            CurrentUiParameterValue = null;
            InAddMode = false;
        }

        /// <inheritdoc />
        public override void PerformEdit()
        {
            // Requires an element, non-empty text and a current entry; if any is missing the entry
            // keeps its old values but edit mode still ends.
            if (CurrentUiParameterElement != null && CurrentUiParameterValue.IsNotEmpty() && CurrentUiParameterEntry != null)
            {
                // Updates the existing entry object in place rather than replacing it in the
                // collection, so its position in the list is kept.
                CurrentUiParameterEntry.TargetViewDiagramNode = CurrentUiParameterElement;
                CurrentUiParameterEntry.ValueExpressionText = CurrentUiParameterValue;
            }

            // Clearing the current entry along with the scratch fields means a later edit must
            // start again through EditUiParameterCommand.
            CurrentUiParameterEntry = null;
            CurrentUiParameterElement = null;
            CurrentUiParameterValue = null;
            InEditMode = false;
        }

        /// <inheritdoc />
        public override void CancelEdit()
        {
            // The entry was never written to, because the edit form works on the Current* copies,
            // so cancelling only drops those copies.
            CurrentUiParameterEntry = null;
            CurrentUiParameterElement = null;
            CurrentUiParameterValue = null;
            InEditMode = false;
        }

        #endregion

        #region Overridden Methods

        /// <inheritdoc />
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Runs for every property notification, including those raised by this class's own
            // setters, so the checks below compare by property name.
            base.OnPropertyChanged(propertyName);

            // When the base element set changes, the selected instruction's OnSelectAction runs
            // again so AvailableElements is rebuilt from the new set; with no instruction selected
            // nothing happens.
            if (propertyName == this.GetPropertyName(model => model.AllAvailableElements))
            {
                SelectedInstruction?.OnSelectAction?.Invoke();
            }

            // Compared by name only, so it reacts to a CurrentViewElementContainer notification
            // raised on this instance; clearing the rows means no entry keeps a node chosen under
            // the earlier container.
            if (propertyName == PropertyUtil.GetNameFor<PageInstructionNodeEditorViewModel>(viewModel => viewModel.CurrentViewElementContainer))
            {
                UiParameterCollection.Clear();
            }
        }

        /// <inheritdoc />
        protected override void OnInstructionActionChanged()
        {
            // Resets the saved values when the action or instruction changes; AvailableControls,
            // most labels and AvailableElements are left for the next OnSelectAction to set.
            SelectedEvent = null;
            SelectedElement = null;
            UiParameterCollection.Clear();
            // Reset to an empty string, while the other text fields here are reset to null.
            ValueText = string.Empty;
            SelectedValue = null;
            UiParametersExpressionText = null;
            TargetElementIdSuffixText = null;
            AdditionalPropertyName = null;
            AdditionalPropertyLabel = null;
            AdditionalPropertyValueChooserItems = null;
            SelectedAdditionalPropertyValue = null;
        }

        /// <inheritdoc />
        protected override void ConfigureCommands()
        {
            // The base commands are set up first; the three row commands below are added after
            // them.
            base.ConfigureCommands();

            AddUiParameterCommand = new DelegateCommand(() =>
            {
                // The flag is set before the toggle call, so ToggleAddModeAction receives true and
                // the command's can-execute turns false.
                InAddMode = true;

                ToggleAddModeAction(InAddMode);
            }, () => !InAddMode && !InEditMode);

            // The parameter must be a non-null entry, since its fields are read at once; the
            // entry's element and text are copied into the Current* scratch fields for editing.
            EditUiParameterCommand = new DelegateCommand<UiParameterEntry>(o =>
            {
                InEditMode = true;
                CurrentUiParameterEntry = o;
                CurrentUiParameterElement = o.TargetViewDiagramNode;
                CurrentUiParameterValue = o.ValueExpressionText;

                ToggleEditModeAction(InEditMode);
            }, o => !InAddMode && !InEditMode);

            DeleteTargetElementCommand = new DelegateCommand<UiParameterEntry>(o =>
            {
                // Removes by reference; an entry not in the collection leaves it unchanged.
                UiParameterCollection.Remove(o);
            }, o => !InAddMode && !InEditMode);
        }

        /// <inheritdoc />
        protected override void PerformCommitChanges()
        {
            // Action, instruction and target id are always overwritten, even when nothing is
            // selected.
            PageInstructionNode.Action = SelectedAction.IfNotNull(p => p.ActionName);

            PageInstructionNode.Instruction = SelectedInstruction.IfNotNull(p => p.InstructionName);

            PageInstructionNode.TargetElementId = SelectedElement.IfNotNull(p => p.Id);

            PageInstructionNode.EventName = SelectedEvent;

            // At most one value source is written, and ValueEntry wins if both bits are set; when
            // neither shows (for example "Link", or ShowOptions false), ValueExpression is left
            // unchanged.
            if (ShowValueEntry)
            {
                PageInstructionNode.ValueExpression = DiagramContext.ParseExpression(ValueText);
            }
            else if (ShowValueChooser)
            {
                PageInstructionNode.ValueExpression = DiagramContext.ParseExpression(SelectedValue);
            }

            // Only instructions using AdditionalPropertyValueChooser (here SwitchMask) write these
            // two fields; for others, earlier values on the node remain.
            if (ShowAdditionalPropertyValueChooser)
            {
                PageInstructionNode.AdditionalPropertyName = AdditionalPropertyName;
                PageInstructionNode.AdditionalPropertyValue = SelectedAdditionalPropertyValue;
            }

            // Parsed on every commit, whatever controls are visible, so text left in a hidden
            // field is still saved.
            PageInstructionNode.UiParametersExpression = DiagramContext.ParseExpression(UiParametersExpressionText);


            PageInstructionNode.TargetElementIdSuffixExpression = DiagramContext.ParseExpression(TargetElementIdSuffixText);


            // The node's list is rebuilt from scratch each commit, so rows removed in the editor
            // disappear from the node.
            PageInstructionNode.UiParametersCollection = new List<PageInstructionNodeElementExpression>();
            foreach (var item in UiParameterCollection)
            {
                // Incomplete rows are skipped; for example, a row loaded with a TargetElementId
                // that matches no available element has a null node and is dropped here.
                if (item.ValueExpressionText.IsNotEmpty() && item.TargetViewDiagramNode != null)
                {
                    PageInstructionNode.UiParametersCollection.Add(new PageInstructionNodeElementExpression
                    {
                        TargetElementId = item.TargetViewDiagramNode.IfNotNull(n => n.Id),
                        ValueExpression = DiagramContext.ParseExpression(item.ValueExpressionText)
                    });
                }
            }
        }

        /// <inheritdoc />
        protected override void InitializeNodeEditorViewModel()
        {
            // With no node, every editor field keeps its current value.
            if (PageInstructionNode != null)
            {
                // The action is selected before AvailableInstructions is read, and the instruction
                // is looked up only when that list is not null; a missing name leaves the
                // selection null.
                SelectedAction = AvailableActions.FirstOrDefault(o => o.ActionName == PageInstructionNode.Action);

                if (AvailableInstructions != null)
                {
                    SelectedInstruction = AvailableInstructions.FirstOrDefault(o => o.InstructionName == PageInstructionNode.Instruction);
                }

                // An empty or missing saved event name leaves SelectedEvent unchanged instead of
                // clearing it.
                if (PageInstructionNode.EventName.IsNotEmpty())
                {
                    SelectedEvent = PageInstructionNode.EventName;
                }

                if (PageInstructionNode.TargetElementId != null)
                {
                    // Null if the saved id matches no available element.
                    SelectedElement = AllAvailableElements.FirstOrDefault(o => o.Id == PageInstructionNode.TargetElementId);
                }

                // Rows are appended, not replacing existing ones; each element is looked up by id
                // and may be null, and such rows are dropped at the next commit.
                if (PageInstructionNode.UiParametersCollection.IsNotEmpty())
                {
                    foreach (var item in PageInstructionNode.UiParametersCollection)
                    {
                        UiParameterCollection.Add(new UiParameterEntry
                        {
                            TargetViewDiagramNode = AllAvailableElements.FirstOrDefault(node => node.Id == item.TargetElementId),
                            ValueExpressionText = Convert.ToString(item.ValueExpression)
                        });
                    }
                }

                // Uses the same Show* tests as PerformCommitChanges, so it loads whichever of
                // ValueText or SelectedValue the selected instruction's AvailableControls and
                // ShowOptions make visible at this point.
                if (ShowValueEntry)
                {
                    ValueText = Convert.ToString(PageInstructionNode.ValueExpression);
                }
                else if (ShowValueChooser)
                {
                    SelectedValue = Convert.ToString(PageInstructionNode.ValueExpression);
                }

                // Loaded only when the additional property chooser is visible, which matches the
                // condition under which the commit writes these fields.
                if (ShowAdditionalPropertyValueChooser)
                {
                    SelectedAdditionalPropertyValue = PageInstructionNode.AdditionalPropertyValue;
                    AdditionalPropertyName = PageInstructionNode.AdditionalPropertyName;
                }

                // Loaded unconditionally, matching the unconditional parse of these two texts on
                // commit.
                UiParametersExpressionText = Convert.ToString(PageInstructionNode.UiParametersExpression);

                TargetElementIdSuffixText = Convert.ToString(PageInstructionNode.TargetElementIdSuffixExpression);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Looks up a view element definition by name through the shared
        /// ViewElementDefinitionService instance; called from the instruction filters, once per
        /// node each time a deferred filter runs.
        /// </summary>
        private IViewElementDefinition GetViewElementBasedOnName(string elementName)
        {
            return ViewElementDefinitionService.Current.FindByName(elementName);
        }

        #endregion

        /// <summary>
        /// Each member is a distinct bit, so instructions combine them with | and the Show*
        /// properties test them with HasFlag; for example Status is ElementChooser(8) |
        /// TargetElementsCollection(32) | TargetElementId(64) = 104.
        /// </summary>
        [Flags]
        private enum ModelControls
        {
            ValueEntry = 1 << 0,
            FilterBox = 1 << 1,
            AdditionalPropertyParameters = 1 << 2,
            ElementChooser = 1 << 3,
            /// <summary>
            /// Has no Show* flag of its own; it only feeds IsValueEntryLocked.
            /// </summary>
            LockValueEntry = 1 << 4,
            TargetElementsCollection = 1 << 5,
            TargetElementId = 1 << 6,
            ValueChooser = 1 << 7,
            /// <summary>
            /// The highest bit, value 256; only SwitchMask sets it.
            /// </summary>
            AdditionalPropertyValueChooser = 1 << 8,
        }
    }
}
