/*
 * A save node that keeps an ordered list of entity expressions and locates the diagram's
 * current-user variable. The XML serializer fills the list through AddEntity. The translator reads
 * EntityExpressions and CurrentUserVariable and emits one save instruction per entity. The list's
 * contents also drive the node's default caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public sealed class SaveNode : NestableNode
    {
        public override string FriendlyName
        {
            get { return "Save"; }
        }

        /// <summary>
        /// With no entities this returns "Save". With one entity whose friendly name is Order it
        /// returns "Save Order", and with two or more it returns "Save Order and more...".
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                if (EntityExpressions.IsNullOrEmpty())
                {
                    return FriendlyName;
                }

                var builder = new StringBuilder();
                builder.AppendFormat("Save {0}", EntityExpressions.First().RetrieveFriendlyName(false));

                if (EntityExpressions.Count() > 1)
                {
                    builder.Append(" and more...");
                }

                return Convert.ToString(builder);
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced. It keeps insertion order and accepts
        /// duplicates.
        /// </summary>
        private readonly List<IExpression> entityExpressionsFields;

        /// <summary>
        /// Exposes the live list, so a caller holding this sequence sees later AddEntity and
        /// ClearEntities calls.
        /// </summary>
        public IEnumerable<IExpression> EntityExpressions
        {
            get
            {
                return entityExpressionsFields;
            }
        }

        /// <summary>
        /// Recomputed on every read. A variable flagged IsIdentityToken wins first. Otherwise it
        /// takes the first Input or InputOutput variable whose data type is named User and whose
        /// member name is CurrentUser. It returns null when neither exists or when the context has
        /// no variable definitions.
        /// </summary>
        public IVariableDefinition CurrentUserVariable
        {
            get
            {
                if (DiagramContextVariableDefinitions != null)
                {
                    var currentUserVariableDefinition = DiagramContextVariableDefinitions.FirstOrDefault(variable => variable.IsIdentityToken);

                    if (currentUserVariableDefinition == null)
                    {
                        currentUserVariableDefinition = DiagramContextVariableDefinitions.FirstOrDefault(
                            variable => (variable.VariableType == VariableType.Input || variable.VariableType == VariableType.InputOutput) &&
                                        variable.DataType.Name == "User" &&
                                        variable.MemberName == "CurrentUser");
                    }

                    return currentUserVariableDefinition;
                }

                return null;
            }
        }

        public SaveNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            // The list must exist before CreateConnectionPoints runs or anything else reads
            // EntityExpressions.
            this.entityExpressionsFields = new List<IExpression>();
            CreateConnectionPoints();
        }

        public void AddEntity(IExpression entityExpression)
        {
            try
            {
                this.entityExpressionsFields.Add(entityExpression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding entity [{0}] to list of entity expressions on node [{1}]", entityExpression, this);
                throw;
            }
        }

        public void ClearEntities()
        {
            try
            {
                this.entityExpressionsFields.Clear();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "clearing entity expressions on node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Double dispatch: the visitor's overload for SaveNode handles the node, and a visitor
        /// failure is logged with this node and rethrown.
        /// </summary>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "processing [{0}]", this);
                throw;
            }
        }
    }
}
