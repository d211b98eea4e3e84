using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent currency information.
	/// </summary>
	public class CurrencyTypeDefinition : ComplexTypeDefinition
	{
		public CurrencyTypeDefinition()
		    : base("Currency", NamespaceInfo.Global, sId)
		{
		    InitializeMemberVariables();
		}

		#region ITypeDefinition implementation
		/// <summary>
		/// The GUID is this type's fixed identity, so changing it makes the type a different one to
		/// anything that matches on Id.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("5a2a204e-9712-4be7-9ef0-79c83427658f"));

		/// <summary>
		/// Returns a constant identifier.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}

		/// <summary>
		/// Returns <see cref="TypeInitializationMode.Simple" />.
		/// </summary>
		public override TypeInitializationMode TypeInitializationMode
		{
			get { return TypeInitializationMode.Simple; }
		}

		/// <summary>
		/// Returns <see cref="TypeDefinitionClassification.BuiltIn" /> and <see cref="TypeDefinitionClassification.Convertible" />.
		/// </summary>
		public override TypeDefinitionClassification Classification
		{
			// Set explicitly rather than through base.Classification, so any other flags the base
			// adds are dropped for currency.
			get { return TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.Convertible; }
		}

		///<inheritdoc />
		public override bool SupportsNullableWrapper
		{
			get { return true; }
		}
		#endregion

		#region ComplexTypeDefinition overrides
		/// <summary>
		/// Defines the member variables of this currency definition.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return mInitializationMembers;
		}
		#endregion

		#region Member references

		/// <summary>
		/// Nothing shown here calls this method, so mInitializationMembers stays empty unless
		/// something else fills it.
		/// </summary>
		private void InitializeMemberVariables()
		{
			// Currency holds exactly one member, "RawValue", typed as decimal, so its value is
			// stored as a decimal amount.
			mInitializationMembers.DefineMemberVariable("RawValue", this, new DecimalTypeDefinition());
		}

		private readonly VariableDefinitionCollection mInitializationMembers = new VariableDefinitionCollection();
		#endregion
	}
}
