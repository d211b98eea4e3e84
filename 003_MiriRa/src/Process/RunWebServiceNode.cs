namespace MiriRa.Process
{
    using Renravel.Common;
    using Renravel.Common.Utility;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;
    using System.Collections.Generic;
    using System;

    /// <summary>A run web service node.</summary>
    /// <seealso cref="T:MiriRa.Process.VariableOriginatorNode" />
    public sealed class RunWebServiceNode : VariableOriginatorNode
    {
        /// <summary>Gets the friendly name of the node.</summary>
        /// <value>The name of the friendly.</value>
        public override string FriendlyName => "Run Web Service";

        /// <summary>Gets the default node text.</summary>
        /// <value>The default node text.</value>
        public override string DefaultNodeText => this.ServiceProcessDefinition != null ? string.Format("{0} (Service)", this.ServiceProcessDefinition.Name.AddSpaceBeforeUppercase()) : this.FriendlyName;

        /// <summary>Gets a value indicating whether this object has navigation menu items.</summary>
        /// <value>true if this object has navigation menu items, false if not.</value>
        public override bool HasNavigationMenuItems => false;

        /// <summary>Gets or sets a value indicating whether the run web service node belongs to a trigger. </summary>
        /// <value>true if run this script as trigger, false if not.</value>
        private bool runAsEvent;
        public bool RunAsEvent
        {
            get
            {
                return this.runAsEvent;
            }
            set
            {
                // Setting the same value returns early, so PropertyChanged is raised only on a
                // real change.
                if (this.runAsEvent == value)
                {
                    return;
                }

                this.runAsEvent = value;
                this.OnPropertyChanged(nameof(this.RunAsEvent));
            }
        }

        /// <summary>Gets or sets a value indicating whether the run web service node validations should be suppressed. </summary>
        /// <value>true if suppress validations, false if not.</value>
        private bool suppressValidations;
        public bool SuppressValidations
        {
            get
            {
                return this.suppressValidations;
            }
            set
            {
                if (this.suppressValidations == value)
                {
                    return;
                }

                this.suppressValidations = value;
                this.OnPropertyChanged(nameof(this.SuppressValidations));
            }
        }

        private IServiceReferenceDefinition nodeReferenceDefinition;
        public IServiceReferenceDefinition ServiceReferenceDefinition
        {
            get => this.nodeReferenceDefinition;

            set
            {
                // Equals is the static object.Equals, so two nulls count as equal and a null field
                // is never dereferenced.
                if (Equals(this.nodeReferenceDefinition, value))
                {
                    return;
                }

                this.nodeReferenceDefinition = value;
                this.OnPropertyChanged(nameof(this.ServiceReferenceDefinition));
            }
        }


        private IWebServiceProcessDefinition serviceProcessDefinition;
        public IWebServiceProcessDefinition ServiceProcessDefinition
        {
            get => this.serviceProcessDefinition;

            set
            {
                if (Equals(this.serviceProcessDefinition, value))
                {
                    return;
                }

                this.serviceProcessDefinition = value;
                // HasNavigationMenuItems and DefaultNodeText are computed from other state, so
                // their change notices are raised here by hand. DefaultNodeText changes whenever
                // the service definition does.
                this.OnPropertyChanged(nameof(this.HasNavigationMenuItems));
                this.OnPropertyChanged(nameof(this.DefaultNodeText));
                this.OnPropertyChanged(nameof(this.ServiceProcessDefinition));

                // re-evaluate the node update
                this.UpdateDataType();
            }
        }

        /// <summary>Gets or sets the input variable assignments.</summary>
        /// <value>The input variable assignments.</value>
        private Dictionary<MiriRa.TypeDefinition.IVariableDefinition, IExpression> inputVariableAssignments;
        public Dictionary<MiriRa.TypeDefinition.IVariableDefinition, IExpression> InputVariableAssignments
        {
            get => this.inputVariableAssignments;

            set
            {
                // This compares dictionary references, not their contents. Editing the same
                // dictionary in place raises no notice.
                if (Equals(this.InputVariableAssignments, value))
                {
                    return;
                }

                this.inputVariableAssignments = value;
                this.OnPropertyChanged(nameof(this.InputVariableAssignments));
            }
        }

        /// <summary>Gets or sets the output variable assignments.</summary>
        /// <value>The output variable assignments.</value>
        private Dictionary<MiriRa.TypeDefinition.IVariableDefinition, IExpression> outputVariableAssignments;
        public Dictionary<MiriRa.TypeDefinition.IVariableDefinition, IExpression> OutputVariableAssignments
        {
            get => this.outputVariableAssignments;

            set
            {
                if (Equals(this.OutputVariableAssignments, value))
                {
                    return;
                }

                this.outputVariableAssignments = value;
                this.OnPropertyChanged(nameof(this.OutputVariableAssignments));
            }
        }

        /// <summary>
        /// This constructor has no diagram context and creates no connection points. The
        /// context-taking constructor below is the one that does both.
        /// </summary>
        public RunWebServiceNode()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="RunWebServiceNode"/> class.</summary>
        /// <param name="diagramContext">Context for the diagram.</param>
        public RunWebServiceNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            this.CreateConnectionPoints();
        }

        /// <summary>Releases the unmanaged resources used by the MiriRa.Process.RunWebServiceNode and
        /// optionally releases the managed resources.</summary>
        public override void Dispose()
        {
            try
            {
                // Remove assignment origin
                this.DiagramContext.RemoveVariableAssignmentOrigin(this, this.TargetVariable);
                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing run web service node");
                throw;
            }
        }

        /// <summary>Accepts the given visitor.</summary>
        /// <param name="processNodeVisitor">The process node visitor.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);
                throw;
            }
        }

        /// <summary>Gets the data type or null if there is not one.</summary>
        /// <returns>A ITypeDefinition.</returns>
        protected override ITypeDefinition GetDataType()
        {
            // Null means no data type until a service process is chosen.
            if (this.ServiceProcessDefinition == null)
            {
                return null;
            }

            return this.ServiceProcessDefinition.GetTypeDefinition();
        }
    }
}
