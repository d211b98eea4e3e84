using Renravel.Common;

namespace MiriRa.Expression
{
	/// <summary>
	/// Provides access by enumeration.
	/// </summary>
	public class EnumerationExpression : MemberAccessComponent, IEnumerationExpression
	{
		private string _enumerationName;
		private string _enumerationValue;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id
		{
			get
			{
				// Enumeration nodes report ENUMERATION_STATEMENT, which is also the highest ID
				// that AstNodeId accepts.
				return AstNodeId.ENUMERATION_STATEMENT;
			}
		}

		/// <summary>
		/// Gets and sets the identifier that identifies the enumeration.
		/// </summary>
		public string EnumerationName 
		{
			get 
			{
				return _enumerationName;
			}
			set 
			{
				_enumerationName = value;
			}
		}

		/// <summary>
		/// Gets and sets the value of the identifier.
		/// </summary>
		public string EnumerationValue 
		{
			get 
			{
				return _enumerationValue;
			}
			set 
			{
				_enumerationValue = value;
			}
		}

		/// <summary>
		/// Accepts an instance of IExpressionVisitor for processing.
		/// </summary>
		/// <param name="visitor">The processing visitor.</param>
		public override void Accept(IExpressionVisitor visitor)
		{
			try
			{
				// Visitors receive the node even though it is also a member-access component;
				// ExpressionTranslationKeyVisitor ignores it.
				visitor.Visit(this);
			}
			catch (System.Exception exception)
			{
				ExceptionLogger.LogException(exception, "processing enumeration expression [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// The to-string method.
		/// </summary>
		public override string ToString()
		{
			// This gives "name:value", and null parts become empty strings, so two nodes are equal
			// under Expression.Equals when these strings match.
			return EnumerationName + ":" + EnumerationValue;
		}
	}
}
