using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent an unexpected variable type.
	/// </summary>
	public class InvalidTypeDefinition : BuiltInTypeDefinition
	{
		public InvalidTypeDefinition()
		    : base("Invalid", sId)
		{
		}

		#region ITypeDefinition implementation
		/// <summary>
		/// Fixed identity for the placeholder used when a variable's type is unexpected.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("e3d53012-32b9-4e8f-8c47-0b685456c808"));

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
			get { return TypeInitializationMode.NotInitializable; }
		}

		/// <summary>
		/// Returns false.
		/// </summary>
		public override bool IsDeclarable
		{
			// Never declarable, so users cannot create variables of this type on purpose.
			get { return false; }
		}
		#endregion

		/// <summary>
		/// Does not define any member variables.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			// A new empty sequence on each call, so there is no shared collection for callers to
			// change.
			return Enumerable.Empty<IBasicVariableDefinition>();
		}
	}
}
