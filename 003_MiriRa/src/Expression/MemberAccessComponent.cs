using System;

namespace MiriRa.Expression
{
	/// <summary>
	/// Represents a member in the chaining of property accesses.
	/// </summary>
	public abstract class MemberAccessComponent : Expression, IMemberAccessComponent
	{
		/// <summary>
		/// This is the node this component hangs off, which is the previous link in the chain or
		/// the chain's root identifier.
		/// </summary>
		private IExpression _parentExpression;

		private bool _isRoot;

		/// <summary>
		/// Gets and sets the parent expression.
		/// </summary>
		public IExpression ParentExpression
		{
			get
			{
				return _parentExpression;
			}
			set
			{
				_parentExpression = value;
				// The hook runs on every assignment, including null and the same value again.
				HandleOnParentSetEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets and sets whether or not this is the root of the member access.
		/// </summary>
		public bool IsRoot 
		{
			get 
			{
				return _isRoot;
			}
			set 
			{
				_isRoot = value;
			}
		}

		/// <summary>
		/// Gets the root member access component.
		/// </summary>
		public IExpression RootExpression
		{
			get
			{
				// This walks up through parents while they are member components and stops at the
				// first non-component parent or a missing one.
				IMemberAccessComponent current = this;
				IExpression root = null;

				while (current != null && current.ParentExpression != null)
				{
					root = current.ParentExpression;
					current = current.ParentExpression as IMemberAccessComponent;
				}

				// The result is null when this component has no parent, even if IsRoot is set.
				return root;
			}
		}

		/// <summary>
		/// Gets whether or not the reference is a child of some other call.
		/// </summary>
		public bool IsChild
		{
			get
			{
				// This depends only on ParentExpression and is independent of IsRoot.
				return ParentExpression != null;
			}
		}

		/// <summary>
		/// Handles the OnParentSet event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="eventArgs">An instance of System.EventArgs.</param>
		protected virtual void HandleOnParentSetEvent(object sender, EventArgs eventArgs) { }
	}
}
