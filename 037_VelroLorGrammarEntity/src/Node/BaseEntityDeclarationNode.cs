/*
 * Abstract syntax-tree node for entity declarations that builds descriptors for the join
 * ("intersection") tables that link an entity to the items in its lists. Init reads the entity's
 * qualified name from the first parse child. A subclass must assign EntityDeclarationBodyNode
 * before PopulateIntersectionTable or AddChildReferences is called. PopulateIntersectionTable
 * fills this node's table map and then walks down the derived-entity tree, handing each level's
 * tables to the next. MappedEntities and AllIntersectionTables are static and shared by every
 * instance, so they keep growing across parses until Flush resets them.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Grammar.Entity.Node
{
	public abstract class BaseEntityDeclarationNode : AstNodeBase<SourceCodeContext>
	{
		internal static MappedEntity AsyncEntityMappedEntity;

		/// <summary>
		/// The collections are created here so that a root entity has an empty inherited map for
		/// AddIntersectionTableEntries to copy.
		/// </summary>
		protected BaseEntityDeclarationNode() { SubderivedEntityListOverrides = new Dictionary<string, List<EntityListOverride>>(); FullyQualifiedAscendantNames = new List<QualifiedName>();
			InheritedIntersectionTableCollection = new Dictionary<string, IntersectionTable>();
		}

		/// <summary>
		/// Resets the shared static state. AllIntersectionTables is readonly, so it is cleared in
		/// place, while MappedEntities is replaced with a new list. Without this call, tables from
		/// an earlier parse stay registered and make the duplicate check below skip new ones.
		/// </summary>
		public static void Flush() { AllIntersectionTables.Clear(); MappedEntities = new List<MappedEntity>(); DerivedEntityDetail.Flush(); }


		public bool IsAChildEntity { get; set; }

		public bool IsAChildEntityList { get; set; }

		public bool IsADerivedEntity { get; set; }

		public bool BaseHasImplementedParentReference { get; set; }

		/// <summary>
		/// Subclasses call this first and then read their own parse children from index 1 onward.
		/// </summary>
		public override void Init(AstContext context, ParseTreeNode treeNode)
		{
			base.Init(context, treeNode);
			BaseEntityQualifiedName = new QualifiedName("BaseEntity");
			EntityQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[0]);
		}

	    public QualifiedName BaseEntityQualifiedName { get; set; }

		public QualifiedName ParentEntityQualifiedName { get; set; }

		public Dictionary<string,List<VariableDeclarationNode>> AscendantVariableDeclarationNodeListCollection { get; set; }

		public List<QualifiedName> FullyQualifiedAscendantNames { get; set; }

		public Dictionary<string, List<EntityListOverride>> SubderivedEntityListOverrides { get; set; }

		public QualifiedNameNode EntityQualifiedNameNode { get; set; }

		public UsesStatement UsesStatement { get; set; }

		public string LibraryFolderName { get; set; }

		public bool SuppressParentReference { get; set; }

	    public static List<MappedEntity> MappedEntities = new List<MappedEntity>();

	    /// <summary>
	    /// Worked example: entity "Order" with list "Lines" of "LineItem" gives the hashable name
	    /// "Order_Lines", LeftKeyName "OrderId", RightKeyName "LineItemId" and a qualified name of
	    /// the form "{namespace}.Intersection{hash}History". Dictionary.Add throws if two lists in
	    /// one entity share a variable name.
	    /// </summary>
	    public void PopulateIntersectionTable()
	    {
		    IntersectionTableCollection = new Dictionary<string, IntersectionTable>(EntityDeclarationBodyNode.EntityListDeclarationNodes.Count);
			foreach (var entityListDeclarationNode in EntityDeclarationBodyNode.EntityListDeclarationNodes)
			{
				var hashableTableName = string.Format("{0}_{1}", EntityQualifiedNameNode.Name,
					entityListDeclarationNode.ListVariableName);
				// The table name is the first 22 characters of the hash string. Substring throws
				// if that string is shorter than 22 characters.
				var hashedTableName = hashableTableName.GetMd5Hash().Substring(0, 22);
				var intersectionTable = new IntersectionTable()
				{
					HashedTableName = hashedTableName,
					LeftKeyName = string.Format("{0}Id", EntityQualifiedNameNode.Name),
					RightKeyName = string.Format("{0}Id", entityListDeclarationNode.ListItemDataTypeNameNode.Name),
					DbSetName = string.Format("Intersection{0}History_{1}", hashedTableName, hashableTableName.GetNumericHash()),
					QualifiedName = new QualifiedName(string.Format("{0}.Intersection{1}History",EntityQualifiedNameNode.Namespace, hashedTableName))
				};

				// IntersectionTable is a struct, so these fields must be set before the value is
				// copied into the map and the lists below; setting them afterwards would not
				// change the stored copies.
				intersectionTable.LocalRightKeyNameVariable = intersectionTable.RightKeyName.ToCamelCase();
				intersectionTable.LocalLeftKeyNameVariable = intersectionTable.LeftKeyName.ToCamelCase();

				IntersectionTableCollection.Add(entityListDeclarationNode.ListVariableName, intersectionTable);
			    // Every table is added to MappedEntities, including repeats, whereas
			    // AllIntersectionTables keeps one entry per HashedTableName.
			    AddIntersectionTableToMappedEntities(intersectionTable);

				if (AllIntersectionTables.All( matchingIntersectionTable => matchingIntersectionTable.HashedTableName != intersectionTable.HashedTableName))
				{
					AllIntersectionTables.Add(intersectionTable);
				}
			}
			// The copy must run before the recursive call. That way each derived entity's
			// inherited map already holds this level's tables when that entity passes its own
			// tables on to its derived entities.
			foreach (var derivedEntityDeclarationNode in EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
			{
				AddIntersectionTableEntries(derivedEntityDeclarationNode);
				derivedEntityDeclarationNode.PopulateIntersectionTable();
			}
		}

		/// <summary>
		/// Unlike list tables, the name is not hashed: "Order" gives HashedTableName
		/// "OrderEventRegistration". Only the DbSetName carries the numeric hash of
		/// "Order_EventRegistration". This table is not added to AllIntersectionTables, so
		/// GetReferencingIntersectionTables never returns it.
		/// </summary>
		public void PopulateEventRegistrationIntersectionTable()
		{
			const string dbIntersectionTableSuffix = "EventRegistration";
			var hashableTableName = string.Format("{0}_{1}", EntityQualifiedNameNode.Name, "EventRegistration");
			var intersectionTable = new IntersectionTable()
			{
				HashedTableName = string.Format("{0}{1}", EntityQualifiedNameNode.Name, dbIntersectionTableSuffix),
				LeftKeyName = string.Format("{0}Id", EntityQualifiedNameNode.Name),
				RightKeyName = string.Format("EventRegistrationId"),
				DbSetName = string.Format("{0}{1}History_{2}", EntityQualifiedNameNode.Name, dbIntersectionTableSuffix, hashableTableName.GetNumericHash()),
				QualifiedName = new QualifiedName(string.Format("{0}{1}History", EntityQualifiedNameNode.FullyQualifiedName, dbIntersectionTableSuffix))
			};

			intersectionTable.LocalRightKeyNameVariable = intersectionTable.RightKeyName.ToCamelCase();
			intersectionTable.LocalLeftKeyNameVariable = intersectionTable.LeftKeyName.ToCamelCase();
			EventRegistrationIntersectionTable = intersectionTable;
		    AddIntersectionTableToMappedEntities(EventRegistrationIntersectionTable);
		}

        public bool IsAParentEntity { get; set; }

		public Dictionary<string, IntersectionTable> IntersectionTableCollection { get; set; }

		/// <summary>
		/// Matches on key column names built from the unqualified entity name, for example
		/// "OrderId", on either side of a table. It only sees tables registered by
		/// PopulateIntersectionTable calls that have already run.
		/// </summary>
		public List<IntersectionTable> GetReferencingIntersectionTables()
		{
			var keyColumnName = $"{EntityQualifiedNameNode.Name}Id";
			return AllIntersectionTables.Where(
				referencingIntersectionTable => referencingIntersectionTable.LeftKeyName == keyColumnName || referencingIntersectionTable.RightKeyName == keyColumnName).ToList();
		}

		public List<VariableDeclarationNode> MasterVariableDeclarationNodeList
		{
			get; set;
		}

		public bool IsADerivedChild { get; set; }

	    public bool IsIndirectDerivedChild { get; set; }

	    public bool IsIndirectDerivedChildList { get; set; }

		public bool RequiresParentId { get; set; }

		public string DerivedChildVariableName { get; set; }

		public bool HasEvents { get; set; }

		public string AccessModifier { get; set; }

		public string NameOfIdProperty { get; set; }

        public bool RequiresIntersectionHistoryTable { get; set; }

		public IntersectionTable EventRegistrationIntersectionTable { get; set; }

		public Dictionary<string, IntersectionTable> InheritedIntersectionTableCollection { get; set; }

		public EntityDeclarationBodyNode EntityDeclarationBodyNode { get; set; }

		public string NameOfParentId { get; set; }

		public string PropertyNameOfChildEntity { get; set; }

		public bool RequiresEventListSupport { get; set; }

		public bool RequiresBatchSupport { get; set; }

		public EntityDescriptionCommentNode EntityDescriptionCommentNode { get; set; }

		/// <summary>
		/// Registers this node with DerivedEntityDetail as the owner of each child entity and each
		/// child entity list, keyed by the child's name and variable name. It needs the body node,
		/// so it is called after the body child has been added.
		/// </summary>
		protected void AddChildReferences()
		{
			foreach (var entityListDeclarationNode in EntityDeclarationBodyNode.ChildEntityListDeclarationNodes)
			{
				DerivedEntityDetail.AddChildEntityListReference(entityListDeclarationNode.EntityQualifiedNameNode.Name, this , entityListDeclarationNode.ListVariableName);
			}

			foreach (var childEntityDeclarationNode in EntityDeclarationBodyNode.ChildEntityDeclarationNodes)
			{
				DerivedEntityDetail.AddChildEntityReference(childEntityDeclarationNode.EntityQualifiedNameNode.Name, this , childEntityDeclarationNode.VariableName);
			}
		}

		/// <summary>
		/// Builds a fresh map: the tables this node inherited, then this node's own tables. Add
		/// throws if one of this node's list names is already in the inherited map.
		/// IntersectionTableCollection must already be filled.
		/// </summary>
		private void AddIntersectionTableEntries(BaseEntityDeclarationNode derivedEntityDeclarationNode)
		{
			derivedEntityDeclarationNode.InheritedIntersectionTableCollection = new Dictionary<string, IntersectionTable>(InheritedIntersectionTableCollection);
			foreach (var entityList in IntersectionTableCollection)
			{
				derivedEntityDeclarationNode.InheritedIntersectionTableCollection.Add(entityList.Key, entityList.Value);
			}
		}

		/// <summary>
		/// HasDescendants and IsDerived are left at false for intersection-table entries.
		/// </summary>
		private void AddIntersectionTableToMappedEntities(IntersectionTable intersectionTable)
		{
		    MappedEntities.Add(new MappedEntity()
		    {
		        QualifiedName = intersectionTable.QualifiedName, DbSetName = $"{intersectionTable.DbSetName}"
		    });
		}

		/// <summary>
		/// Shared by all instances and kept free of duplicate HashedTableName values by
		/// PopulateIntersectionTable.
		/// </summary>
		protected static readonly List<IntersectionTable> AllIntersectionTables = new List<IntersectionTable>();

    }

	public struct IntersectionTable
	{
		public string HashedTableName { get; set; }

		public string LeftKeyName { get; set; }

		public string RightKeyName { get; set; }

		public string LocalRightKeyNameVariable { get; set; }

		public string LocalLeftKeyNameVariable { get; set; }

		public string DbSetName { get; set; }

		public QualifiedName QualifiedName { get; set; }
	}

	public struct EntityListOverride
	{
		public string EntityName { get; set; }

		public string ListItemDataTypeName { get; set; }

		public string ListItemDataTypeNamespace { get; set; }
	}

	public struct MappedEntity
	{
		public string DbSetName;

		public bool HasDescendants;

		public bool IsDerived;

		public QualifiedName QualifiedName { get; set; }
	}
}
