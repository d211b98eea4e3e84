/*
 * Represents a loop on a process diagram. It either walks a list-typed expression ('for each') or
 * repeats while a boolean condition holds. Property setters raise change notifications, and the
 * ones that shape the caption also raise DefaultNodeText so the displayed text refreshes. The loop
 * body is not read from ChildNodes. It is found by scanning the diagram model for nestable nodes
 * whose parent id equals this node's id, and the translator and validator both depend on that scan
 * through RetrieveStartNode. Disposal detaches those inner nodes and turns their
 * container-relative bounds into absolute ones.
 */
using MiriRa.BoundedContext;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Acts both as a variable originator, whose target variable is the loop item in 'for each'
    /// mode, and as a container of other nodes.
    /// </summary>
    public class RepeatNode : VariableOriginatorNode, IParentNode
    {
        /// <summary>
        /// Always an ObservableCollection, so its CollectionChanged event can keep IsEmptyParent up
        /// to date.
        /// </summary>
        private ObservableCollection<IProcessNode> childNodes;

        private IExpression enumerationSource;

        /// <summary>
        /// Mirrors whether ChildNodes has any entries. It is updated only by the collection-changed
        /// handler and the constructors.
        /// </summary>
        private bool isEmptyParent;

        private BooleanExpression whileCondition;

        private LoopType loopType;

        private bool canBeParent;

        public bool CanBeParent
        {
            get => canBeParent;
            set
            {
                if (canBeParent == value)
                {
                    return;
                }

                canBeParent = value;
                OnPropertyChanged(nameof(CanBeParent));
            }
        }

        /// <summary>
        /// The setter stores the value only as an ObservableCollection. InitializeRepeatNode relies
        /// on this when it hooks CollectionChanged on the field.
        /// </summary>
        public IList<IProcessNode> ChildNodes { get => childNodes; private set { if (Equals(ChildNodes, value)) { return; } childNodes = value as ObservableCollection<IProcessNode>; OnPropertyChanged(nameof(ChildNodes)); } }

        public override bool CanResizeVertically => true;

        public override string FriendlyName => "Repeat";

        public override string DefaultNodeText
        {
            get
            {
                // The 'for each' caption needs a loop type of ForeachLoop, a source and a
                // non-empty target variable. Without all three it falls through to the plain
                // "Repeat" caption.
                if (LoopType == LoopType.ForeachLoop && (EnumerationSource != null) && !TargetVariable.IsNullOrEmpty())
                {
                    // Shows the source's list item type and its friendly name. A list of Order
                    // items would read "For each Order in " followed by the source's name.
                    return string.Format("For each {0} in {1}", EnumerationSource.DataType.InnerTypeDefinition.DisplayName, ExpressionFriendlyNameRetriever.RetrieveFriendlyName(EnumerationSource, false));
                }

                // Any other loop type, or a while loop with no condition yet, gets the
                // FriendlyName caption.
                if (LoopType == LoopType.While && WhileCondition != null)
                {
                    return $"Repeat while {WhileCondition.LeftHandSideExpression} {WhileCondition.OperatorType.GetSymbol()} {WhileCondition.RightHandSideExpression}";
                }

                return FriendlyName;
            }
        }

        public override Size DefaultSize => NodeSizes.DefaultContainerSize;

        public BooleanExpression WhileCondition
        {
            get => whileCondition;
            set
            {
                if (Equals(whileCondition, value))
                {
                    return;
                }

                whileCondition = value;
                // DefaultNodeText is raised together with the property because the caption text is
                // built from this value.
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(WhileCondition));
            }
        }

        public IExpression EnumerationSource
        {
            get => enumerationSource;
            set
            {
                if (Equals(enumerationSource, value))
                {
                    return;
                }

                enumerationSource = value;
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(EnumerationSource));
                // After notifying, the setter calls UpdateDataType, because GetDataType derives
                // the loop item type from this source.
                UpdateDataType();
            }
        }

        public LoopType LoopType
        {
            get => loopType;
            set
            {
                if (loopType == value)
                {
                    return;
                }

                loopType = value;
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(LoopType));
            }
        }

        public bool IsEmptyParent
        {
            get => isEmptyParent;
            private set
            {
                if (isEmptyParent == value)
                {
                    return;
                }

                isEmptyParent = value;
                OnPropertyChanged(nameof(IsEmptyParent));
            }
        }

        /// <summary>
        /// Only this constructor creates connection points and marks the node as able to be a
        /// parent. The parameterless one does neither.
        /// </summary>
        public RepeatNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
            CanBeParent = true;
            // The field starts false, so setting it to true here raises a notification before the
            // collection even exists.
            IsEmptyParent = true;

            InitializeRepeatNode();
        }

        public RepeatNode()
        {
            IsEmptyParent = true;

            InitializeRepeatNode();
        }

        /// <summary>
        /// A body start node is an inner node of this container that has no inbound connections.
        /// When several qualify, the last one in model order wins. When none qualify, the result is
        /// null, which the translator turns into an exception and the validator into an error.
        /// </summary>
        public INestableNode RetrieveStartNode()
        {
            try
            {
                IOperatingContext operatingContext = DiagramContext.OperatingContext;

                IProcessDiagramModel model = DiagramContext.ProcessDefinition.RetrieveProcessModel();

                INestableNode startNode = null;
                foreach (INestableNode innerNode in model
                    .Nodes.OfType<INestableNode>()
                    .Select(nestableNode => new
                    {
                        nestableNode,
                        parentNode = nestableNode.Parent as IIdentifierProvider
                    })
                    .Where(o => (o.parentNode != null) && o.parentNode.Id == Id && o.nestableNode.InboundConnections.Count == 0)
                    .Select(o => o.nestableNode)) 
                    {
                        // The loop keeps overwriting, so the final match is the one returned.
                        startNode = innerNode;
                    }

                return startNode;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving start node for node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The base is disposed first. Then the inner nodes are released and the loop variable is
        /// unregistered. Any failure is logged and rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
                RepeatNodeDispose();

                // Unregistering is skipped when no target variable was ever set.
                if (!TargetVariable.IsNullOrEmpty())
                {
                    DiagramContext.UnRegisterVariable(TargetVariable);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing of node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Accept the supplied node visitor.
        /// </summary>
        /// <param name="processNodeVisitor">
        /// The process node visitor.
        /// </param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Double dispatch: the visitor's overload for RepeatNode is chosen at compile time
                // from the type of this.
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Sets the data type.
        /// </summary>
        /// <returns>
        /// The data type.
        /// </returns>
        protected override ITypeDefinition GetDataType()
        {
            // If we're dealing with a list, set the datatype to the innertype and not the list
            if (EnumerationSource != null)
            {
                ITypeDefinition dataType = EnumerationSource.DataType;

                // With no source, or a source that is not a list, the method returns null. For a
                // non-list source the validator reports that a list is required.
                if (dataType.IsList())
                {
                    return dataType.InnerTypeDefinition;
                }
            }

            return null;
        }

        private void InitializeRepeatNode()
        {
            ChildNodes = new ObservableCollection<IProcessNode>();
            // The handler is attached to the field directly after the property is assigned.
            childNodes.CollectionChanged += OnChildNodesCollectionChanged;
        }

        private void OnChildNodesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Re-evaluated on every change, so adding the first child clears the flag and removing
            // the last one sets it again.
            IsEmptyParent = !ChildNodes.IsNotEmpty();
        }

        private void RepeatNodeDispose()
        {
            IOperatingContext operatingContext = DiagramContext.OperatingContext;

            IProcessDiagramModel model = DiagramContext.ProcessDefinition.RetrieveProcessModel();

            // Remove container from children and the process diagram model.
            foreach (INestableNode innerNode in model.Nodes.OfType<INestableNode>()
                .Select(nestableNode => new
                {
                    nestableNode,
                    parentNode = nestableNode.Parent as IIdentifierProvider
                })
                .Where(o => (o.parentNode != null) && o.parentNode.Id == Id)
                .Select(o => o.nestableNode))
            {
                innerNode.SetParent(null);
                // Raised after the parent is cleared so that listeners see the node as having no
                // parent.
                innerNode.RaiseIsOrphanChanged();

                /* When we remove a parent from an inner node, the bounds remain relative.
                 * We want the absolute bounds; but just setting it would move the
                 * node some distance away (same as the relative).
                 * To fix set the position once we've removed the node.
                 */
                Point nodeRelativePosition = new Point(Bounds.X + innerNode.Bounds.X, Bounds.Y + innerNode.Bounds.Y);
                innerNode.Bounds = new Rect(nodeRelativePosition, innerNode.Bounds.Size);
            }
        }
    }
}
