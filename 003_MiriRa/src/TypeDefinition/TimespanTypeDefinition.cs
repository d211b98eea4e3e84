using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent a timespan (duration).
	/// </summary>
	public class TimespanTypeDefinition : BuiltInTypeDefinition
	{
		public TimespanTypeDefinition()
		    : base("Timespan", sId)
		{
		}

		#region BuiltInTypeDefinition implementation
		#region ITypeDefinition implementation
		/// <summary>
		/// Built from the string overload of GuidIdentifier, not from Guid.Parse as in the other
		/// types.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("c8e7bd28-d513-4b47-8f2e-ca13595546fc"));

		/// <summary>
		/// Returns a constant identifier.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}

		/// <summary>
		/// Returns <see cref="TypeInitializationMode.NotInitializable" />.
		/// </summary>
		public override TypeInitializationMode TypeInitializationMode
		{
			// NotInitializable with no members, so a timespan cannot be initialized member by
			// member.
			get { return TypeInitializationMode.NotInitializable; }
		}
		#endregion

		/// <summary>
		/// Does not define any member variables.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return Enumerable.Empty<IBasicVariableDefinition>();
		}
		#endregion
	}
}
