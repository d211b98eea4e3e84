/*
 * A process node that runs an external process definition and can originate a target variable.
 * Setting ExternalProcessDefinition raises change notifications for the node text, the navigation
 * flag and the definition itself, then calls UpdateDataType. The data type comes from GetDataType
 * through the definition's IServiceProcessDefinition form. Input and output assignment maps and an
 * external reference are held here, and each setter notifies only when a different value is
 * assigned. Disposal detaches the node as the origin of its target variable before base cleanup.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.ExternalService;
using MiriRa.Common;
using MiriRa.WebService;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
    public sealed class RunExternalProcessNode : VariableOriginatorNode
    {
		private IExternalProcessDefinition _externalProcessDefinition;
        private Dictionary<IVariableDefinition, IExpression> _inputVariableAssignments;
        private Dictionary<IVariableDefinition, IExpression> _outputVariableAssignments;
        private IExternalReferenceDefinition _externalReferenceDefinition;

		public override string FriendlyName
		{
			get { return "Run External Process"; }
		}

        public override string DefaultNodeText
        {
            get
            {
                if (ExternalProcessDefinition != null)
                {
                    // With a definition set, the text is its name run through
                    // AddSpaceBeforeUppercase followed by " (External)". Otherwise it falls back
                    // to FriendlyName.
                    return $"{ExternalProcessDefinition.Name.AddSpaceBeforeUppercase()} (External)";
                }
                return FriendlyName;
            }
        }

        public override bool HasNavigationMenuItems
        {
            get
            {
                // This returns false whatever the definition is, though the
                // ExternalProcessDefinition setter still raises a change notification for it.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the external process.
        /// </summary>
        /// <value>
        /// The external process.
        /// </value>
        public IExternalProcessDefinition ExternalProcessDefinition
		{
			get { return _externalProcessDefinition; }

			set
			{
                // object.Equals handles nulls, so assigning null to an already null definition
                // does nothing.
                if (Equals(_externalProcessDefinition, value))
                    return;

                _externalProcessDefinition = value;
                OnPropertyChanged(nameof(HasNavigationMenuItems));
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(ExternalProcessDefinition));
                // UpdateDataType runs after the field is assigned, because GetDataType reads
                // ExternalProcessDefinition.
                UpdateDataType();
			}
		}

        /// <summary>
        /// Gets or sets the input variables.
        /// </summary>
        /// <value>
        /// The input variables.
        /// </value>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments
        {
			get { return _inputVariableAssignments; }

			set
			{
                // Dictionary does not override Equals, so this compares references. Reassigning
                // the same instance after changing its contents raises no notification.
                if (Equals(InputVariableAssignments, value))
                    return;

				_inputVariableAssignments = value;
                OnPropertyChanged(nameof(InputVariableAssignments));
			}
		}

        /// <summary>
        /// Gets or sets the output variables.
        /// </summary>
        /// <value>
        /// The output variables.
        /// </value>
        public Dictionary<IVariableDefinition, IExpression> OutputVariableAssignments
        {
            get { return _outputVariableAssignments; }

            set
            {
                if (Equals(OutputVariableAssignments, value))
                    return;

                _outputVariableAssignments = value;
                OnPropertyChanged(nameof(OutputVariableAssignments));
            }
        }

        /// <summary>
        /// Gets or sets the External reference.
        /// </summary>
        /// <value>
        /// The External reference.
        /// </value>
        public IExternalReferenceDefinition ExternalReferenceDefinition
        {
            get { return _externalReferenceDefinition; }

            set
            {
                if (Equals(_externalReferenceDefinition, value))
                    return;

                _externalReferenceDefinition = value;
                OnPropertyChanged(nameof(ExternalReferenceDefinition));
            }
        }

        #region Constructors

        /// <summary>
        /// This constructor creates no connection points, unlike the diagram-context constructor
        /// below.
        /// </summary>
        public RunExternalProcessNode() { }

        public RunExternalProcessNode(IProcessDiagramContext diagramContext) : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        #endregion

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
		{
			// The node is removed as the assignment origin of TargetVariable before base cleanup,
			// and a failure in either step is logged and rethrown.
			try
			{
                // Removes this node as the assignment origin of the target variable.
                this.DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);

				base.Dispose();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "disposing run external process node");
				throw;
			}
		}

        /// <summary>
        /// Accepts the process node visitor.
        /// </summary>
        /// <param name="processNodeVisitor">The process node visitor.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Double dispatch: the visitor's overload for RunExternalProcessNode handles the
                // node, and exceptions are logged with the node and rethrown.
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);
                throw;
            }
        }

		/// <summary>
		/// Gets the data type.
		/// </summary>
		/// <returns></returns>
		protected override ITypeDefinition GetDataType()
        {
            if (ExternalProcessDefinition == null)
                return null;
            // A null definition gives a null data type. Otherwise the definition must also
            // implement IServiceProcessDefinition, or this cast throws InvalidCastException.
            return ((IServiceProcessDefinition)ExternalProcessDefinition).GetTypeDefinition();
        }        
    }
}
