/*
 * Models a process node that builds a list of UI parameters for a chosen process on a view element
 * container and stores it in the node's target variable. The container, the process property and
 * the parameter assignments are change-notifying properties. The container and the process
 * property also drive the node's caption, so their setters raise a change for DefaultNodeText too.
 * The node's data type is a lazily created list of UI parameter types. Disposing the node
 * withdraws it as the origin of its target variable before the base cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.View;

namespace MiriRa.Process
{
    public sealed class CreateUiParametersNode : VariableOriginatorNode
    {
        /// <summary>
        /// Cached result of GetDataType, built on the first request and reused afterwards.
        /// </summary>
        private ListTypeDefinition itemTypeDefinition;
        private IList<ParameterAssignmentItem> parameters;
        private IViewElementContainerDefinition viewElementContainerDefinition;
        private ProcessEntityDefinitionProperty processProperty;

        public CreateUiParametersNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            // Only this constructor creates connection points; the parameterless constructor below
            // does not.
            this.CreateConnectionPoints();
        }

        public CreateUiParametersNode()
        {
        }

        public override string FriendlyName => "Set Parameters";

        public override string DefaultNodeText
        {
            get
            {
                // A caption is built only when a target variable, a container and a process
                // property are all set; otherwise the generic FriendlyName is shown.
                if(!TargetVariable.IsNullOrEmpty() && viewElementContainerDefinition != null && processProperty != null)
                {
                    var builder = new StringBuilder();
                    if(processProperty.ProcessDefinition.Name == "OnLoadView")
                    {
                        // Example: the target variable Grid.Row.Navigation.UiParameters loses the
                        // suffix to become Grid.Row, is split on dots and yields "Set Parameters
                        // for Row (container display name)". Replace drops every occurrence of the
                        // suffix, not only a trailing one.
                        if(Convert.ToString(TargetVariable).Contains("."))
                        {
                            builder.AppendFormat("Set Parameters for {0} ({1})", Convert.ToString(TargetVariable).Replace(".Navigation.UiParameters", string.Empty).Split(new[] { '.' }).Last(), viewElementContainerDefinition.DisplayName);
                        }
                        else
                        {
                            // An undotted variable in OnLoadView gives a caption naming the
                            // process itself instead of a member.
                            builder.AppendFormat("Create Parameters for {0} in {1}", processProperty.ProcessDefinition.Name, viewElementContainerDefinition.DisplayName);
                        }
                    }
                    else
                    {
                        // Outside OnLoadView the verb is Set for a dotted variable path and Create
                        // for a plain variable, for example "Create Parameters for Save".
                        builder.AppendFormat("{0} Parameters for {1}", Convert.ToString(TargetVariable).Contains(".") ? "Set" : "Create", processProperty.ProcessDefinition.Name);
                    }
                    return Convert.ToString(builder);
                }
                return FriendlyName;
            }
        }

        public IList<ParameterAssignmentItem> Parameters
        {
            get { return this.parameters; }
            set
            {
                // An equal value returns early, so a no-op assignment raises no notification.
                // Parameters does not feed the caption, so only its own change is raised.
                if (Equals(this.Parameters, value))
                {
                    return;
                }

                this.parameters = value;
                OnPropertyChanged(nameof(Parameters));
            }
        }

        public IViewElementContainerDefinition ViewElementContainer
        {
            get { return this.viewElementContainerDefinition; }
            set
            {
                if (Equals(this.viewElementContainerDefinition, value))
                {
                    return;
                }

                this.viewElementContainerDefinition = value;
                // DefaultNodeText is raised alongside this property because the caption reads this
                // field.
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(ViewElementContainer));
            }
        }

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get { return this.processProperty; }
            set
            {
                if (Equals(this.processProperty, value))
                {
                    return;
                }

                this.processProperty = value;
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(ProcessProperty));
            }
        }

        public override void Dispose()
        {
            try
            {
                // The origin record is removed before the base cleanup. If removal throws,
                // base.Dispose is skipped and the exception is logged and rethrown.
                this.DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);

                base.Dispose();
            }
            catch (Exception ex)
            {
                var node = ExceptionLogger.Try(this.ToString);

                ExceptionLogger.LogException(ex, "disposing {0}", node);
                throw;
            }
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Passes this node to the visitor; a failure is logged with the node and rethrown.
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing create UI parameters node [{0}]", this);
                throw;
            }
        }

        protected override ITypeDefinition GetDataType()
        {
            // The list-of-UiParameter type is built on the first call and cached, so every later
            // call returns the same instance.
            return this.itemTypeDefinition ?? (this.itemTypeDefinition = new ListTypeDefinition(new UiParameterTypeDefinition()));
        }
    }
}
