/*
 * Serves as the editing context of one process diagram. It holds the process definition and an
 * optional explicit operating context, and it passes every variable operation to a private
 * VariableContext; any exception is logged and then rethrown. Each read of OperatingContext works
 * the context out again from the process definition and the current project, then wraps it
 * according to the owner's model type. Each read of VariableDefinitions first refreshes the
 * available enumerations from that context, so the collection follows whichever context is
 * current. The setters raise PropertyChanged for the derived properties, so bound views read them
 * again.
 */
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VariableContext = MiriRa.Process.VariableContext;

namespace MiriRa.Process
{
    public class ProcessDiagramContext : IProcessDiagramContext
    {
        /// <summary>
        /// Holds every variable registration; it is set only by a constructor, so a clone gets its
        /// own copy instead of sharing this one.
        /// </summary>
        private readonly VariableContext innerVariableContext;
        /// <summary>
        /// Explicitly assigned context; null means the getter derives one from the project. The
        /// getter never writes to this field.
        /// </summary>
        private IOperatingContext operatingContext;

        #region Public events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public properties
        private IProcessDefinition processDefinition;

        public IProcessDefinition ProcessDefinition
        {
            get => processDefinition;
            set
            {
                // Assigning the same definition again raises no notifications.
                if (Equals(processDefinition, value))
                {
                    return;
                }

                processDefinition = value;
                // OwnerModelDefinition, OperatingContext and VariableDefinitions are all derived
                // from the process definition, so each is announced before ProcessDefinition
                // itself.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OwnerModelDefinition)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OperatingContext)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VariableDefinitions)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessDefinition)));
            }
        }

        /// <summary>
        /// Dereferences ProcessDefinition, so it throws while no definition has been assigned.
        /// </summary>
        public IModelDefinition OwnerModelDefinition => ProcessDefinition.Owner;

        public IOperatingContext OperatingContext
        {
            get
            {
                // A stored ImplementationProjectContext is treated like an unset one. A process
                // from a library other than the project's implementation library then gets a
                // library project context instead.
                if (operatingContext == null || operatingContext is MiriRa.BoundedContext.ImplementationProjectContext)
                {
                    if (ProcessDefinition != null && ProcessDefinition.LibraryDefinition != null
                        && !Equals(ProjectDefinition.Current.ImplementationLibrary, ProcessDefinition.LibraryDefinition))
                    {
                        // The new LibraryProjectContext is returned but not stored, so it is built
                        // again on every read.
                        return SetOperatingContext(
                            new MiriRa.BoundedContext.LibraryProjectContext(ProjectDefinition.Current));
                    }
                }

                // Any other explicitly assigned context is used as is, only wrapped by
                // SetOperatingContext.
                if (operatingContext != null)
                {
                    return SetOperatingContext(operatingContext);
                }

                // Fallback: a library project uses the process's library context, any other
                // project type uses the project's own context. In a library project this
                // dereferences ProcessDefinition.LibraryDefinition, so both must be set.
                return SetOperatingContext(ProjectDefinition.Current.ProjectType == Renravel.Dal.Interface.DataCarrier.Project.ProjectType.Library
                    ? ProcessDefinition.LibraryDefinition.Context
                    : ProjectDefinition.Current.Context);
            }
            set
            {
                if (Equals(operatingContext, value))
                {
                    return;
                }

                operatingContext = value;
                // The available enumerations depend on the operating context, so
                // VariableDefinitions is announced as changed too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VariableDefinitions)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OperatingContext)));
            }
        }

        public MiriRa.VariableDefinition.IVariableDefinitionCollection VariableDefinitions
        {
            get
            {
                // Runs on every read, so callers such as ParseExpression always see enumerations
                // for the context as it is resolved now.
                innerVariableContext.UpdateAvailableEnumerations(OperatingContext);
                return innerVariableContext.VariableDefinitions;
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Starts with an empty variable context and no process definition.
        /// </summary>
        public ProcessDiagramContext()
        {
            innerVariableContext = new VariableContext();
        }

        /// <summary>
        /// Used only by Clone to adopt an already cloned variable context.
        /// </summary>
        private ProcessDiagramContext(VariableContext context)
        {
            innerVariableContext = context;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Pulls the variables from the process definition and passes them through
        /// UpdateInputOutputVariables, which also rebuilds the shortcut variables. Requires
        /// ProcessDefinition to be set.
        /// </summary>
        public void RefreshInputOutputVariables()
        {
            try
            {
                UpdateInputOutputVariables(ProcessDefinition.RetrieveInputOutputVariables());
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"refreshing input/output variables");
                throw;
            }
        }

        public IExpression ParseExpression(string expression)
        {
            try
            {
                // Reading VariableDefinitions refreshes enumerations first, so the parser sees
                // variables and enumerations that match the OperatingContext passed with them.
                return ExpressionParser.Current.Parse(expression, VariableDefinitions, OperatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"parsing expression [{0}]", expression);
                throw;
            }
        }

        public void UnRegisterVariable(string variableName)
        {
            try
            {
                innerVariableContext.UnRegisterVariable(variableName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"unregistering variable [{0}]", variableName);
                throw;
            }
        }

        public void UnRegisterVariable(IExpression variableExpression)
        {
            try
            {
                // The expression's text, through Convert.ToString, is used as the variable name. A
                // failure is logged by the string overload and again here.
                UnRegisterVariable(Convert.ToString(variableExpression));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"unregistering variable [{0}]", variableExpression);
                throw;
            }
        }

        public object Clone()
        {
            try
            {
                // The variable context is cloned against the current OperatingContext. The new
                // instance gets neither ProcessDefinition nor an explicit operating context, so
                // both must be assigned before its context-dependent members are used.
                return new ProcessDiagramContext(innerVariableContext.Clone(OperatingContext) as VariableContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"cloning variable context");
                throw;
            }
        }

        public IVariableDefinition FindVariable(string variableName)
        {
            try
            {
                return innerVariableContext.FindVariable(variableName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"finding variable [{0}]", variableName);
                throw;
            }
        }

        public IVariableDefinition FindVariable(IExpression variableExpression)
        {
            try
            {
                return FindVariable(Convert.ToString(variableExpression));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"finding variable [{0}]", variableExpression);
                throw;
            }
        }

