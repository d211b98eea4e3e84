/*
 * Defines a diagram node that assigns a source expression to a target variable while declaring a
 * chosen target data type for that variable. Changing either setting raises notifications for both
 * the property and the node text derived from it. The node reports CreateAsType as the data type
 * of the variable it originates. On disposal it passes itself and its target variable to the
 * diagram context before base disposal runs.
 */
using System;

using Mindscape.WpfDiagramming;

using Renravel.Common;
using Renravel.Common.Utility;

using MiriRa.Expression;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public sealed class CreateFromNode: VariableOriginatorNode
	{
		private IExpression fromExpression;
		private ITypeDefinition dataType;

		[PropertyBrowsable(false)]
		public override string FriendlyName => "Create From";

		[NodeText(NodeTextPositionType.Inside)]
		public override string DefaultNodeText
		{
			// The conversion text is shown only when the source expression, the type and the
			// target variable are all set. Otherwise the node falls back to "Create From".
			get 
			{
				if (FromExpression != null && CreateAsType != null && !TargetVariable.IsNullOrEmpty())
				{
					return string.Format("Convert {0} to {1}", ExpressionFriendlyNameRetriever.RetrieveFriendlyName(FromExpression), ExpressionFriendlyNameRetriever.RetrieveFriendlyName(TargetVariable));
				}

				return FriendlyName; 
			}
		}

		public IExpression FromExpression
		{
			get { return fromExpression; }
			set
			{
				// An unchanged value returns early, so no change notifications are raised.
				if (Equals(fromExpression, value)) { return; }

				fromExpression = value; 

				// DefaultNodeText is derived from this value, so it is announced as changed as
				// well.
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("FromExpression");
			}
		}

		public ITypeDefinition CreateAsType
		{
			get { return dataType; }

			set
			{
				if (Equals(dataType, value)) { return; }

				dataType = value; 

				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("CreateAsType");
			}
		}

		public CreateFromNode(IProcessDiagramContext diagramContext)
			: base(diagramContext) 
		{
			CreateConnectionPoints();
		}

		/// <summary>
		/// This constructor passes no diagram context to the base and skips CreateConnectionPoints.
		/// </summary>
		public CreateFromNode() { }

		public override void Dispose()
		{
			try
			{
				// The context call runs before base.Dispose, while this node and its
				// TargetVariable are still available.
				DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);

				base.Dispose();
			}

			catch (Exception exception)
			{
				string node = ExceptionLogger.Try(ToString);
				ExceptionLogger.LogException(exception, "disposing " + node);
				// A bare throw rethrows the original exception with its stack trace intact after
				// logging.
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
				ExceptionLogger.LogException(exception, "processing create node [{0}]", this);
				throw;
			}
		}

		protected override ITypeDefinition GetDataType()
		{
			// The variable's type is the selected CreateAsType, not the type of FromExpression.
			return CreateAsType;
		}
	}
}
