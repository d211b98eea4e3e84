using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a validation node that applies a set of one or more validation rules.
    /// </summary>
    public class ValidationNode : NestableNode
    {
        #region Properties

        /// <summary>
        /// Name of the process node.
        /// </summary>
        public override string FriendlyName { get { return "Validation"; } }

        /// <summary>
        /// Gets the default node text that should be displayed when the node unmodified.
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                // Null or empty validations fall back to the friendly name "Validation".
                if (!Validations.IsNotEmpty())
                    return FriendlyName;

                var defaultNodeText = new StringBuilder();

                // The text is the first validation's name with spaces added before capitals, plus
                // " and more..." when there are several. For example, "CheckAge" plus one more
                // becomes "Check Age and more...".
                defaultNodeText.Append(StringUtil.AddSpaceBeforeUppercase(this.Validations.First().Name));

                if (Validations.Count() > 1)
                    defaultNodeText.Append(" and more...");

                return Convert.ToString(defaultNodeText);
            }
        }

        /// <summary>
        /// Name of this group of validations
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;

                // The old name is deregistered before the new one is stored. Each name is exposed
                // as a variable originating from this node.
                DiagramContext.RemoveVariableAssignmentOrigin(this, name);
                this.name = value;
                OnPropertyChanged("Name");

                // Only a non-blank name becomes a variable, typed by a TestTypeDefinition with
                // that name.
                if (!string.IsNullOrWhiteSpace(Name))
                    DiagramContext.UpdateVariableAssignmentOrigin(this, null, Name, new TestTypeDefinition(Name));
            }
        }
        private string name;

        /// <summary>
        /// Gets or sets the validations that are to be performed if the condition is not met. 
        /// </summary>
        public IEnumerable<ExpressionProcessValidation> Validations
        {
            get { return this.validations; }
            set
            {
                if (Equals(Validations, value))
                    return;

                this.validations = value;
                // DefaultNodeText is derived from Validations, so it is notified as well.
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("Validations");
            }
        }
        private IEnumerable<ExpressionProcessValidation> validations;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="ValidationNode"/> class.
        /// </summary>
        /// <param name="diagramContext">The <see cref="IProcessDiagramContext"/> of the node.</param>
        public ValidationNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="ValidationNode"/> class.
        /// </summary>
        public ValidationNode()
        {
        }

        #endregion

        /// <summary>
        /// Disposes of the ValidationNode and is overridden to cleanup outside variables.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // This drops the variable origin registered under the group name.
                DiagramContext.RemoveVariableAssignmentOrigin(this, name);
                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Accepts an <see cref="IProcessNodeVisitor"/> instance.
        /// </summary>
        /// <param name="processNodeVisitor">The <see cref="IProcessNodeVisitor"/> instance.</param>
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
    }
}
