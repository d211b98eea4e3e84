using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Implements the <see cref="ITypeDefinition" /> interface to represent a date.
	/// </summary>
	public class DateTypeDefinition : BuiltInTypeDefinition
	{
		public DateTypeDefinition()
		    : base("Date", sId)
		{
		    InitializeMemberVariables();
		}

		#region BuiltInTypeDefinition implementation

		#region ITypeDefinition implementation
		/// <summary>
		/// Fixed identity for the date type, and it must stay unique among the built-in types.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("121b067f-e1c7-4136-9d4c-21a7bf23df53"));

		/// <summary>
		/// Returns a constant identifier.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}

		/// <summary>
		/// Returns <see cref="TypeInitializationMode.Complex" />.
		/// </summary>
		public override TypeInitializationMode TypeInitializationMode
		{
			// Complex mode, unlike the other scalar types here, because a date is made up of
			// several members.
			get { return TypeInitializationMode.Complex; }
		}
		#endregion

		/// <summary>
		/// Defines the member variables of this date definition.
		/// </summary>
		protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
		{
			return mInitializationMembers;
		}
		#endregion

		#region Member references

		/// <summary>
		/// Nothing shown here calls this method, so until something does, GetInitializationMembers
		/// yields an empty collection.
		/// </summary>
		private void InitializeMemberVariables()
		{
			// Date is built from three integer members, declared in the order Month, Day, Year.
			mInitializationMembers.DefineMemberVariable("Month", this, new IntegerTypeDefinition());
			mInitializationMembers.DefineMemberVariable("Day", this, new IntegerTypeDefinition());
			mInitializationMembers.DefineMemberVariable("Year", this, new IntegerTypeDefinition());
		}

		private readonly VariableDefinitionCollection mInitializationMembers = new VariableDefinitionCollection();
		#endregion
	}
}
