using System;
using System.Collections.Generic;

using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// A type definition defining a securable built-in object.
	/// </summary>
	public class SecuredTextTypeDefinition : BuiltInTypeDefinition
	{
		public SecuredTextTypeDefinition()
		    : base("SecuredText", thisTypeDefinitionId)
		{
		    Initialize();
		}

		/// <summary>
		/// Initializes the static members of the SecuredTextTypeDefinition class.
		/// </summary>
		static SecuredTextTypeDefinition()
		{
			// Fixed identifier, so every instance of this type reports the same type id.
			thisTypeDefinitionId = new GuidIdentifier( Guid.Parse( "919223ac-22c6-4540-be89-e85d1be5f0ad" ) );
		}

		/// <summary>
		/// Gets a flag determining if the type supports a nullable wrapper.
		/// </summary>
		public override bool SupportsNullableWrapper => false;

		/// <summary>
		/// Gets how the type should be initialized.
		/// </summary>
		public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.Simple;

		/// <inheritdoc />
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return members;
		}

		private void Initialize()
		{
			// A fresh collection is created for each instance, so member definitions are never
			// shared between type instances.
			members = new VariableDefinitionCollection();
			InitializeMembers();
		}
		#region Member Initialization

		private void InitializeMembers()
		{
			// The Value member is owned by this type and typed as this type.
			members.DefineMemberVariable( "Value", this, this );
		}

		#endregion
		#region Static Member Variables

		private static readonly Identifier thisTypeDefinitionId;

		#endregion
		#region Member Variables

		private VariableDefinitionCollection members;

		#endregion
	}
}
