/*
 * Models a page-instruction step on a process diagram. Its properties hold the settings for
 * content, display, download, navigate, notification or value instructions, and DefaultNodeText
 * builds a caption from whichever of those settings apply. Every property setter returns early
 * when the new value equals the old one; otherwise it stores the value and raises change
 * notifications. Setters whose value feeds a caption also raise DefaultNodeText so bound text
 * refreshes. DefaultNodeText finds the type definition through the view element's Id and hands off
 * to one of the Get...Text builders, which read Action, Instruction, Context and the target ids.
 * Those builders turn target ids into element names through GetViewDiagramNode, which searches
 * either a parent context view definition or the view container that owns the process definition.
 */
namespace MiriRa.Process
{
    using System;
    using System.Windows;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Expression;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using View;

    /// <summary>
    /// Type that represents a page instruction node.
    /// </summary>
    public sealed class PageInstructionNode : NestableNode
    {
        #region Private members

        /// <summary>
        /// Context, Action and Instruction are free strings that the caption builders below compare
        /// ordinally against literal values such as "Append", "CloseView" or "Setting". A Context
        /// equal to CONTEXT_PARENT adds " (in Parent)" to captions.
        /// </summary>
        private string _context;
        private string _action;
        private string _instruction;
        private Identifier _containerElementId;
        private IExpression _viewElementsExpression;
        private IViewElementDefinition _pageInstructionViewElement;
        /// <summary>
        /// Display instructions may target several elements. Only the first is named in the
        /// caption, and the rest are summarised.
        /// </summary>
        private List<Identifier> _targetElementIds;
        private IExpression _localeExpression;
        private IExpression _themeExpression;
        private Identifier _viewDefinitionId;
        private IExpression _uiParametersExpression;
        private double? _opacity;
        /// <summary>
        /// Single target used by value instructions. GetValueText finds its name through the same
        /// lookup as the container and display targets.
        /// </summary>
        private Identifier _targetElementId;
        private IExpression _valueExpression;
        private string _additionalPropertyName;
        private string _additionalPropertyValue;
        private IExpression _filesExpression;
        private string _eventName;
        private IExpression _notificationTitle;
        private string _notificationIconId;
        private string _notificationIconName;
        private IExpression _notificationMessage;
        private IExpression _notificationDuration;
        /// <summary>
        /// Per-element values for a "Values" instruction. HasEmptyValue inspects each item's
        /// ValueExpression.
        /// </summary>
        private List<PageInstructionNodeElementExpression> _uiParametersCollection;
        /// <summary>
        /// When set, target ids are looked up in this view definition instead of in the container
        /// that owns the process definition.
        /// </summary>
        private Identifier _parentContextViewDefinitionId;
        private IExpression _targetElementIdSuffixExpression;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the default size of a new instance.
        /// </summary>
        public override Size DefaultSize
        {
            get { return NodeSizes.DefaultRectangularShapeSize; }
        }

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>
        /// The name of the type.
        /// </value>
        public override string FriendlyName
        {
            get { return "Page Instruction"; }

        }

