using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent a variable-length numeric value with a decimal portion.
	/// </summary>
	public class DecimalTypeDefinition : BuiltInTypeDefinition
	{
		public DecimalTypeDefinition()
		    : base("Decimal", sId)
		{
		    InitializeMemberVariables();
		}

		#region BuiltInTypeDefinition implementation

		#region ITypeDefinition implementation
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("d9e1311d-0fbb-4ccc-a5ae-8c648554f89d"));

		/// <summary>
		/// Returns a constant identifier.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}

		/// <summary>
		/// Returns <see cref="TypeDefinitionClassification.BuiltIn" /> and <see cref="TypeDefinitionClassification.Convertible" />.
		/// </summary>
		public override TypeDefinitionClassification Classification
		{
			// Adds Convertible to whatever the base class reports instead of replacing it.
			get { return base.Classification | TypeDefinitionClassification.Convertible; }
		}
		
		/// <summary>
		/// Returns <see cref="TypeInitializationMode.Simple" />.
		/// </summary>
		public override TypeInitializationMode TypeInitializationMode
		{
			get { return TypeInitializationMode.Simple; }
		}
		#endregion

		/// <summary>
		/// Defines the member variables of this decimal definition.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return mInitializationMembers;
		}
		#endregion

		#region Member references

		/// <summary>
		/// Nothing shown here calls this method, so the member collection starts out empty.
		/// </summary>
		private void InitializeMemberVariables()
		{
			// The single "Value" member takes this instance as its own type, so a decimal is
			// described in terms of itself and not through another definition.
			mInitializationMembers.DefineMemberVariable("Value", this, this);
		}

		private readonly VariableDefinitionCollection mInitializationMembers = new VariableDefinitionCollection();
		#endregion
	}
}
