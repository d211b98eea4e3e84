using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent a 64 bit integer.
	/// </summary>
	public class IntegerTypeDefinition : BuiltInTypeDefinition
	{
		public IntegerTypeDefinition()
		    : base("Integer", sId)
		{
		    InitializeMemberVariables();
		}

		#region BuiltInTypeDefinition implementation

		#region ITypeDefinition implementation
		/// <summary>
		/// Fixed identity for the 64-bit integer type, which date members and other code refer to.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("ca9b1a7c-74c9-4aeb-8870-74ba24407035"));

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
		#endregion

		/// <summary>
		/// Defines the member variables of this integer definition.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return mInitializationMembers;
		}
		#endregion

		#region Member references
		
		/// <summary>
		/// Nothing shown here calls this method, so the collection stays empty unless something
		/// else fills it.
		/// </summary>
		private void InitializeMemberVariables()
		{
			// "Value" is typed by this instance itself, the same self-reference that decimal and
			// text use.
			mInitializationMembers.DefineMemberVariable("Value", this, this);

		}

		private readonly VariableDefinitionCollection mInitializationMembers = new VariableDefinitionCollection();
		#endregion
	}
}