        /// <summary>
        /// The Default Node Text
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                // TypeDefinition is recomputed on each read, so the caption follows whatever the
                // service currently returns for the view element's Id. With no view element the
                // generic name is used.
                if (TypeDefinition == null) return FriendlyName;
                switch (TypeDefinition.FriendlyName)
                {
                    // The switch matches the type definition's FriendlyName exactly and
                    // case-sensitively. Any name not listed falls to the default FriendlyName
                    // caption.
                    case "ContentInstruction":
                        return GetContentText();
                    case "DisplayInstruction":
                        return GetDisplayText();
                    case "DownloadInstruction":
                        return "Download Files";
                    case "NavigateInstruction":
                        return GetNavigateText();
                    case "NotificationInstruction":
                        return "Show Notification";
                    case "ValueInstruction":
                        return GetValueText();
                    default: return FriendlyName;
                }
            }
        }

        /// <summary>
        /// The context to be used with the Page Instruction.
        /// </summary>
        public string Context
        {
            get { return _context; }
            set
            {
                // Setters in this class follow one pattern: skip when the value is unchanged so no
                // redundant notifications fire, store it, then notify. Setters whose values appear
                // in a caption also raise DefaultNodeText before their own name.
                if (string.Equals(_context, value, StringComparison.Ordinal)) return;
                _context = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("Context");
            }
        }

        /// <summary>
        /// The action for the Page Instruction to Perform.
        /// </summary>
        public string Action
        {
            get { return _action; }
            set
            {
                if (string.Equals(_action, value, StringComparison.Ordinal)) return;
                _action = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("Action");
            }
        }

        /// <summary>
        /// The instruction for the Page Instruction to Perform.
        /// </summary>
        public string Instruction
        {
            get { return _instruction; }
            set
            {
                if (string.Equals(_instruction, value, StringComparison.Ordinal)) return;
                _instruction = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("Instruction");
            }
        }

        /// <summary>
        /// The Container Element Identifier for a Content Instruction.
        /// </summary>
        public Identifier ContainerElementId
        {
            get { return _containerElementId; }
            set
            {
                // Identifiers are compared with the Identifier type's equality operator. An equal
                // id leaves the caption and its notifications untouched.
                if (_containerElementId == value) return;
                _containerElementId = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ContainerElementId");
            }
        }

        /// <summary>
        /// The Container Elements Expression for a Content Instruction.
        /// </summary>
        public IExpression ViewElementsExpression
        {
            get { return _viewElementsExpression; }
            set
            {
                // Expressions are compared with object.Equals. Only the same reference, two nulls
                // or a value the expression type reports as equal suppresses the notifications.
                if (Equals(_viewElementsExpression, value)) return;
                _viewElementsExpression = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ViewElementsExpression");
            }
        }

        /// <summary>
        /// The Type Definition for the Page Instruction.
        /// </summary>
        public MiriRa.TypeDefinition.ITypeDefinition TypeDefinition
        {
            // Derived on every read rather than stored. It is null when no view element is set,
            // and DefaultNodeText treats that as the generic case.
            get { return (PageInstructionViewElement != null) ? MiriRa.TypeDefinition.TypeDefinitionService.Current.FindById(PageInstructionViewElement.Id) : null; }
        }

        /// <summary>
        /// The View Element Definition for the Page Instruction.
        /// </summary>
        public IViewElementDefinition PageInstructionViewElement
        {
            get { return _pageInstructionViewElement; }
            set
            {
                if (Equals(_pageInstructionViewElement, value)) return;
                _pageInstructionViewElement = value;
                // TypeDefinition is derived from this value, so its change is announced here along
                // with the caption it drives.
                OnPropertyChanged("TypeDefinition");
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("PageInstructionViewElement");
            }
        }
        /// <summary>
        /// List of TargetElement Identifiers to be used with a Display Instruction.
        /// </summary>
        public List<Identifier> TargetElementIds
        {
            get { return _targetElementIds; }
            set
            {
                // The list is compared by reference. Adding or removing ids inside the current
                // list raises no notification; only assigning a different list does.
                if (Equals(TargetElementIds, value)) return;
                _targetElementIds = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("TargetElementIds");
            }
        }

        /// <summary>
        /// The Locale Expression for the Page Instruction.
        /// </summary>
        public IExpression LocaleExpression
        {
            get { return _localeExpression; }
            set
            {
                if (Equals(_localeExpression, value)) return;
                _localeExpression = value;
                // Locale, theme, UI parameters, opacity, additional property, files and
                // notification settings never feed a caption, so their setters raise only their
                // own property name.
                OnPropertyChanged("LocaleExpression");
            }
        }

        /// <summary>
        /// The Theme Expression for the Page Instruction.
        /// </summary>
        public IExpression ThemeExpression
        {
            get { return _themeExpression; }
            set
            {
                if (Equals(_themeExpression, value)) return;
                _themeExpression = value;
                OnPropertyChanged("ThemeExpression");
            }
        }

        /// <summary>
        /// Identifier of the View to Navigate to.
        /// </summary>
        public Identifier ViewDefinitionId
        {
            get { return _viewDefinitionId; }
            set
            {
                if (_viewDefinitionId == value) return;
                _viewDefinitionId = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ViewDefinitionId");
            }
        }

        /// <summary>
        /// The UI Parameters Expression for the Page Instruction.
        /// </summary>
        public IExpression UiParametersExpression
        {
            get { return _uiParametersExpression; }
            set
            {
                if (Equals(_uiParametersExpression, value)) return;
                _uiParametersExpression = value;
                OnPropertyChanged("UiParametersExpression");
            }
        }

        /// <summary>
        /// The Opacity to be used  Instruction.
        /// </summary>
        public double? Opacity
        {
            get { return _opacity; }
            set
            {
                // Nullable doubles compare by value here: setting 0.5 while 0.5 is held, or null
                // while null is held, does nothing.
                if (Equals(Opacity, value)) return;
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        /// <summary>
        /// The target element identifier to be used with a Display Instruction.
        /// </summary>
        public Identifier TargetElementId
        {
            get { return _targetElementId; }
            set
            {
                if (_targetElementId == value) return;
                _targetElementId = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("TargetElementId");
            }
        }

        /// <summary>
        /// The Value to be used with a Value Instruction.
        /// </summary>
        public IExpression ValueExpression
        {
            get { return _valueExpression; }
            set
            {
                if (Equals(_valueExpression, value)) return;
                _valueExpression = value;
                OnPropertyChanged("DefaultNodeText");
                // ValueExpression affects the caption through HasEmptyValue, which can switch a
                // value instruction between "Clear" and "Update".
                OnPropertyChanged("ValueExpression");
            }
        }

        /// <summary>
        /// The Additional Property Name to be used with a Value Instruction.
        /// </summary>
        public string AdditionalPropertyName
        {
            get { return _additionalPropertyName; }
            set
            {
                if (string.Equals(_additionalPropertyName, value, StringComparison.Ordinal)) return;
                _additionalPropertyName = value;
                OnPropertyChanged("AdditionalPropertyName");
            }
        }

        /// <summary>
        /// The Additional Property Value to be used with a Value Instruction.
        /// </summary>
        public string AdditionalPropertyValue
        {
            get { return _additionalPropertyValue; }
            set
            {
                if (string.Equals(_additionalPropertyValue, value, StringComparison.Ordinal)) return;
                _additionalPropertyValue = value;
                OnPropertyChanged("AdditionalPropertyValue");
            }
        }

        /// <summary>
        /// The Files Expression to of the Page Instruction.
        /// </summary>
        public IExpression FilesExpression
        {
            get { return _filesExpression; }
            set
            {
                if (Equals(_filesExpression, value)) return;
                _filesExpression = value;
                OnPropertyChanged("FilesExpression");
            }
        }

        /// <summary>
        /// The Event Name used to update Event Parameters
        /// </summary>
        public string EventName
        {
            get { return _eventName; }
            set
            {
                if (string.Equals(_eventName, value, StringComparison.Ordinal)) return;
                _eventName = value;
                OnPropertyChanged("DefaultNodeText");
                // EventName appears in event-parameter captions such as "Update Click Parameters
                // of Button1".
                OnPropertyChanged("EventName");
            }
        }

        /// <summary>
        /// The Notification Title Expression
        /// </summary>
        public IExpression NotificationTitle
        {
            get { return _notificationTitle; }
            set
            {
                if (Equals(_notificationTitle, value)) return;
                _notificationTitle = value;
                OnPropertyChanged("NotificationTitle");
            }
        }

        /// <summary>
        /// The Notification iconId to show for the notification
        /// </summary>
        public string NotificationIconId
        {
            get { return _notificationIconId; }
            set
            {
                if (string.Equals(_notificationIconId, value, StringComparison.Ordinal)) return;
                _notificationIconId = value;
                OnPropertyChanged("NotificationIconId");
            }
        }

        /// <summary>
        /// Selected iconName for the notification
        /// </summary>
        public string NotificationIconName
        {
            get { return _notificationIconName; }
            set
            {
                if (string.Equals(_notificationIconName, value, StringComparison.Ordinal)) return;
                _notificationIconName = value;
                OnPropertyChanged("NotificationIconName");
            }
        }

        /// <summary>
        /// The Notification Message Expression
        /// </summary>
        public IExpression NotificationMessage
        {
            get { return _notificationMessage; }
            set
            {
                if (Equals(_notificationMessage, value)) return;
                _notificationMessage = value;
                OnPropertyChanged("NotificationMessage");
            }
        }

        /// <summary>
        /// The Notification Duration Expression
        /// </summary>
        public IExpression NotificationDuration
        {
            get { return _notificationDuration; }
            set
            {
                if (Equals(_notificationDuration, value)) return;
                _notificationDuration = value;
                OnPropertyChanged("NotificationDuration");
            }
        }

        /// <summary>
        /// The UiParametersCollection to be used with Multiple Values and Value Instructions
        /// </summary>
        public List<PageInstructionNodeElementExpression> UiParametersCollection
        {
            get { return _uiParametersCollection; }
            set
            {
                // Like TargetElementIds, this is compared by reference. Edits to the items,
                // including their ValueExpression, do not refresh the caption until a different
                // list is assigned.
                if (Equals(UiParametersCollection, value)) return;
                _uiParametersCollection = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("UiParametersCollection");
            }
        }

        /// <summary>
        /// The Identifier of the Parent Context View Definition
        /// </summary>
        public Identifier ParentContextViewDefinitionId
        {
            get { return _parentContextViewDefinitionId; }
            set
            {
                if (_parentContextViewDefinitionId == value) return;
                _parentContextViewDefinitionId = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ParentContextViewDefinitionId");
            }
        }

        /// <summary>
        /// The Target Element Id Suffix Expression (to be appended to TargetElementIds when traversing up to a parent context)
        /// </summary>
        public IExpression TargetElementIdSuffixExpression
        {
            get { return _targetElementIdSuffixExpression; }
            set
            {
                if (Equals(_targetElementIdSuffixExpression, value)) return;
                _targetElementIdSuffixExpression = value;
                OnPropertyChanged("TargetElementIdSuffixExpression");
            }
        }

        /// <summary>
        /// Context values. Of these, only CONTEXT_PARENT is checked by the caption builders in this
        /// class.
        /// </summary>
        public const string CONTEXT_CURRENT = "Current";
        public const string CONTEXT_PARENT = "Parent";


        #endregion // Public Properties

        #region Construction Destruction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="diagramContext">Diagram context.</param>
        public PageInstructionNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            // Only this constructor creates connection points; the parameterless one calls the
            // base constructor alone.
            CreateConnectionPoints();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PageInstructionNode()
            : base()
        {
        }
        #endregion // Construction Destruction

        #region Public Methods

        /// <summary>
        /// Causes the node to accept a visit from a visitor.
        /// </summary>
        /// <param name="processNodeVisitor">Visitor object.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Passing this with its static type lets overload resolution pick the most
                // specific Visit that the visitor interface declares.
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                // The failure is logged with this node as context and then rethrown with a bare
                // throw, so callers still see the original stack trace.
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);
                throw;
            }
        }
        #endregion // Public Methods

        #region Internal methods
        /// <summary>
        /// Decides whether a value instruction clears its target: an expression whose string form
        /// is two double-quote characters is read as an empty string literal. For "Value" only
        /// ValueExpression is checked. For "Values" every item must be empty, so one non-empty item
        /// returns false. An assigned but empty collection returns true because the loop never
        /// runs. Any other Instruction returns false.
        /// </summary>
        private bool HasEmptyValue()
        {
            if (Instruction == "Value" && Convert.ToString(ValueExpression) == "\"\"")
            {
                return true;
            }
            // A "Values" instruction whose collection is not assigned is not treated as empty.
            if (Instruction == "Values" && UiParametersCollection != null)
            {
                foreach (var uiParameter in UiParametersCollection)
                {
                    if (Convert.ToString(uiParameter.ValueExpression) != "\"\"") return false;
                }
                // If we get here (ie we haven't returned false), we return true (all values are empty expressions)
                return true;
            }
            return false;
        }

        private ViewDiagramNode GetViewDiagramNode(Identifier targetElementId, Identifier parentContextViewDefinitionId)
        {
            // With no target id there is nothing to name, so callers append an empty string.
            if (targetElementId == null) return null;
            // A parent context id sends the search to that view definition. An id the service
            // cannot find yields null rather than falling back to the owning container.
            if (parentContextViewDefinitionId != null)
            {
                var viewDefinition = ViewDefinitionService.Current.FindById(parentContextViewDefinitionId);
                if (viewDefinition == null) return null;
                // All diagram nodes of the view are searched for the first with a matching Id; no
                // match yields null.
                return viewDefinition.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Id == targetElementId);
            }
            else
            {
                // Without a parent context, the process definition's owner is searched, but only
                // when it is a view element container. Any other owner yields null.
                var viewElemenetContainer = DiagramContext.ProcessDefinition.Owner as IViewElementContainerDefinition;
                if (viewElemenetContainer == null) return null;
                return viewElemenetContainer.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Id == targetElementId);
            }
        }

        /// <summary>
        /// Builds the caption for content instructions. Example: Action "Append", container node
        /// "Header" and Context "Parent" give "Append Content to Header (in Parent)". For any
        /// action other than Append, Prepend or Remove, a null ViewElementsExpression gives "Clear
        /// " and otherwise "Replace ". That is followed by "Content in " when Instruction is
        /// "Content", or "Element " for other non-empty instructions, e.g. "Replace Element
        /// Header".
        /// </summary>
        private string GetContentText()
        {
            var builder = new StringBuilder();

            if (Action.IsNotEmpty())
            {

                if (Action == "Append" || Action == "Prepend")
                {
                    builder.AppendFormat("{0} Content to ", Action);
                }
                else if (Action == "Remove")
                {
                    builder.Append("Remove Content from ");
                }
                else
                {
                    builder.AppendFormat("{0}", (ViewElementsExpression == null) ? "Clear " : "Replace ");
                    if (Instruction.IsNotEmpty())
                    {
                        builder.Append((Instruction == "Content") ? "Content in " : "Element ");
                    }
                }
            }
            else
            {
                builder.Append("Content Instruction");
            }

            // The container is resolved after the verb phrase so its name ends the caption. An
            // unresolved container leaves the phrase without a name.
            var viewDiagramNode = GetViewDiagramNode(ContainerElementId, ParentContextViewDefinitionId);

            builder.Append(viewDiagramNode != null ? viewDiagramNode.Name : string.Empty);
            if (Context == CONTEXT_PARENT) { builder.Append(" (in Parent)"); }
            return Convert.ToString(builder);
        }

        /// <summary>
        /// Builds the caption for display instructions. Example: Action "Hide" with
        /// TargetElementIds naming "Button1" and then another element gives "Hide Button1 and
        /// more...". With Context "Parent" it becomes "Hide Button1 (in Parent) and more...".
        /// Action "Opacity" is reworded to "Set Opacity of ".
        /// </summary>
        private string GetDisplayText()
        {
            var builder = new StringBuilder();
            if (Action.IsNotEmpty())
            {
                if (Action == "Opacity")
                {
                    builder.Append("Set Opacity of ");
                }
                else
                {
                    builder.AppendFormat("{0} ", Action);
                }

                if (!TargetElementIds.IsNullOrEmpty())
                {
                    // Only the first id is resolved; the count check below summarises the rest.
                    var viewDiagramNode = GetViewDiagramNode(TargetElementIds.First(), ParentContextViewDefinitionId);
                    builder.Append(viewDiagramNode != null ? viewDiagramNode.Name : string.Empty);
                    if (Context == CONTEXT_PARENT) { builder.Append(" (in Parent)"); }

                    if (TargetElementIds.Count > 1)
                    {
                        builder.Append(" and more...");
                    }
                }
            }
            else
            {
                builder.Append("Display Instruction");
            }
            return Convert.ToString(builder);
        }

        /// <summary>
        /// Builds the caption for navigate instructions. "CloseView" gives "Close the View", plus "
        /// and Reload" whenever Instruction is not empty, whatever its value. "SetEnvironment"
        /// gives a fixed language and theme caption. Any other action names the target view by its
        /// DisplayName, e.g. "Navigate to Orders", or falls back to "Navigate to a View" when no
        /// ViewDefinitionId is set.
        /// </summary>
        private string GetNavigateText()
        {
            var builder = new StringBuilder();
            if (Action.IsNotEmpty())
            {
                if (Action == "CloseView")
                {
                    builder.Append("Close the View");
                    if (Instruction.IsNotEmpty())
                    {
                        builder.Append(" and Reload");
                    }
                }
                else if (Action == "SetEnvironment")
                {
                    builder.Append("Set Language and/or Theme");
                }
                else if (ViewDefinitionId != null)
                {
                    // The view is looked up when the caption is built. If the service finds
                    // nothing, the caption ends at "Navigate to ".
                    var viewDefinition = ViewDefinitionService.Current.FindById(ViewDefinitionId);
                    builder.AppendFormat("Navigate to {0}", viewDefinition != null ? viewDefinition.DisplayName : string.Empty);
                }
                else
                {
                    builder.Append("Navigate to a View");
                }
            }
            else
            {
                builder.Append("Navigate Instruction");
            }
            return Convert.ToString(builder);
        }

        /// <summary>
        /// Builds the caption for value instructions and needs both Action and Instruction;
        /// otherwise the generic "Value Instruction" is used. "Setting" yields a fixed currency
        /// caption. "EventParameters" with an EventName such as "Click" gives "Update Click
        /// Parameters of Button1". Without an EventName it falls through to the general branch and
        /// reads "Update EventParameters of Button1".
        /// </summary>
        private string GetValueText()
        {
            var builder = new StringBuilder();

            if (Action.IsNotEmpty() && Instruction.IsNotEmpty())
            {

                if (Instruction == "Setting")
                {
                    builder.Append("Update default Currency");
                }
                else if (Instruction == "EventParameters" && !EventName.IsNullOrEmpty())
                {
                    builder.AppendFormat("Update {0} Parameters of ", EventName);
                    var viewDiagramNode = GetViewDiagramNode(TargetElementId, ParentContextViewDefinitionId);
                    builder.Append(viewDiagramNode != null ? viewDiagramNode.Name : string.Empty);
                    if (Context == CONTEXT_PARENT) { builder.Append(" (in Parent)"); }
                }
                else
                {
                    // Only "Value" and "Values" can be reported as clearing. For example, a
                    // ValueExpression rendered as "" gives "Clear Button1", while Instruction
                    // "Text" gives "Update Text of Button1".
                    if ((Instruction == "Value" || Instruction == "Values") && HasEmptyValue())
                    {
                        builder.Append("Clear ");
                    }
                    else
                    {
                        builder.AppendFormat("Update {0} of ", Instruction);
                    }
                    // The target is resolved the same way as in the event branch, honouring
                    // ParentContextViewDefinitionId when it is set.
                    var viewDiagramNode = GetViewDiagramNode(TargetElementId, ParentContextViewDefinitionId);
                    builder.Append(viewDiagramNode != null ? viewDiagramNode.Name : string.Empty);
                    if (Context == CONTEXT_PARENT) { builder.Append(" (in Parent)"); }
                }
            }
            else
            {
                builder.Append("Value Instruction");
            }
            return Convert.ToString(builder);
        }

        #endregion
    }
}
