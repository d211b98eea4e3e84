/*
 * Edits a page instruction node that shows, hides, locks, unlocks or sets the opacity of target
 * view elements. A fixed action list carries selection callbacks that set a flag value, and that
 * value decides which input control is shown and how the instruction field is labeled.
 * InitializeNodeEditorViewModel loads state from PageInstructionNode. The editable properties and
 * the target collection are registered with ChangeMonitor, and PerformCommitChanges writes them
 * back. Targets are picked in an add mode that AddTargetElementCommand enters and that PerformAdd
 * or CancelAdd ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Each value is its own bit, so values could combine, but every action callback assigns
    /// exactly one of them.
    /// </summary>
    [Flags]
    enum eAvailableControls
    {
        InstructionChooser = 1,
        OpacityControl = 2
    }
    
    public class DisplayInstructionEditorViewModel : PageInstructionEditorViewModelBase,
        IDisplayInstructionEditorViewModel
    {
        /// <summary>
        /// The target collection is created before it is handed to ChangeMonitor, and
        /// InstructionText and Opacity are registered so that edits to them are tracked.
        /// </summary>
        public DisplayInstructionEditorViewModel(IDisplayInstructionEditorView view) : base(view)
        {
            SelectedTargetElements = new ObservableCollection<ViewDiagramNode>();
            ChangeMonitor.MonitorCollection(SelectedTargetElements);
            ChangeMonitor.MonitorProperties(
                this,
                t => t.InstructionText,
                t => t.Opacity);
        }

        public DelegateCommand AddTargetElementCommand { get; set; }
        public DelegateCommand<ViewDiagramNode> DeleteTargetElementCommand { get; set; }

        private List<PageInstructionActionDetail> _availableActions;
        /// <summary>
        /// The list is built on first read and cached, so later reads return the same detail
        /// objects. InitializeNodeEditorViewModel matches a stored action name against them by
        /// ActionName.
        /// </summary>
        public override List<PageInstructionActionDetail> AvailableActions
        {
            get
            {
                return _availableActions ?? (_availableActions = new List<PageInstructionActionDetail>
                {
                    new PageInstructionActionDetail("Show")
                    {
                        // Show and Hide offer animation names, Lock and Unlock offer field types,
                        // and each action gets its own new list from the helper.
                        AutoCompleteInstructions = getAnimations(),
                        OnSelectAction=() =>
                        {
                            InstructionLabel = "Transition";
                            AvailableControls = eAvailableControls.InstructionChooser;
                        }
                    },
                    new PageInstructionActionDetail("Hide")
                    {
                        AutoCompleteInstructions = getAnimations(),
                        OnSelectAction=() =>
                        {
                            InstructionLabel = "Transition";
                            AvailableControls = eAvailableControls.InstructionChooser;
                        }
                    },
                    new PageInstructionActionDetail("Lock")
                    {
                        AutoCompleteInstructions = getFieldTypes(),
                        OnSelectAction=() =>
                        {
                            InstructionLabel = "Field Type";
                            AvailableControls = eAvailableControls.InstructionChooser;
                        }
                    },
                    new PageInstructionActionDetail("Unlock")
                    {
                        AutoCompleteInstructions = getFieldTypes(),
                        OnSelectAction=() =>
                        {
                            InstructionLabel = "Field Type";
                            AvailableControls = eAvailableControls.InstructionChooser;
                        }
                    },
                    new PageInstructionActionDetail("Opacity")
                    {
                        OnSelectAction=() =>
                        {
                            // This callback does not touch InstructionLabel, so the label set by a
                            // previously chosen action stays as it was.
                            AvailableControls = eAvailableControls.OpacityControl;
                        }
                    }
                });
            }
        }

        public string InstructionText
        {
            get { return _instructionText; }
            set
            {
                // An ordinal comparison with the current value skips both notifications when
                // nothing changes, and the same guard appears in the other setters.
                if (string.Equals(_instructionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging();
                _instructionText = value;
                OnPropertyChanged();
            }
        }

        private string _instructionText;

        /// <summary>
        /// This follows the selected action and is null when no action is selected. The
        /// OnPropertyChanged override raises its notification.
        /// </summary>
        public List<string> AutoCompleteInstructions
        {
            get
            {
                return SelectedAction?.AutoCompleteInstructions;
            }
        }

        /// <summary>
        /// This chains derived notifications. A change to SelectedAction or SelectedInstruction
        /// also raises AutoCompleteInstructions and AvailableTargetElements. The nested calls come
        /// back into this method with names that match none of the checks, so they do not recurse
        /// further.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if ((propertyName == this.GetPropertyName(t => t.SelectedAction)) ||
                (propertyName == this.GetPropertyName(t => t.SelectedInstruction)))
            {
                OnPropertyChanged(() => AutoCompleteInstructions);
                OnPropertyChanged(() => AvailableTargetElements);
            }

            if (propertyName == this.GetPropertyName(t => t.AllAvailableElements))
                OnPropertyChanged(() => AvailableTargetElements);

            // The property name is taken from PageInstructionNodeEditorViewModel. Whenever that
            // name is reported, the chosen targets are emptied.
            if (propertyName == PropertyUtil.GetNameFor<PageInstructionNodeEditorViewModel>(t =>
                    t.CurrentViewElementContainer))
            {
                SelectedTargetElements.Clear();
            }
        }

        public string InstructionLabel
        {
            // The getter returns "Instruction" until a Show, Hide, Lock or Unlock callback sets a
            // label.
            get { return _instructionLabel ?? "Instruction"; }
            set
            {
                if (string.Equals(_instructionLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging();
                _instructionLabel = value;
                OnPropertyChanged();
            }
        }

        private string _instructionLabel;

        /// <summary>
        /// The getter keeps only ViewElementDiagramNode entries and builds a new list on every
        /// read.
        /// </summary>
        public List<ViewElementDiagramNode> AvailableTargetElements
        {
            get { return AllAvailableElements.OfType<ViewElementDiagramNode>().ToList(); }
        }

        public ObservableCollection<ViewDiagramNode> SelectedTargetElements { get; }

        public bool InAddMode
        {
            get { return _inAddMode; }
            set
            {
                if (_inAddMode == value) return;
                OnPropertyChanging();
                _inAddMode = value;
                OnPropertyChanged();
            }
        }

        private bool _inAddMode;

        /// <summary>
        /// A pending element is moved into the selection and then cleared. Add mode ends in every
        /// case, even when nothing was picked.
        /// </summary>
        public override void PerformAdd()
        {
            if (TargetViewElementToAdd != null)
            {
                SelectedTargetElements.Add(TargetViewElementToAdd);
                TargetViewElementToAdd = null;
            }

            InAddMode = false;
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // The command sets add mode first and then passes the new state, which is always true
            // here, to ToggleAddModeAction.
            AddTargetElementCommand = new DelegateCommand(() =>
            {
                InAddMode = true;
                ToggleAddModeAction(InAddMode);
            });

            // Deleting is allowed only when not in add mode, and the command checks this through
            // its can-execute predicate.
            DeleteTargetElementCommand = new DelegateCommand<ViewDiagramNode>(o => { SelectedTargetElements.Remove(o); },
                o => !InAddMode);
        }

        protected override void PerformCommitChanges()
        {
            // The selected action is stored by its name, or as null when no action is selected.
            PageInstructionNode.Action = SelectedAction == null ? null : SelectedAction.ActionName;
            PageInstructionNode.Instruction = InstructionText;
            
            // Opacity is kept as text and parsed only here with the current culture's number
            // format; an empty, null or unparseable string stores no opacity.
            double parsedOpacity;
            PageInstructionNode.Opacity = double.TryParse(Opacity, out parsedOpacity) ? parsedOpacity : null;

            // Targets are saved only by their Id values.
            PageInstructionNode.TargetElementIds = SelectedTargetElements.Select(node => node.Id).ToList();
        }

        public ViewDiagramNode TargetViewElementToAdd
        {
            get
            {
                return _targetViewElementToAdd;
            }
            set
            {
                if (Equals(_targetViewElementToAdd, value))
                    return;
                OnPropertyChanging();
                _targetViewElementToAdd = value;
                OnPropertyChanged();
            }
        }

        private ViewDiagramNode _targetViewElementToAdd;

        /// <summary>
        /// Both values are computed from the flags, and the AvailableControls setter raises their
        /// notifications.
        /// </summary>
        public bool ShowInstructionChooser => AvailableControls.HasFlag(eAvailableControls.InstructionChooser);
        public bool ShowOpacityControl => AvailableControls.HasFlag(eAvailableControls.OpacityControl);

        /// <summary>
        /// Selecting a different action clears both entry values, so text meant for the previous
        /// action is not committed with the new one.
        /// </summary>
        protected override void OnInstructionActionChanged()
        {
            // wipe-out default instruction/opacity control
            Opacity = null;
            InstructionText = null;
        }

        /// <summary>
        /// This method loads nothing when there is no node.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            if (PageInstructionNode == null)
                return;

            SelectedAction = AvailableActions.FirstOrDefault(o => o.ActionName == PageInstructionNode.Action);
            // Convert.ToString turns a null opacity into an empty string, which the commit parses
            // back to null. A value of 0.5 becomes text in the current culture and parses back
            // with that same culture.
            Opacity = Convert.ToString(PageInstructionNode.Opacity);
            InstructionText = PageInstructionNode.Instruction;

            // Stored Ids with no matching element are dropped, and the added elements follow the
            // order of AllAvailableElements, not the stored order.
            if (PageInstructionNode.TargetElementIds != null)
            {
                SelectedTargetElements.AddRange(
                    AllAvailableElements.Where(c => PageInstructionNode.TargetElementIds.Contains(c.Id)));
            }
        }

        public string Opacity
        {
            get { return _opacity; }
            set
            {
                if (string.Equals(_opacity, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging();
                _opacity = value;
                OnPropertyChanged();
            }
        }

        private string _opacity;

        /// <summary>
        /// The setter raises the changing and changed notifications for both visibility properties
        /// around the update, so bindings to them refresh together.
        /// </summary>
        private eAvailableControls AvailableControls
        {
            get { return _availableControls; }
            set
            {
                if (_availableControls == value)
                    return;
                OnPropertyChanging(() => ShowInstructionChooser);
                OnPropertyChanging(() => ShowOpacityControl);
                OnPropertyChanging();
                _availableControls = value;
                OnPropertyChanged(() => ShowInstructionChooser);
                OnPropertyChanged(() => ShowOpacityControl);                        
                OnPropertyChanged();
            }
        }

        private eAvailableControls _availableControls;

        /// <summary>
        /// This discards the pending element and leaves add mode without changing the current
        /// selection.
        /// </summary>
        public override void CancelAdd()
        {
            TargetViewElementToAdd = null;
            InAddMode = false;
        }

        /// <summary>
        /// Each call returns a new list in this fixed order.
        /// </summary>
        private static List<string> getAnimations()
        {
            return new List<string> {"Default", "Slide", "SlideLeft", "SlideRight", "Fade"};
        }

        /// <summary>
        /// The field type names are returned in the order given by ToSortedList.
        /// </summary>
        private static List<string> getFieldTypes()
        {
            return new List<string>
            {
                "switchbox", "radio", "selectbox", "tab", "textbox", "calculator", "calendar"
            }.ToSortedList();
        }
    }
}
