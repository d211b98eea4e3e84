using System;
using Renravel.Common;

namespace MiriRa.Expression
{
	/// <summary>
	/// Provides invocations of a system-level entity.
	/// </summary>
	public class SystemEnumerationExpression : Expression, ISystemEnumerationExpression
	{
		private MemberAccessComponent _astPropertyChain;

		private IdentifierExpression _astRoot;

		private SystemEnumerationType _enumerationType;

		/// <summary>
		/// Gets the SystemEnumerationType - the type of system enumeration being invoked.
		/// </summary>
		public SystemEnumerationType EnumerationType
		{
			get
			{
				return _enumerationType;
			}

			private set
			{
				_enumerationType = value;
			}
		}

		/// <summary>
		/// Gets and sets the root identifier.
		/// </summary>
		public IIdentifierExpression Root
		{
			get 
			{ 
				return AstRoot;
			}

			set 
			{
				// The cast throws InvalidCastException for any other IIdentifierExpression
				// implementation.
				AstRoot = (IdentifierExpression)value;
			}
		}

		/// <summary>
		/// Gets and sets the root identifier.
		/// </summary>
		public IdentifierExpression AstRoot
		{
			get 
			{ 
				return _astRoot;
			}

			set 
			{
				_astRoot = value;

				// The enumeration type follows the root identifier's text, so assigning a null
				// root throws here before the chain is relinked.
				EnumerationType = _astRoot.StringValue.ToEnum<SystemEnumerationType>();   // this should be treated as read-only

				// This re-parents the chain to the new root, so the chain and root can be assigned
				// in either order.
				UpdatePropertyChain();
			}
		}

		/// <summary>
		/// Gets and sets the MemberAccessComponent chain.
		/// </summary>
		public MemberAccessComponent AstPropertyChain
		{
			get
			{
				return _astPropertyChain;
			}
			set
			{
				_astPropertyChain = value;
				// A chain assigned before any root gets a null parent until the root is set.
				UpdatePropertyChain();
			}
		}

		/// <summary>
		/// Gets and sets the MemberAccessComponent chain.
		/// </summary>
		public IMemberAccessComponent PropertyChain
		{
			get
			{
				return AstPropertyChain;
			}

			set
			{
				// The cast throws for IMemberAccessComponent implementations that do not derive
				// from MemberAccessComponent.
				AstPropertyChain = (MemberAccessComponent)value;
			}
		}

		/// <summary>
		/// The to-string method.
		/// </summary>
		public override string ToString()
		{
			// This produces "root:chain"; a null part becomes an empty string, so only the colon
			// is guaranteed.
			return Convert.ToString(Root) + ":" + Convert.ToString(PropertyChain);
		}

		/// <summary>
		/// Accepts an instance of IExpressionVisitor for processing.
		/// </summary>
		/// <param name="visitor">The processing visitor.</param>
		public override void Accept(IExpressionVisitor visitor)
		{
			try
			{
				visitor.Visit(this);
			}
			catch (System.Exception exception)
			{
				ExceptionLogger.LogException(exception, "processing system enumeration expression [{0}]", this);
				throw;
			}
		}

		private void UpdatePropertyChain()
		{
			if (PropertyChain != null)
			{
				PropertyChain.ParentExpression = Root;
			}
		}
	}
}