        public void RegisterLocalVariable(string variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin)
        {
            try
            {
                innerVariableContext.RegisterLocalVariable(variableName, dataType, assignmentOrigin);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"registering local variable [{0}] of type [{1}] originating from node [{2}]",
                    variableName, dataType, assignmentOrigin);
                throw;
            }
        }

        public void RegisterVariable(string variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin, VariableType variableType)
        {
            try
            {
                // Like RegisterLocalVariable, but the caller chooses the VariableType.
                innerVariableContext.RegisterVariable(variableName, dataType, assignmentOrigin, variableType);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"registering local variable [{0}] of type [{1}] originating from node [{2}]",
                    variableName, dataType, assignmentOrigin);
                throw;
            }
        }

        public void RemoveVariableAssignmentOrigin(IProcessNode assignmentOriginator, string variableName)
        {
            try
            {
                innerVariableContext.RemoveVariableAssignmentOrigin(assignmentOriginator, variableName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"removing node [{0}] as originator of variable [{1}]",
                    assignmentOriginator, variableName);
                throw;
            }
        }

        public void RemoveVariableAssignmentOrigin(IProcessNode assignmentOriginator, IExpression variableExpression)
        {
            try
            {
                RemoveVariableAssignmentOrigin(assignmentOriginator, Convert.ToString(variableExpression));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"removing node [{0}] as originator of variable [{1}]",
                    assignmentOriginator, variableExpression);
                throw;
            }
        }

        public List<IVariableDefinition> RetrieveInputOutputVariables()
        {
            try
            {
                return innerVariableContext.RetrieveInputOutputVariables();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"retrieving input/output variables");
                throw;
            }
        }

        public void UpdateInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                // Shortcut variables are generated only after the input/output set is replaced, so
                // they are derived from the new set.
                innerVariableContext.UpdateInputOutputVariables(variableDefinitions);
                innerVariableContext.GenerateShortcutVariables();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"updating input/output variables");
                throw;
            }
        }


        public void UpdateVariableAssignmentOrigin(IProcessNode assignmentOriginator, string originalVariableName, string newVariableName, MiriRa.TypeDefinition.ITypeDefinition dataType)
        {
            try
            {
                // Lets one node rename and retype the variable it assigns in a single call.
                innerVariableContext.UpdateVariableAssignmentOrigin(assignmentOriginator, originalVariableName, newVariableName, dataType);
            }
            catch (Exception ex)
            {
                var message = $"updating assignment origin of variable {originalVariableName} with new name {newVariableName} and type [{dataType}] originating from node [{assignmentOriginator}].";
                ExceptionLogger.LogException(ex, message);
                throw;
            }
        }

        #endregion
        #region Protected members

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is read once through the null-conditional, so a missing subscriber is
            // simply skipped.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
        /// <summary>
        /// Despite its name this stores nothing; it returns the given context wrapped for the
        /// owner's model type. Screen and EmbeddedScreen owners get a view-container wrapper (the
        /// owner must implement IViewElementContainerDefinition or the cast throws). Entity types
        /// get an entity wrapper and transfer types a data-transfer wrapper. Any other owner, or a
        /// missing definition or owner, leaves the context unchanged. Each call builds a new
        /// wrapper.
        /// </summary>
        private IOperatingContext SetOperatingContext(IOperatingContext operatingContext)
        {
            var handleOperatingContext = operatingContext;
            if (ProcessDefinition != null && ProcessDefinition.Owner != null)
            {
                if (ProcessDefinition.Owner.ModelType
                    .HasAnyMatch(ModelType.Screen, ModelType.EmbeddedScreen))
                {
                    handleOperatingContext = new ViewElementContainerProcessEditorOperatingContext(operatingContext, (MiriRa.View.IViewElementContainerDefinition)ProcessDefinition.Owner);
                }
                else if (ProcessDefinition.Owner.ModelType == ModelType.EntityType)
                {
                    handleOperatingContext = new EntityEditorOperatingContext(operatingContext);
                }
                else if (ProcessDefinition.Owner.ModelType == ModelType.TransferType)
                {
                    handleOperatingContext = new DataTransferEditorOperatingContext(operatingContext);
                }
            }

            return handleOperatingContext;
        }
    }
}
