/*
 * Models a diagram node that assigns the value of an expression to a target variable. The
 * expression is kept as text in m_FormattedExpression and parsed lazily through the diagram
 * context into m_EvaluationExpression. Setting the text clears that parsed cache, raises change
 * notifications and calls UpdateDataType. GetDataType takes its result from the parsed expression.
 * Disposing removes the node as an assignment origin of its target variable before base disposal.
 */
using System;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;


namespace MiriRa.Process
{
	public sealed class EvaluationNode : VariableOriginatorNode
	{
		public override string FriendlyName
		{
			get { return "Evaluation"; }
		}


		public override string DefaultNodeText
		{
			get
			{
				// The "Evaluate x" caption needs both a parsed expression and a non-empty target
				// variable. Otherwise the plain friendly name is shown.
				if (EvaluationExpression != null && TargetVariable.IsNullOrEmpty() == false)
					return string.Format("Evaluate {0}", ExpressionFriendlyNameRetriever.RetrieveFriendlyName(TargetVariable));

				return FriendlyName;
			}
		}


		public string FormattedExpression
		{
			get
			{
				// On each read, non-empty text is parsed again and compared with the cached
				// expression. If they differ, the text is rewritten from the cached expression's
				// string form, so the two stay in step.
				if (m_FormattedExpression.IsNotEmpty() && EvaluationExpression.Equals(DiagramContext.ParseExpression(m_FormattedExpression)) == false)
					m_FormattedExpression = Convert.ToString(EvaluationExpression);

				return m_FormattedExpression;
			}

			set
			{
				// Ordinal comparison makes the setter a no-op for identical text, so no
				// notifications are raised and no type update happens.
				if (string.Equals(m_FormattedExpression, value, StringComparison.Ordinal))
					return;

				m_FormattedExpression = value;

				// Clearing the cache makes EvaluationExpression parse the new text again the next
				// time it is read, so the listeners told below already see the new expression.
				m_EvaluationExpression = null;

				OnPropertyChanged("EvaluationExpression");
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("FormattedExpression");

				UpdateDataType();
			}
		}
		private string m_FormattedExpression;


		public IExpression EvaluationExpression
		{
			get
			{
				// Text is parsed once and the result is cached until the FormattedExpression
				// setter clears it. Empty text yields null.
				if (m_EvaluationExpression == null && m_FormattedExpression.IsNotEmpty())
				{
					m_EvaluationExpression = DiagramContext.ParseExpression(m_FormattedExpression);
				}

				return m_EvaluationExpression;
			}
		}
		private IExpression m_EvaluationExpression;


		public EvaluationNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			CreateConnectionPoints();
		}


		/// <summary>
		/// Unlike the constructor that takes a diagram context, this one creates no connection
		/// points.
		/// </summary>
		public EvaluationNode()
		{

		}


		public override void Dispose()
		{
			try
			{
				// The origin record for TargetVariable is removed before base.Dispose runs.
				DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);

				base.Dispose();
			}
			catch (Exception ex)
			{
				var itemDescription = ExceptionLogger.Try(() => ToString());

				ExceptionLogger.LogException(ex, "disposing " + itemDescription);

				throw;
			}
		}


		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "processing evaluation node [{0}]", this);

				throw;
			}
		}


		/// <summary>
		/// Returns null when there is no parsed expression or when the expression has no data type.
		/// </summary>
		protected override ITypeDefinition GetDataType()
		{
			if (EvaluationExpression != null && EvaluationExpression.DataType != null)
				return EvaluationExpression.DataType;

			return null;
		}
	}
}
