/*
 * Models a list type built around one item type, and takes its naming, namespace and
 * classification flags from that item. When the item type is an entity, the first read of
 * Variables adds a lookup member variable. That variable is typed as the item and named "Any" plus
 * the item's model name. The lookup is created lazily and at most once per instance.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.TypeDefinition
{
	public class ListTypeDefinition : ComplexTypeDefinition
	{
		#region Fields
		private readonly ITypeDefinition _dataType;
		private Boolean _membersDefined;
		private String _lookupMemberName;
		#endregion

		#region Constructors
		/// <summary>
		/// A list of <paramref name="dataType"/>; its id is the compound of "List" and the item type's id, as TypeDefinitionService.FindById reads it.
		/// </summary>
		public ListTypeDefinition(ITypeDefinition dataType)
			: base(COMPOUND_ID_KEY_LIST, dataType?.Namespace, CompoundIdentifier.CreateKeyed(COMPOUND_ID_KEY_LIST, dataType?.Id))
		{
			_dataType = dataType;
		}
		#endregion

		#region Properties
		public String LookupMemberName
		{
			get
			{
				// The name is computed and cached on the first read, and only for entity item
				// types. An item model named Customer yields AnyCustomer; for other types the name
				// stays null.
				if (_lookupMemberName == null && _dataType.Classification.HasFlag(TypeDefinitionClassification.Entity))
					_lookupMemberName = String.Format("{0}{1}", "Any", _dataType.ModelDefinition.Name);
				return _lookupMemberName;
			}
		}

		public override ITypeDefinition ListItemTypeDefinition
		{
			get { return _dataType; }
		}

		public override TypeInitializationMode TypeInitializationMode
		{
			get { return TypeInitializationMode.NoProperties; }
		}

		public override IEnumerable<IVariableDefinition> Variables
		{
			get
			{
				// Lookup members are added here, before the base variable list is returned, rather
				// than in the constructor.
				DefineLookupMembers();
				return base.Variables;
			}
		}

		public override String Name
		{
			get { return "List<" + InnerTypeDefinition.Name + ">"; }
		}

		public override String FriendlyName
		{
			// For an item type named Order this gives OrderList, while Name gives List<Order>.
			get { return InnerTypeDefinition.Name + COMPOUND_ID_KEY_LIST; }
		}

		public override TypeDefinitionClassification Classification
		{
			get
			{
				// The item type's flags are OR-ed in, so a list of entities also carries the
				// Entity flag. A null item type leaves only BuiltIn and List.
				return _dataType != null
					? TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.List | _dataType.Classification
					: TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.List;
			}
		}

		public override ITypeDefinition InnerTypeDefinition
		{
			get { return _dataType; }
		}

		public override NamespaceInfo Namespace
		{
			get { return InnerTypeDefinition != null ? InnerTypeDefinition.Namespace : base.Namespace; }
		}

		public override String QualifiedName
		{
			get { return InnerTypeDefinition != null ? "List<" + InnerTypeDefinition.QualifiedName + ">" : base.QualifiedName; }
		}
		#endregion

		#region Methods
		public override Boolean Equals(IIdentifierProvider other)
		{
			var typeDef = other as ListTypeDefinition;
			return typeDef != null && InnerTypeDefinition.Equals(typeDef.InnerTypeDefinition);
		}
		#endregion

		#region Helper Methods
		private void DefineLookupMembers()
		{
			if (!_membersDefined && _dataType.IsEntity())
				DefineLookupMember(LookupMemberName, _dataType);
			// The flag is set even when the item is not an entity, so the check runs only once.
			_membersDefined = true;
		}

		private void DefineLookupMember(String lookupMemberName, ITypeDefinition memberTypeDefinition)
		{
			// Removing any existing variable with this name first means the definition replaces it
			// instead of adding a second one.
			VariableDefinitions.UndefineVariable(lookupMemberName);
			VariableDefinitions.DefineMemberVariable(lookupMemberName, this,
				memberTypeDefinition, VariableClassificationType.Lookup);
		}
		#endregion
	}
}
