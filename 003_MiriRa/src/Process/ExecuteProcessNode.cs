using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Process node that runs another process definition.
    /// </summary>
    public sealed class ExecuteProcessNode : VariableOriginatorNode, IProcessExecutionNode
    {
        /// <summary>
        /// Process property being executed.
        /// </summary>
        private ProcessEntityDefinitionProperty _processProperty;

        /// <summary>
        /// Process execution type.
        /// </summary>
        private RunProcessType _runProcessType;

        /// <summary>
        /// Model variable assigned to this execute process node.
        /// </summary>
        private IExpression _modelVariableExpression;

        /// <summary>
        /// Model definition.
        /// </summary>
        private IPropertiesProviderModelDefinition _modelDefinition;

        /// <summary>
        /// Input variable and assignment collection.
        /// </summary>
        private Dictionary<IVariableDefinition, IExpression> _inputVariableAssignments;

        /// <summary>
        /// Output variable and assignment collection.
        /// </summary>
        private Dictionary<IVariableDefinition, IExpression> _outputVariableAssignments;

        /// <summary>
        /// Determines whether to suppress validations during execution.
        /// </summary>
        private bool _suppressValidations;

        /// <summary>
        /// Gets or sets the process property of the process node.
        /// </summary>
        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get { return _processProperty; }
            set
            {
                if (Equals(_processProperty, value)) return;
                _processProperty = value;
                // HasNavigationMenuItems and DefaultNodeText both derive from ProcessProperty, so
                // they are announced too for bindings to refresh.
                OnPropertyChanged("HasNavigationMenuItems");
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ProcessProperty");

                // The node's result type comes from the chosen process, so it is refreshed after
                // every change of process, including a change to null.
                UpdateDataType();
            }
        }

        /// <summary>
        /// Gets the process node friendly name.
        /// </summary>
        public override string FriendlyName { get { return "Run Behavior"; } }

        /// <summary>
        /// When overridden updates the node default text.
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                if (ProcessProperty != null)
                {
                    string processTypeName = ProcessProperty.Name.AddSpaceBeforeUppercase();
                    // A process name that already splits into several words is shown as is; a
                    // single-word name gets the model's display name appended. For example, "Save"
                    // with a model named "CustomerOrder" becomes "Save Customer Order".
                    // ModelDefinition must be set in that case, or this throws.
                    return processTypeName.Contains(" ")
                        ? processTypeName
                        : string.Format("{0} {1}", processTypeName, ModelDefinition.DisplayName.AddSpaceBeforeUppercase());
                }

                return FriendlyName;
            }
        }

        /// <summary>
        /// Returns a value indicating that the diagram node has associated navigation menu items.
        /// </summary>
        public override bool HasNavigationMenuItems
        {
            get 
            { 
                // Reads the build context of the current project, so the result depends on the
                // global project state rather than on this node alone.
                return ProcessProperty != null && ProcessProperty.ProcessDefinition.GetHasDerivedProcessDefinitions(ProjectDefinition.Current.BuildContext); 
            }
        }

        /// <summary>
        /// Gets or sets the process execution type.
        /// </summary>
        public RunProcessType RunProcessType
        {
            get { return _runProcessType; }
            set
            {
                if (_runProcessType == value) return;
                _runProcessType = value;
                OnPropertyChanged("RunProcessType");
            }
        }

        /// <summary>
        /// Gets or sets the model variable.
        /// </summary>
        public IExpression ModelVariableExpression
        {
            get { return _modelVariableExpression; }
            set
            {
                if (Equals(_modelVariableExpression, value)) return;
                _modelVariableExpression = value;
                OnPropertyChanged("ModelVariableExpression");
            }
        }

        /// <summary>
        /// Gets or sets the model definition.
        /// </summary>
        public IPropertiesProviderModelDefinition ModelDefinition
        {
            get { return _modelDefinition; }
            set
            {
                if (Equals(_modelDefinition, value)) return;
                _modelDefinition = value;
                // DefaultNodeText uses the model display name for single-word process names, so it
                // must be re-announced here.
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ModelDefinition");
            }
        }

        /// <summary>
        /// Gets or sets the input variable assignments.
        /// </summary>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments
        {
            get { return _inputVariableAssignments; }
            set
            {
                if (Equals(InputVariableAssignments, value)) return;
                _inputVariableAssignments = value;
                OnPropertyChanged("InputVariableAssignments");
            }
        }

        /// <summary>
        /// Gets or sets the output variable assignments.
        /// </summary>
        public Dictionary<IVariableDefinition, IExpression> OutputVariableAssignments
        {
            get { return _outputVariableAssignments; }
            set
            {
                if (Equals(OutputVariableAssignments, value)) return;
                _outputVariableAssignments = value;
                OnPropertyChanged("OutputVariableAssignments");
            }
        }

        /// <summary>
        /// Determines whether to suppress validations during execution.
        /// </summary>
        public bool SuppressValidations
        {
            get { return _suppressValidations; }
            set
            {
                if (_suppressValidations == value) return;
                _suppressValidations = value;
                OnPropertyChanged("SuppressValidations");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteProcessNode"/> class.
        /// </summary>
        public ExecuteProcessNode()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteProcessNode"/> class.
        /// </summary>
        /// <param name="diagramContext">
        /// The diagram context.
        /// </param>
        public ExecuteProcessNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            // Connection points are created only when a diagram context is given; the
            // parameterless constructor leaves the node without them.
            CreateConnectionPoints();
        }

        #region Public Methods

        /// <summary>
        /// Dispose of the diagram.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Remove variable assignment
                DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);

                base.Dispose();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with its original stack, so callers
                // still see the exception.
                ex.LogException("disposing run process node");
                throw;
            }
        }

        /// <summary>
        /// Accepts a node visitor to visit the process node.
        /// </summary>
        /// <param name="processNodeVisitor">The node visitor.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ex.LogException("processing execute process node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Builds input variable assignments matching the latest variable definitions of the target
        /// process. Returns an empty dictionary when no process is chosen or the process reports no
        /// variables, which clears every mapping if the caller assigns it.
        /// </summary>
        public Dictionary<IVariableDefinition, IExpression> UpdateInputVariableAssignments()
        {
            try
            {
                Dictionary<IVariableDefinition, IExpression> updatedInputVariableAssignments =
                    new Dictionary<IVariableDefinition, IExpression>();
                if (ProcessProperty != null)
                {
                    var variables = ProcessProperty.ProcessDefinition.RetrieveInputOutputVariables();
                    if (variables != null)
                    {
                        // Iterates over a copy made with ToDictionary, so the live
                        // InputVariableAssignments is never read while the result is built; the
                        // property itself is left unchanged and the caller decides whether to
                        // assign the returned dictionary. InputVariableAssignments must not be
                        // null here once ProcessProperty is set.
                        foreach (var entry in InputVariableAssignments.ToDictionary(entry => entry.Key, entry => entry.Value))
                        {
                            // Entries are matched to the target process's variables by MemberName
                            // only, so a variable whose type changed still keeps its assigned
                            // expression, while an entry whose name no longer exists is dropped
                            // from the result.
                            var variable = variables.FirstOrDefault(variable => variable.MemberName == entry.Key.MemberName);
                            if (variable != null)
                            {
                                // The key is cloned before its DataType is changed so the variable
                                // definition held by the existing dictionary keeps its old type;
                                // changing the key in place would also alter an object already
                                // used as a key in the current mapping.
                                IVariableDefinition newVariable = (IVariableDefinition) entry.Key.Clone();
                                newVariable.DataType = variable.DataType;
                                updatedInputVariableAssignments.Add(newVariable, entry.Value);
                            }
                        }
                    }
                }

                return updatedInputVariableAssignments;
            }
            catch (Exception ex)
            {
                ex.LogException("updating input variable assignments [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Update output variable assignments to match the latest variable definitions.
        /// </summary>
        public Dictionary<IVariableDefinition, IExpression> UpdateOutputVariableAssignments()
        {
            try
            {
                Dictionary<IVariableDefinition, IExpression> updatedOutputVariableAssignments =
                    new Dictionary<IVariableDefinition, IExpression>();
                if (ProcessProperty != null)
                {
                    var variables = ProcessProperty.ProcessDefinition.RetrieveInputOutputVariables();
                    if (variables != null)
                    {
                        // Same copy-then-rebuild rule as the input mappings: the live
                        // OutputVariableAssignments is only read, never modified, and must not be
                        // null when a process is set.
                        foreach (var entry in OutputVariableAssignments.ToDictionary(entry => entry.Key, entry => entry.Value))
                        {
                            // Matching is by MemberName, so renamed variables lose their mapping
                            // and retyped ones keep it with the new DataType.
                            var variable = variables.FirstOrDefault(variable => variable.MemberName == entry.Key.MemberName);
                            if (variable != null)
                            {
                                // Cloning keeps the old key object and its DataType untouched in
                                // the current dictionary.
                                IVariableDefinition newVariable = (IVariableDefinition) entry.Key.Clone();
                                newVariable.DataType = variable.DataType;
                                updatedOutputVariableAssignments.Add(newVariable, entry.Value);
                            }
                        }
                    }
                }

                return updatedOutputVariableAssignments;
            }
            catch (Exception ex)
            {
                ex.LogException("updating output variable assignments [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets the data type for the process node.
        /// </summary>
        /// <returns>The data type definition.</returns>
        protected override ITypeDefinition GetDataType()
        {
            // With no process chosen the node has no data type.
            if (ProcessProperty == null)
                return null;
            return ProcessProperty.ProcessDefinition.GetTypeDefinition();
        }
        #endregion
    }
}
