using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to map the an individually accessible variable sequence onto a CodeRenravel Expression.
	/// </summary>
	public class SequenceTypeDefinition : ComplexTypeDefinition
	{
		public SequenceTypeDefinition()
			: base("Sequence", NamespaceInfo.Global, sId)
		{
		}

		#region ITypeDefinition implementation

		/// <summary>
		/// Fixed identity for sequences. The type has no members and cannot be initialized.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("06ed15b5-1b77-4a92-996e-1d68b66872a4"));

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
		/// Returns <see cref="TypeDefinitionClassification.BuiltIn" />.
		/// </summary>
		public override TypeDefinitionClassification Classification
		{
			// Only BuiltIn is reported, without Convertible, unlike currency and decimal.
			get { return TypeDefinitionClassification.BuiltIn; }
		}
		#endregion

		#region ComplexTypeDefinition overrides
		/// <summary>
		/// Does not define any member variables.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			// The sequence defines no members to initialize, which fits NotInitializable.
			return Enumerable.Empty<IBasicVariableDefinition>();
		}
		#endregion
	}
}
