using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent a variable-length string of text.
	/// </summary>
	public class TextTypeDefinition : BuiltInTypeDefinition
	{
		public TextTypeDefinition()
		    : this("Text")
		{
		}

		protected TextTypeDefinition(string typeName)
		    : base(typeName, sId)
		{
		    Initialize();
		}

		#region BuiltInTypeDefinition implementation

		#region ITypeDefinition implementation
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("62ff6d43-a027-42b1-af68-9508897115fa"));

		/// <summary>
		/// Returns a constant identifier.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}

		///<inheritdoc />
		public override bool SupportsNullableWrapper
		{
			// False, where currency returns true, so text values are never wrapped as nullable.
			get { return false; }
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
		/// Defines the member variables of this text definition.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return mInitializationMembers;
		}
		#endregion

		#region Member references
		/// <summary>
		/// The collection is created here and not at the field, so it stays null until this runs,
		/// and GetInitializationMembers would return null before then.
		/// </summary>
		private void Initialize()
		{
			mInitializationMembers = new VariableDefinitionCollection();
			InitializeMemberVariables();
		}

		private void InitializeMemberVariables()
		{
			// "Value" is typed by this instance itself, so derived types such as the enumeration
			// indicator register themselves as that member's type.
			mInitializationMembers.DefineMemberVariable("Value", this, this);
		}

		private VariableDefinitionCollection mInitializationMembers;
		#endregion
	}
}
