/*
 * Represents a diagram node that deletes one or more entities, each given as an expression. The
 * expressions are kept in an internal list in the order they were added. They can be changed only
 * through AddEntity and ClearEntities. The node text names the first entity and marks any extra
 * ones. CurrentUserVariable picks from the diagram context's variables the one that stands for the
 * current user. The translator attaches that variable to each delete instruction it produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Mindscape.WpfDiagramming;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public sealed class DeleteNode: NestableNode
	{
		private readonly List<IExpression> entities;

		[PropertyBrowsable(false)]
		public override string FriendlyName => "Delete";

		[PropertyBrowsable(false)]
		public override string DefaultNodeText
		{
			get
			{
				// A null or empty list gives the plain "Delete" text.
				if (EntityExpressions.IsNullOrEmpty()) { return FriendlyName; }

				StringBuilder text = new StringBuilder();
				text.AppendFormat("Delete {0}", ExpressionFriendlyNameRetriever.RetrieveFriendlyName(EntityExpressions.First()));

				// For example, three entities give "Delete <first entity> and more...", while one
				// entity gives just "Delete <first entity>".
				if (EntityExpressions.Count() > 1) 
				{
					text.Append(" and more...");
				}

				return Convert.ToString(text);
			}
		}

		public IEnumerable<IExpression> EntityExpressions
		{
			// The internal list itself is returned as IEnumerable, not a copy.
			get { return entities; }
		}

		[PropertyBrowsable(false)]
		public IVariableDefinition CurrentUserVariable
		{
			get
			{
				if (DiagramContextVariableDefinitions != null)
				{
					// A variable flagged IsIdentityToken takes precedence. Only when none exists
					// is the first Input or InputOutput variable considered whose data type is
					// named "User" and whose member name is "CurrentUser".
					IVariableDefinition variableDefinition = DiagramContextVariableDefinitions.FirstOrDefault(variable => variable.IsIdentityToken) ??
					                                         DiagramContextVariableDefinitions.FirstOrDefault(variable => (variable.VariableType == VariableDefinition.VariableType.Input || variable.VariableType == VariableDefinition.VariableType.InputOutput)
					                                                                                                                                           && variable.DataType.Name == "User" && variable.MemberName == "CurrentUser");

					return variableDefinition;
				}

				// Without variable definitions there is no current user, and callers receive null.
				return null;
			}
		}

		public DeleteNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			// The list is created before connection points, so EntityExpressions is never null on
			// a node built here.
			entities = new List<IExpression>();

			CreateConnectionPoints();
		}

		public void AddEntity(IExpression entityExpression)
		{
			try
			{
				// Null and duplicate expressions are accepted as they are. In translation, each
				// entry yields its own delete instruction.
				entities.Add(entityExpression);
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
				entities.Clear();
			}

			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "clearing entity expressions on node [{0}]", this);
				throw;
			}
		}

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
