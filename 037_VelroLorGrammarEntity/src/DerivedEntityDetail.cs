/*
 * Keeps static registries that record how fully qualified entity names are used while entity
 * declarations are processed: as a single child, as a child list, as a derived entity, or, when a
 * name has both a child role and a derived role, as a derived child or derived child list. Other
 * dictionaries map an entity name to the declaration node of its parent, and map
 * "parentName.entityName" keys to a variable name. Derived references copy the parent already
 * recorded for their base name, so the base reference has to be added first. All state is static
 * and stays visible to every caller until Flush replaces it.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Grammar.Entity
{
	public static class DerivedEntityDetail
	{
		/// <summary>
		/// Names added here as single children were not yet known as derived when they were added.
		/// </summary>
		public static List<string> ChildEntities { get; set; }
		public static List<string> ChildEntityLists { get; set; }
		public static List<string> DerivedEntities { get; set; }
		public static List<string> DerivedChildEntities { get; set; }
		public static List<string> DerivedChildEntityLists { get; set; }
		public static Dictionary<string, BaseEntityDeclarationNode> ChildEntityReferences { get; set; }
		public static Dictionary<string, BaseEntityDeclarationNode> ChildEntityListReferences { get; set; }

		public static Dictionary<string, string> ChildEntityListVariableNames { get; set; }
		public static Dictionary<string, string> ChildEntityVariableNames { get; set; }

		/// <summary>
		/// Starts with the same empty collections that Flush restores.
		/// </summary>
		static DerivedEntityDetail()
		{
			ChildEntities = new List<string>();
			ChildEntityLists = new List<string>();
			DerivedEntities = new List<string>();
			DerivedChildEntities = new List<string>();
			DerivedChildEntityLists = new List<string>();
			ChildEntityReferences = new Dictionary<string, BaseEntityDeclarationNode>();
			ChildEntityListReferences = new Dictionary<string, BaseEntityDeclarationNode>();
			ChildEntityListVariableNames = new Dictionary<string, string>();
			ChildEntityVariableNames = new Dictionary<string, string>();
		}

		/// <summary>
		/// The result depends on call order. After AddDerivedEntity("A.B"), AddChildEntity("A.B")
		/// puts "A.B" only in DerivedChildEntities. In the reverse order the name goes into
		/// ChildEntities first and is then also added to DerivedChildEntities. Only ChildEntities
		/// has a duplicate check.
		/// </summary>
		public static void AddChildEntity(string fullyQualifiedEntityName)
		{
			if (DerivedEntities.Contains(fullyQualifiedEntityName))
			{
				DerivedChildEntities.Add(fullyQualifiedEntityName);
			}
			else
			{
				if (!ChildEntities.Contains(fullyQualifiedEntityName))
				{
					ChildEntities.Add(fullyQualifiedEntityName);
				}
			}
		}

		/// <summary>
		/// Does the same as AddChildEntity, but uses the list-valued child collections.
		/// </summary>
		public static void AddChildEntityList(string fullyQualifiedEntityName)
		{
			if (DerivedEntities.Contains(fullyQualifiedEntityName))
			{
				DerivedChildEntityLists.Add(fullyQualifiedEntityName);
			}
			else
			{
				if (!ChildEntityLists.Contains(fullyQualifiedEntityName))
				{
					ChildEntityLists.Add(fullyQualifiedEntityName);
				}
			}
		}

		/// <summary>
		/// ChildEntities is checked before ChildEntityLists, so a name found in both is added only
		/// to DerivedChildEntities.
		/// </summary>
		public static void AddDerivedEntity(string fullyQualifiedEntityName)
		{
			if (ChildEntities.Contains(fullyQualifiedEntityName))
			{
				DerivedChildEntities.Add(fullyQualifiedEntityName);
			}
			else if (ChildEntityLists.Contains(fullyQualifiedEntityName))
			{
				DerivedChildEntityLists.Add(fullyQualifiedEntityName);
			}
			else
			{
				if (!DerivedEntities.Contains(fullyQualifiedEntityName))
				{
					DerivedEntities.Add(fullyQualifiedEntityName);
				}
			}
		}

		/// <summary>
		/// The name must pass IsNotEmpty. The first registration of a name wins, and later calls
		/// with the same derivedEntityName are ignored, including their variable name. For example,
		/// parent Name "Order" and derivedEntityName "Line" store the variable under the key
		/// "Order.Line".
		/// </summary>
		public static void AddChildEntityReference(string derivedEntityName, BaseEntityDeclarationNode parentEntityDeclarationNode, string variableName)
		{
			if (derivedEntityName.IsNotEmpty())
			{
				if (!ChildEntityReferences.ContainsKey(derivedEntityName))
				{
					ChildEntityReferences.Add(derivedEntityName, parentEntityDeclarationNode);
					ChildEntityVariableNames.Add($"{parentEntityDeclarationNode.EntityQualifiedNameNode.Name}.{derivedEntityName}", variableName);
				}
			}
		}

		/// <summary>
		/// Does nothing if baseEntityName has no parent registered yet. There is no existing-key
		/// check here, so derivedEntityName must not already be a key, because Dictionary.Add
		/// throws ArgumentException on a duplicate key.
		/// </summary>
		public static void AddDerivedChildEntityReference(string derivedEntityName, string baseEntityName, string variableName)
		{
			if (derivedEntityName.IsNotEmpty())
			{
				if (ChildEntityReferences.ContainsKey(baseEntityName))
				{
					ChildEntityReferences.Add(derivedEntityName, ChildEntityReferences[baseEntityName]);
					// The key uses the base's parent name, so a lookup with that parent name finds
					// the derived entity's variable.
					ChildEntityVariableNames.Add($"{ChildEntityReferences[baseEntityName].EntityQualifiedNameNode.Name}" +
						$".{derivedEntityName}", variableName);
				}
			}
		}

		/// <summary>
		/// Follows the same rules as AddChildEntityReference, but stores into the list-reference
		/// and list-variable dictionaries.
		/// </summary>
		public static void AddChildEntityListReference(string derivedEntityName, BaseEntityDeclarationNode parentEntityDeclarationNode, string listVariableName)
		{
			if (derivedEntityName.IsNotEmpty())
			{
				if (!ChildEntityListReferences.ContainsKey(derivedEntityName))
				{
					ChildEntityListReferences.Add(derivedEntityName, parentEntityDeclarationNode);
					ChildEntityListVariableNames.Add($"{parentEntityDeclarationNode.EntityQualifiedNameNode.Name}.{derivedEntityName}", listVariableName);
				}
			}
		}

		/// <summary>
		/// Like AddDerivedChildEntityReference, this needs the base list reference to exist first,
		/// and it throws if derivedEntityName is already present.
		/// </summary>
		public static void AddDerivedChildEntityListReference(string derivedEntityName, string baseEntityName, string listVariableName)
		{
			if (derivedEntityName.IsNotEmpty())
			{
				if (ChildEntityListReferences.ContainsKey(baseEntityName))
				{
					ChildEntityListReferences.Add(derivedEntityName, ChildEntityListReferences[baseEntityName]);
					ChildEntityListVariableNames.Add($"{ChildEntityListReferences[baseEntityName].EntityQualifiedNameNode.Name}.{derivedEntityName}", listVariableName);
				}
			}
		}

		public static bool IsADerivedChildEntity(string fullyQualifiedEntityName)
		{
			return DerivedChildEntities.Contains(fullyQualifiedEntityName);
		}

		public static bool IsADerviedChildEntityList(string fullyQualifiedEntityName)
		{
			return DerivedChildEntityLists.Contains(fullyQualifiedEntityName);
		}

		public static bool HasAChildEntityReference(string entityName)
		{
			return ChildEntityReferences.ContainsKey(entityName);
		}

		public static bool HasAChildEntityListReference(string entityName)
		{
			return ChildEntityListReferences.ContainsKey(entityName);
		}

		public static bool HasDerivedEntityReference(string fullyQualifiedName)
		{
			return DerivedEntities.Contains(fullyQualifiedName);
		}

		/// <summary>
		/// The single-child map is checked before the list map, so a name registered in both
		/// resolves to its single-child parent. Returns null when the name is in neither map.
		/// </summary>
		public static QualifiedName GetParentEntityQualifiedName(string entityName)
		{
			if (ChildEntityReferences.ContainsKey(entityName))
			{
				return ChildEntityReferences[entityName].EntityQualifiedNameNode.QualifiedName;
			}
			else if (ChildEntityListReferences.ContainsKey(entityName))
			{
				return ChildEntityListReferences[entityName].EntityQualifiedNameNode.QualifiedName;
			}

			return null;
		}

		public static BaseEntityDeclarationNode GetParentEntity(string entityName)
		{
			if (ChildEntityReferences.ContainsKey(entityName))
			{
				return ChildEntityReferences[entityName];
			}
			else if (ChildEntityListReferences.ContainsKey(entityName))
			{
				return ChildEntityListReferences[entityName];
			}

			return null;
		}

		/// <summary>
		/// Builds the key in the same "parent.entity" format used when storing it. Returns null
		/// when no variable was registered under that key.
		/// </summary>
		public static string GetChildVariableName(string entityName, string parentEntityName)
		{
			if (ChildEntityVariableNames.ContainsKey($"{parentEntityName}.{entityName}"))
				return ChildEntityVariableNames[$"{parentEntityName}.{entityName}"];
			return null;
		}

		public static string GetListVariableName(string derivedEntityName, string parentEntityName)
		{
			if (ChildEntityListVariableNames.ContainsKey($"{parentEntityName}.{derivedEntityName}"))
				return ChildEntityListVariableNames[$"{parentEntityName}.{derivedEntityName}"];
			return null;
		}

		/// <summary>
		/// Scans the child-list declarations in the body of every registered parent. It returns the
		/// first declaration whose qualified name is among the ascendants, compared with
		/// List.Contains, and whose parent name equals parentName. The search follows dictionary
		/// enumeration order, so when several declarations match, registration order decides which
		/// one is returned.
		/// </summary>
		public static ChildEntityListDeclarationNode GetBaseDeclarationNodeForChildList(List<QualifiedName> fullyQualifiedAscendantNames, string parentName)
		{
			foreach (var item in ChildEntityListReferences.Values)
			{
				foreach (var childEntityListDeclarationNode in item.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes)
				{
					var hasChildEntity = childEntityListDeclarationNode.EntityQualifiedNameNode.QualifiedName;
					if (fullyQualifiedAscendantNames.Contains(hasChildEntity))
					{
						if (childEntityListDeclarationNode.ParentEntityQualifiedName.Name == parentName)
						{
							return childEntityListDeclarationNode;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Works like the list version, but walks single-child declarations. The loop variable
		/// holds a ChildEntityDeclarationNode despite its name.
		/// </summary>
		public static ChildEntityDeclarationNode GetBaseDeclarationNodeForChild(List<QualifiedName> fullyQualifiedAscendantNames, string parentName)
		{
			foreach (var item in ChildEntityReferences.Values)
			{
				foreach (var childEntityListDeclarationNode in item.EntityDeclarationBodyNode.ChildEntityDeclarationNodes)
				{
					var hasChildEntity = childEntityListDeclarationNode.EntityQualifiedNameNode.QualifiedName;
					if (fullyQualifiedAscendantNames.Contains(hasChildEntity))
					{
						if (childEntityListDeclarationNode.ParentEntityQualifiedName.Name == parentName)
						{
							return childEntityListDeclarationNode;
						}
					}
				}
			}

			return null;
		}
		/// <summary>
		/// Replaces every collection with a new empty instance. Entries from earlier calls stay
		/// until this runs, and references to the old collections taken before the call still see
		/// the old data.
		/// </summary>
		internal static void Flush()
		{
			ChildEntities = new List<string>();
			ChildEntityLists = new List<string>();
			DerivedEntities = new List<string>();
			DerivedChildEntities = new List<string>();
			DerivedChildEntityLists = new List<string>();
			ChildEntityReferences = new Dictionary<string, BaseEntityDeclarationNode>();
			ChildEntityListReferences = new Dictionary<string, BaseEntityDeclarationNode>();
			ChildEntityListVariableNames = new Dictionary<string, string>();
			ChildEntityVariableNames = new Dictionary<string, string>();
		}
	}
}
