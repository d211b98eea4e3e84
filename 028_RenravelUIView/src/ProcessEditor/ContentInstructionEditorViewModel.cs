/*
 * Backs the editor for a content page instruction. It offers a fixed catalog of actions and the
 * instructions each allows, narrows the selectable view elements by the chosen action and
 * instruction, and holds a container selection and two expression texts.
 * InitializeNodeEditorViewModel copies values from PageInstructionNode into these properties.
 * PerformCommitChanges writes them back, parsing the texts through DiagramContext. The
 * OnPropertyChanged override re-raises notifications for derived properties whenever their inputs
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ProcessEditor
{
    public class ContentInstructionEditorViewModel : PageInstructionEditorViewModelBase, IContentInstructionEditorViewModel
    {
        #region Fields

        /// <summary>
        /// Cache for AvailableActions; it stays null until the first read builds the list.
        /// </summary>
        private List<PageInstructionActionDetail> _availableActions;
        private ViewDiagramNode               _selectedContainer;
        private string                        _viewElementListExpressionText;
        private string                        _targetElementIdSuffixText;

        #endregion

        #region Properties

        public override List<PageInstructionActionDetail> AvailableActions
        {
            // Builds the catalog on first access and returns that same list instance on every
            // later read.
            get { return _availableActions ?? (_availableActions = CreateAvailableActions()); }
        }

        /// <summary>
        /// Recomputed on every read, so each get returns a new list. Listeners learn of changes
        /// through the notifications raised in OnPropertyChanged.
        /// </summary>
        public List<ViewDiagramNode> AvailableContainerViewElementNodes
        {
            get 
            {
                if (SelectedAction != null)
                {
                    // Replace with the Element instruction, or Remove with any instruction, may
                    // target any element, not only containers. For example, Replace with Content
                    // falls through to the container-only filter below.
                    if ((SelectedAction.ActionName == "Replace" && SelectedInstruction != null && SelectedInstruction.InstructionName == "Element") || 
                         SelectedAction.ActionName == "Remove")
                    {
                        return AllAvailableElements.ToList();
                    }
                }

                // This default case also applies when no action is selected. It keeps only view
                // element nodes whose IsContainer is true, then casts them back so the list type
                // matches the branch above.
                return AllAvailableElements
                        .OfType<ViewElementDiagramNode>()
                        .Where(node => node.IsContainer)
                        .Cast<ViewDiagramNode>()
                        .ToList();
            }
        }

        public ViewDiagramNode SelectedContainer
        {
            get
            {
                return _selectedContainer;
            }
            set
            {
                // Skips the change events when the same node is assigned again, so reassigning an
                // unchanged value raises no notifications.
                if (Equals(_selectedContainer, value))
                    return;

                OnPropertyChanging("SelectedContainer");
                _selectedContainer = value;
                OnPropertyChanged("SelectedContainer");
            }
        }

        public string ViewElementListExpressionText
        {
            get
            {
                return _viewElementListExpressionText;
            }
            set
            {
                // Uses an ordinal comparison, so a change in letter case counts as a new value,
                // while null assigned over null is ignored.
                if (String.Equals(_viewElementListExpressionText, value, StringComparison.Ordinal))
                    return;

                OnPropertyChanging("ViewElementListExpressionText");
                _viewElementListExpressionText = value;
                OnPropertyChanged("ViewElementListExpressionText");
            }
        }

        public string ContainerLabel
        {
            get { return "Container"; }
        }

        public bool DisplayViewElementList
        {
            // True as soon as any action is selected; no instruction is required.
            get { return SelectedAction != null; }
        }

        public string ViewElementsListLabel
        {
            get { return "View Elements"; }
        }

         public string TargetElementIdSuffixText
        {
            get
            {
                return _targetElementIdSuffixText;
            }
            set
            {
                if (String.Equals(_targetElementIdSuffixText, value, StringComparison.Ordinal))
                    return;

                OnPropertyChanging("TargetElementIdSuffixText");
                _targetElementIdSuffixText = value;
                OnPropertyChanged("TargetElementIdSuffixText");
            }
        }

        #endregion

        #region ctor

        public ContentInstructionEditorViewModel(IContentInstructionEditorView view)
            : base(view)
        {
            // Registers the three properties owned by this editor with ChangeMonitor; action and
            // instruction are not listed here.
            ChangeMonitor.MonitorProperties<ContentInstructionEditorViewModel>(this,
                                                                               model => model.SelectedContainer,
                                                                               model => model.ViewElementListExpressionText,
                                                                               model => model.TargetElementIdSuffixText);
        }

        #endregion

        #region Methods

        public override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // A change of action or instruction alters which elements
            // AvailableContainerViewElementNodes returns and whether the list is shown, so their
            // notifications are re-raised. The nested calls pass through this override again but
            // match neither condition, so they do not recurse further.
            if (propertyName == this.GetPropertyName(model => model.SelectedAction) ||
                propertyName == this.GetPropertyName(model => model.SelectedInstruction))
            {
                OnPropertyChanged("ViewElementsListLabel");
                OnPropertyChanged("DisplayViewElementList");
                OnPropertyChanged("AvailableContainerViewElementNodes");
            }

            // A new element set changes the candidates, so the filtered container list is
            // announced again.
            if (propertyName == this.GetPropertyName(model => model.AllAvailableElements))
            {
                OnPropertyChanged("AvailableContainerViewElementNodes");
            }

        }


        protected override void PerformCommitChanges()
        {
            // Null selections are stored as null names. Both expression texts go through
            // DiagramContext.ParseExpression, so their parsed form, not the raw text, is stored on
            // the node.
            PageInstructionNode.Action                        = SelectedAction               == null ? null : SelectedAction.ActionName;
            PageInstructionNode.Instruction                   = SelectedInstruction          == null ? null : SelectedInstruction.InstructionName;
            PageInstructionNode.ContainerElementId            = SelectedContainer            == null ? null : SelectedContainer.Id;
            PageInstructionNode.ViewElementsExpression        = DiagramContext.ParseExpression(ViewElementListExpressionText);
            PageInstructionNode.TargetElementIdSuffixExpression = DiagramContext.ParseExpression(TargetElementIdSuffixText);
        }


        protected override void OnInstructionActionChanged()
        {
            // Clears the container and both expressions so that values chosen under the previous
            // action or instruction are not carried over.
            SelectedContainer = null;
            ViewElementListExpressionText = null;
            TargetElementIdSuffixText = null;
        }


        protected override void InitializeNodeEditorViewModel()
        {
            // Order matters: action and instruction are restored first because the container
            // lookup below searches AvailableContainerViewElementNodes, which is filtered by both.
            // If a Remove target that is not a container were looked up before the action was set,
            // only containers would be searched and the target would not be found.
            SelectedAction = AvailableActions.FirstOrDefault(o => PageInstructionNode != null && o.ActionName == PageInstructionNode.Action);
            // When AvailableInstructions is null, the instruction selection is left unchanged.
            if (AvailableInstructions != null) SelectedInstruction = AvailableInstructions.FirstOrDefault(o => PageInstructionNode != null && o.InstructionName == PageInstructionNode.Instruction);
            SelectedContainer = AvailableContainerViewElementNodes.FirstOrDefault(o => PageInstructionNode != null && o.Id == PageInstructionNode.ContainerElementId);
            ViewElementListExpressionText = Convert.ToString(PageInstructionNode.ViewElementsExpression);
            TargetElementIdSuffixText     = Convert.ToString(PageInstructionNode.TargetElementIdSuffixExpression);
        }

        private List<PageInstructionActionDetail> CreateAvailableActions()
        {
            // Four fixed actions, each with the instructions it allows: Append offers Content and
            // Page, Prepend and Remove offer only Content, and Replace offers Content and Element.
            return new List<PageInstructionActionDetail> 
            {
                new PageInstructionActionDetail("Append") 
                { 
                    Instructions = new List<PageInstructionDetail> { new PageInstructionDetail("Content"), new PageInstructionDetail("Page") }
                }, 
                new PageInstructionActionDetail("Prepend") 
                { 
                    Instructions = new List<PageInstructionDetail> { new PageInstructionDetail("Content") }
                }, 
                new PageInstructionActionDetail("Replace") 
                { 
                    Instructions = new List<PageInstructionDetail> { new PageInstructionDetail("Content"), new PageInstructionDetail("Element") }
                }, 
                new PageInstructionActionDetail("Remove") 
                { 
                    Instructions = new List<PageInstructionDetail> { new PageInstructionDetail("Content") }
                }
            };
        }

        #endregion

    }
}
