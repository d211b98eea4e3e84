/*
 * Represents an assignment whose target is a process parameter and gives it value equality. Two
 * items are equal only when they have the exact same runtime type and equal Name and Value. The
 * hash is built from those same two values, so it stays consistent with Equals.
 */
using System.Runtime.CompilerServices;

using MiriRa.Expression;


namespace MiriRa.Process
{
	public class ParameterAssignmentItem : VariableAssignmentItem
	{
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public ParameterAssignmentItem( IExpression parameterName, IExpression parameterValue ) : base( parameterName, parameterValue ) {}

		/// <summary>
		/// An assignment to an input or output parameter of a process.
		/// </summary>
		public ParameterAssignmentItem( IProcessDefinition sourceProcess, string parameterName, IExpression parameterValue ) : base( MemberAccessExpression.CreateFromProcessParameter( sourceProcess, parameterName ), parameterValue ) {}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public override string ToString() => $"Name: {Name}, Value: {Value}";

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public override bool Equals( object other )
		{
			if ( other == null ) return false;
			if ( this == other ) return true;
			// An exact type match keeps a derived type from comparing equal to this one, even when
			// Name and Value match.
			if ( other.GetType() != GetType() ) return false;
			return Equals( (ParameterAssignmentItem)other );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply wrap on overflow, and a null side contributes 0; for
				// example, Name hash 1 and Value hash 2 give (1*397)^2 = 399.
				return ( ( Name != null ? Name.GetHashCode() : 0 ) * 397 ) ^ ( Value != null ? Value.GetHashCode() : 0 );
			}
		}

		/// <summary>
		/// The two-argument calls resolve to the static object.Equals, so a null Name or Value on
		/// either side is compared without throwing.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		protected bool Equals( ParameterAssignmentItem other ) => Equals( Name, other.Name ) && Equals( Value, other.Value );
	}
}
