/*
 * Represents one process as a node in a call diagram. It lists the processes it calls, read from
 * the selected implementation's process model, and the processes that call it, found through the
 * usage finder service. Both lists are cached in fields. Choosing another implementation clears
 * the called-process cache, calls the removal callback, and then asks the retrieval callback for
 * new connected nodes. Setters raise change notifications for the computed properties that depend
 * on them, so bindings re-read those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Windows;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Refactoring;
using Renravel.Common.Identifiers;
using Mindscape.WpfDiagramming;
using Prism.Commands;

namespace Renravel.UI.View.ProcessExplorer
{
    public class ProcessHierarchicalNode : CallableModelHierarchicalNode
    {
        /// <summary>
        /// Called with this node before a new implementation is stored, so that nodes built for the
        /// previous implementation can go. A null callback is skipped.
        /// </summary>
        private readonly Action<ProcessHierarchicalNode> _connectedNodesRemovalAction;
        /// <summary>
        /// Called by UpdateConnectedNodes with this node and the flag passed in.
        /// </summary>
        private readonly Action<ProcessHierarchicalNode, bool> _connectedNodesRetrievalAction;
        /// <summary>
        /// Cache for CalledProcesses. Null means it is not yet computed; the SelectedImplementation
        /// setter resets it.
        /// </summary>
        private IList<IProcessDefinition> _calledProcesses;
        /// <summary>
        /// Cache for CallingProcesses, filled on first read.
        /// </summary>
        private IList<IProcessDefinition> _callingProcesses;
        private ProcessMenuItem _selectedImplementation;
        private DelegateCommand<ProcessMenuItem> _selectImplementationCommand;
        private Identifier _id;
        private IProcessDefinition _processDefinition;
        private IEnumerable<ProcessMenuItem> _implementations;

        public DelegateCommand<ProcessMenuItem> SelectImplementationCommand
        {
            get { return _selectImplementationCommand; }
            set
            {
                // Compares against the current value so an unchanged assignment raises no
                // notification.
                if (Equals(SelectImplementationCommand, value))
                {
                    return;
                }
                _selectImplementationCommand = value;
                OnPropertyChanged(nameof(SelectImplementationCommand));
            }
        }

        public override List<CallableModelHierarchicalNode> ConnectedNodes
        {
            get
            {
                var connectedNodes = new List<CallableModelHierarchicalNode>();

                // Right-side connections lead to called nodes (their target end) and left-side
                // connections come from calling nodes (their source end). Root collects both. The
                // as-cast puts null into the list for any connectable that is not a
                // ProcessHierarchicalNode. Any other direction value throws.
                switch (DirectionOfCall)
                {
                    case DirectionOfCall.Root:
                        connectedNodes.AddRange(RightConnectionPoint.Connections.Select(connection => connection.ToConnectionPoint.Connectable as ProcessHierarchicalNode));
                        connectedNodes.AddRange(LeftConnectionPoint.Connections.Select(connection => connection.FromConnectionPoint.Connectable as ProcessHierarchicalNode));
                        break;
                    case DirectionOfCall.Descendant:
                        connectedNodes.AddRange(RightConnectionPoint.Connections.Select(connection => connection.ToConnectionPoint.Connectable as ProcessHierarchicalNode));
                        break;
                    case DirectionOfCall.Ancestor:
                        connectedNodes.AddRange(LeftConnectionPoint.Connections.Select(connection => connection.FromConnectionPoint.Connectable as ProcessHierarchicalNode));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return connectedNodes;
            }
        }

        public override IModelDefinition CurrentModelDefinition
        {
            get { return ProcessDefinition; }
        }

        public bool HasConnectedNodes
        {
            get
            {
                // Root and any other direction report false even when processes exist on either
                // side.
                switch (DirectionOfCall)
                {
                    case DirectionOfCall.Descendant:
                        return CalledProcesses.Any();
                    case DirectionOfCall.Ancestor:
                        return CallingProcesses.Any();
                    default:
                        return false;
                }
            }
        }

        public bool ConnectedNodesCreationPending
        {
            get
            {
                // Pending means the model has processes on that side but no diagram nodes are
                // connected yet.
                if (DirectionOfCall == DirectionOfCall.Descendant)
                {
                    return CalledProcesses.Any() && !ConnectedNodes.Any();
                }

                if (DirectionOfCall == DirectionOfCall.Ancestor)
                {
                    return CallingProcesses.Any() && !ConnectedNodes.Any();
                }

                // Root needs both callers and callees. For example, a root with callees but no
                // callers reports false.
                return CallingProcesses.Any() && CalledProcesses.Any() && !ConnectedNodes.Any();
            }
        }

        public ProcessMenuItem SelectedImplementation
        {
            get { return _selectedImplementation; }
            set
            {
                if (Equals(_selectedImplementation, value))
                {
                    return;
                }

                // Connected nodes are removed and the cache cleared before the new value is
                // stored, so CalledProcesses is rebuilt from the newly selected implementation.
                _connectedNodesRemovalAction?.Invoke(this);
                _calledProcesses = null;

                _selectedImplementation = value;
                OnPropertyChanged(nameof(ImplementationProcessDefinition));
                OnPropertyChanged(nameof(CalledProcesses));
                OnPropertyChanged(nameof(HasConnectedNodes));
                OnPropertyChanged(nameof(SelectedImplementation));
                OnPropertyChanged(nameof(Location));

                // The node is expanded, then new connected nodes are requested with true. Only
                // after that are the descendant-based properties notified, because they depend on
                // the nodes this call creates.
                IsCollapsed = false;
                UpdateConnectedNodes(true);

                OnPropertyChanged(nameof(HasVisibleDescendants));
                OnPropertyChanged(nameof(ConnectedNodesCreationPending));
            }
        }

        public IEnumerable<IProcessDefinition> CalledProcesses
        {
            get
            {
                if (ImplementationProcessDefinition != null)
                {
                    if (_calledProcesses == null)
                    {
                        // Walks the model's nodes in execution order and keeps ExecuteProcessNode
                        // entries that have both a model definition and a process property. It
                        // takes their process definitions and drops repeats, so a process executed
                        // twice appears once.
                        _calledProcesses = ImplementationProcessDefinition.RetrieveProcessModel()
                                                                          .RetrieveNodesInExecutionOrder()
                                                                          .OfType<ExecuteProcessNode>()
                                                                          .Where(processNode => processNode.ModelDefinition != null && processNode.ProcessProperty != null)
                                                                          .Select(processNode => processNode.ProcessProperty.ProcessDefinition)
                                                                          .DistinctBy(process => process)
                                                                          .ToList();
                    }

                    return _calledProcesses;
                }

                // With no implementation definition (no selection and a null ProcessDefinition),
                // the empty result is returned without being cached.
                return Enumerable.Empty<IProcessDefinition>();
            }
        }

        public IEnumerable<IProcessDefinition> CallingProcesses
        {
            get
            {
                if (_callingProcesses == null)
                {
                    // Searches usages of the base ProcessDefinition, not the selected
                    // implementation, with an empty model list and a null final argument.
                    var foundUsages = UsageFinderService.Current.FindProcessUsages(new ProcessUsageSearchCriterion(ProcessDefinition), new List<IModelDefinition>(), GlobalContext.Current, null);

                    // Only Process usages whose location belongs to a process definition are kept.
                    // There is no de-duplication, so a caller using this process in several places
                    // appears once per usage.
                    _callingProcesses = foundUsages.Where(usage => usage.UsageType == UsageType.Process)
                                                   .Select(usage => usage.UsageLocation.ModelDefinition)
                                                   .OfType<IProcessDefinition>()
                                                   .ToList();
                }

                return _callingProcesses;
            }
        }

        public string Location
        {
            get
            {
                // With several implementations, the location follows the selection and stays null
                // until one is chosen.
                if (HasMultipleImplementations)
                {
                    return SelectedImplementation == null ? null : GetNamespace(SelectedImplementation.ProcessDefinition);
                }

                return GetNamespace(ProcessDefinition);
            }
        }

        public Identifier Id
        {
            get { return _id; }
            private set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public IProcessDefinition ProcessDefinition
        {
            get { return _processDefinition; }
            private set
            {
                if (Equals(_processDefinition, value))
                {
                    return;
                }

                _processDefinition = value;
                OnPropertyChanged(nameof(CurrentModelDefinition));
                OnPropertyChanged(nameof(CallingProcesses));
                OnPropertyChanged(nameof(HasConnectedNodes));
                OnPropertyChanged(nameof(ConnectedNodesCreationPending));
                OnPropertyChanged(nameof(Location));
                OnPropertyChanged(nameof(ImplementationProcessDefinition));
                OnPropertyChanged(nameof(CalledProcesses));
                OnPropertyChanged(nameof(ProcessDefinition));
            }
        }

        public IProcessDefinition ImplementationProcessDefinition
        {
            // A selected implementation takes precedence; otherwise the base definition is its own
            // implementation.
            get { return SelectedImplementation != null ? SelectedImplementation.ProcessDefinition : ProcessDefinition; }
        }

        public IEnumerable<ProcessMenuItem> Implementations
        {
            get { return _implementations; }
            set
            {
                if (Equals(Implementations, value))
                {
                    return;
                }

                _implementations = value;
                OnPropertyChanged(nameof(HasMultipleImplementations));
                OnPropertyChanged(nameof(Location));
                OnPropertyChanged(nameof(Implementations));
            }
        }

        public bool HasMultipleImplementations
        {
            // True only for two or more implementations. Count() enumerates the whole sequence on
            // each read.
            get { return Implementations.Count() > 1; }
        }

        public bool HasVisibleDescendants
        {
            get
            {
                // True if any descendant process node is visible. Descendants of other types are
                // ignored.
                return Descendants.OfType<ProcessHierarchicalNode>().Any(node => node.IsVisible);
            }
        }

        public ProcessHierarchicalNode(IProcessDefinition processDefinition, IEnumerable<IProcessDefinition> processImplementations, Action<ProcessHierarchicalNode, bool> connectedNodesRetrievalAction,
                                       Action<ProcessHierarchicalNode> connectedNodesRemovalAction, double width, double height)
        {
            // Assigned first so its notifications fire before the rest of the node is set up.
            ProcessDefinition = processDefinition;
            // Select is deferred, so SelectImplementationCommand is read each time the sequence is
            // enumerated, not here. At this point the field is still unset. Each enumeration also
            // builds new ProcessMenuItem objects.
            Implementations = processImplementations.Select(o => new ProcessMenuItem(o, this, SelectImplementationCommand));
            _connectedNodesRetrievalAction = connectedNodesRetrievalAction;
            _connectedNodesRemovalAction = connectedNodesRemovalAction;
            // The node starts at the origin with the given size.
            Bounds = new Rect(0, 0, width, height);
            // Every node gets a fresh identifier, so two nodes for the same process still have
            // distinct Ids.
            Id = GuidIdentifier.NewGuid;
        }

        public void UpdateConnectedNodes(bool isCollapsed)
        {
            // Does nothing when no retrieval callback was supplied.
            _connectedNodesRetrievalAction?.Invoke(this, isCollapsed);
        }

        private string GetNamespace(IProcessDefinition o)
        {
            // Framework projects show the namespace as text; every other project type shows the
            // owner's display name.
            return ProjectDefinition.Current.ProjectType == ProjectType.Framework ? Convert.ToString(o.Namespace) : o.Owner.DisplayName;
        }
    }
}
