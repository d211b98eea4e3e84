/*
 * Represents a diamond-shaped decision node whose BooleanExpression drives both its displayed
 * question text and its translation into a conditional. The diagram-context constructor adds four
 * decision connection points and a fresh expression; the parameterless constructor sets neither.
 * Replacing the expression raises change notifications for the expression and for the derived
 * text, and outbound connections are capped at two.
 */
namespace MiriRa.Process
{
	using Renravel.Common;
	using System;
	using System.Windows;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using MiriRa.Expression;
	using Mindscape.WpfDiagramming;
	using Mindscape.WpfDiagramming.FlowDiagrams;

	public sealed class DecisionNode : NestableNode
	{
		private BooleanExpression booleanExpression;

		#region Overrides of WpfDiagramItem

		public override Size DefaultSize => NodeSizes.DefaultDiamondShapeSize;

		#endregion

		#region Overrides of ProcessNodeBase
		/// <summary>
		/// New connections can be started only while fewer than two lead out: with none or one this
		/// is true, and with two it is false.
		/// </summary>
		public override bool CanOriginateNewConnections => this.OutboundConnectedNodes.Count < 2;

		public override string FriendlyName => "Decision";

		#endregion

		public override string DefaultNodeText
		{
			get
			{
				// Operators with no operands get fixed text, while type checks and missing checks
				// use the left side's friendly name. The rest combine both sides around the
				// operator symbol; for instance, left Count, symbol > and right 5 read as "Count >
				// 5?".
				switch (BooleanExpression.OperatorType)
				{
					case BooleanOperatorType.None:
						return FriendlyName;
					case BooleanOperatorType.IsOnLastItem:
						return "Is on last item?";
					case BooleanOperatorType.IsNotOnLastItem:
						return "Is not on last item?";
					case BooleanOperatorType.ErrorsExist:
						return "Errors exist?";
					case BooleanOperatorType.ErrorsDoNotExist:
						return "Errors do not exist?";
					case BooleanOperatorType.IsInstanceOfType:
						return $"{ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.LeftHandSideExpression, false)} is a/an {BooleanExpression.TypeCheckTypeDefinition.IfNotNull(typeDefinition=> typeDefinition.Name)}?";
					case BooleanOperatorType.IsNotInstanceOfType:
						return $"{ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.LeftHandSideExpression, false)} is not a/an {BooleanExpression.TypeCheckTypeDefinition.IfNotNull(typeDefinition => typeDefinition.Name)}?";
					case BooleanOperatorType.IsMissing:
						return $"{ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.LeftHandSideExpression, false)} missing?";
					case BooleanOperatorType.IsNotMissing:
						return $"{ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.LeftHandSideExpression, false)} exists?";
					default:
						return
							$"{ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.LeftHandSideExpression, false)} {this.BooleanExpression.OperatorType.GetSymbol()} {ExpressionFriendlyNameRetriever.RetrieveFriendlyName(this.BooleanExpression.RightHandSideExpression, true)}?";
				}			
			}
		}

		public BooleanExpression BooleanExpression
		{
			get => this.booleanExpression;
			set
			{
				// Assigning an equal expression returns early without notifications. Otherwise
				// DefaultNodeText is announced as changed, because it is computed from the
				// expression; changes made inside the existing expression object do not pass
				// through this setter.
				if (object.Equals(this.booleanExpression, value))
				{
					return;
				}

				this.booleanExpression = value;
				this.OnPropertyChanged(nameof(DefaultNodeText));
				this.OnPropertyChanged(nameof(this.BooleanExpression));
				
			}
		}

		public DecisionNode()
		{
		}

		public DecisionNode(IProcessDiagramContext diagramContext)
			:base(diagramContext)
		{
			this.CreateConnectionPoints();
			this.BooleanExpression = new BooleanExpression();
		}

		#region Overrides of ProcessNodeBase

		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				// Double dispatch: the visitor's overload for DecisionNode does the work, and any
				// failure is logged with this node and rethrown unchanged.
				processNodeVisitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing decision node [{0}]", this);
				throw;
			}
		}

		#endregion

		#region Overrides of WpfDiagramItem

		protected override void CreateConnectionPoints()
		{
			try
			{
				this.ConnectionPoints.Add(new BooleanDecisionConnectionPoint(this, Edge.Top));
				this.ConnectionPoints.Add(new BooleanDecisionConnectionPoint(this, Edge.Left));
				this.ConnectionPoints.Add(new BooleanDecisionConnectionPoint(this, Edge.Bottom));
				this.ConnectionPoints.Add(new BooleanDecisionConnectionPoint(this, Edge.Right));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating default connection points");
				throw;
			}
		}

		#endregion
	}
}
