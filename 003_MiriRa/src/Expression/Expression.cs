using System;
using System.Collections.Generic;
using MiriRa.Common;
using ActiproSoftware.Text.Parsing.Implementation;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
	/// <summary>
	/// A base type for all expressions.
	/// </summary>
	public abstract class Expression : AstNodeBase, IExpression
	{
		/// <summary>
		/// This holds the wrapped type; DataType unwraps it on each read.
		/// </summary>
		private ITypeDefinition _dataType;
		private List<INamespaceProvider> _referencePaths;
		private List<string> _dataTypeErrors;
		private string _errorMessage;

		/// <summary>
		/// Accepts a visitor for an expression.
		/// </summary>
		public abstract void Accept(IExpressionVisitor visitor);

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id
		{
			get
			{
				return AstNodeId.EXPRESSION;
			}
		}

		/// <summary>
		/// Gets the reference paths.
		/// </summary>
		public List<INamespaceProvider> ReferencePaths
		{
			get
			{
				// The list is created on first use, so callers never see null.
				return _referencePaths ?? (_referencePaths = new List<INamespaceProvider>());
			}
		}

		/// <summary>
		/// Gets and sets the return type.
		/// </summary>
		public ITypeDefinition DataType
		{
			get 
			{
				// Reads return the unwrapped type, so a value read back can differ from the value
				// that was set.
				return _dataType != null ? _dataType.Unwrap() : null;
			}
			set 
			{
				_dataType = value;
			}
		}

		/// <summary>
		/// Gets and sets the possible data type errors discovered during parsing.
		/// </summary>
		public List<string> DataTypeErrors
		{
			get
			{
				return _dataTypeErrors;
			}

			set
			{
				_dataTypeErrors = value;
			}
		}

		/// <summary>
		/// Gets and sets the error message.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
			}
		}

		/// <summary>
		/// Instantiates a new instance of MiriRa.Expression.Expression.
		/// </summary>
		protected Expression()
		{
			// This starts with an empty list, but the public setter can still replace it with
			// null.
			DataTypeErrors = new List<string>();
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current expression.
		/// </summary>
		/// <param name="other">An expression to compare with this instance.</param>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public bool Equals(IExpression other)
		{
			// Equality compares text forms, so structurally different trees that print the same
			// are equal, and a null other compares against an empty string. GetHashCode is not
			// overridden to match.
			return (Convert.ToString(this) == Convert.ToString(other));
		}
	}
}
