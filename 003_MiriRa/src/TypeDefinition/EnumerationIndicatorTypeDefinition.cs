using System;

using Renravel.Common.Identifiers;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Represents the <see cref="ITypeDefinition" /> associated with the Enumeration Indicator.
	/// </summary>
	public class EnumerationIndicatorTypeDefinition : TextTypeDefinition
	{
		#region ITypeDefinition implementation
		/// <summary>
		/// Replaces the text type's identifier, so this type keeps all text behaviour but counts as
		/// a distinct type.
		/// </summary>
		private static readonly Identifier sId = new GuidIdentifier(Guid.Parse("2a4fb4ec-1b34-4bd6-aecc-227a9b469ca4"));

		/// <summary>
		/// Returns a constant value.
		/// </summary>
		public override Identifier Id
		{
			get { return sId; }
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumerationIndicatorTypeDefinition" /> class.
		/// </summary>
		public EnumerationIndicatorTypeDefinition()
			: base("Enumeration")
		{}
	}
}
