/*
 * Walks the parsed entity definition tree and fills in the computed state that code writers later
 * read. This state includes extra variable declarations (Id, ObjectId, EventRegistration, parent
 * and child references), many filtered variable lists, C# type names, id property names and
 * per-table column collections. EnumerateEntityDeclarationNodes is the entry point. It prepares
 * entities that have no derived types first, then each inheritance hierarchy from its base
 * downward, recursing through child entities, child entity lists and derived entities. Steps share
 * state through the static BaseEntityDeclarationNode.MappedEntities list and the
 * DerivedEntityDetail registry, which earlier steps write and later steps query, so the call order
 * matters.
 */
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity
{
    /// <summary>
    /// Every node this class creates is built with new() from these type parameters, so writers
    /// receive their own node subclasses. That covers Id columns, parent and child references,
    /// foreign-key copies, change-type companions and child-list wrappers.
    /// </summary>
    public class WriterPreparation<TChangeTypeVariableDeclarationNode, TVariableDeclarationNode, TQualifiedNameNode, TChildEntityListDeclarationNode>
        where TChangeTypeVariableDeclarationNode : ChangeTypeVariableDeclarationNode, new()
        where TVariableDeclarationNode : VariableDeclarationNode, new()
        where TQualifiedNameNode : QualifiedNameNode, new()
        where TChildEntityListDeclarationNode : ChildEntityListDeclarationNode, new()
    {
        /// <summary>
        /// Public entry point. First it runs the whole preparation, which appends entries to the
        /// static MappedEntities list. Then it replaces that list with a copy sorted by short name
        /// and picks out the AsyncEntity entry.
        /// </summary>
        public static void EnumerateEntityDeclarationNodes(SourceCodeContext sourceCodeContext, EntityDefinitionNode entityDefinitionNode)
        {
            PrepareEntityDeclarationNodes(sourceCodeContext, entityDefinitionNode);
            // OrderBy is a stable sort, so entries whose QualifiedName.Name is equal keep the
            // order in which PopulateMappedEntities added them.
            BaseEntityDeclarationNode.MappedEntities = BaseEntityDeclarationNode.MappedEntities.OrderBy(mappedEntity => mappedEntity.QualifiedName.Name).ToList();
            // Find returns null when no entry has the short name AsyncEntity, so
            // AsyncEntityMappedEntity is null for a model without that entity.
            BaseEntityDeclarationNode.AsyncEntityMappedEntity = BaseEntityDeclarationNode.MappedEntities.Find(mappedEntity => mappedEntity.QualifiedName.Name == "AsyncEntity");
        }

        /// <summary>
        /// Decides which data types get the cloneable treatment in PrepareClassProperties and
        /// PopulateDataTypeList. The result is true for an optional Date, Integer or Decimal, and
        /// for Currency whether optional or not. A required Integer gives false, and so does a type
        /// named NullableCurrency, because only the exact name Currency is matched.
        /// </summary>
        public static bool IsCloneableDataType(VariableDeclarationNode variableDeclarationNode)
        {
            return (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional && (variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Date" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Integer" || variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Decimal")) ||
                    variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency";
        }

        /// <summary>
        /// Runs two passes over the top-level declarations. Entities without derived types are
        /// prepared directly; bases with derived types go through the derived-entity path. The
        /// first pass calls DerivedEntityDetail.Add… while walking children, so those registrations
        /// are visible when the second pass queries DerivedEntityDetail.
        /// </summary>
        private static void PrepareEntityDeclarationNodes(SourceCodeContext sourceCodeContext, EntityDefinitionNode entityDefinitionNode)
        {
            // A declaration counts as plain when it has zero derived declarations. Its data is
            // prepared first, then its single child entities, then its child entity lists. Each
            // child step recurses into that child's own children.
            foreach (var entityDeclarationNode in entityDefinitionNode.EntityDeclarationNodes.Where(entityDeclarationNode => entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count == 0))
            {
                PrepareData(sourceCodeContext, entityDeclarationNode);
                PrepareChildEntityNodes(sourceCodeContext, entityDeclarationNode);
                PrepareChildEntityListNodes(sourceCodeContext, entityDeclarationNode);
            }

            // PrepareDerivedEntityNode handles the base node and, through
            // PrepareDerivedEntityNodes, every derived node below it.
            foreach (var entityDeclarationNode in entityDefinitionNode.EntityDeclarationNodes.Where(entityDeclarationNode => entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0))
            {
                PrepareDerivedEntityNode(sourceCodeContext, entityDeclarationNode);
                // Runs again after the whole hierarchy has been prepared. Ascendant column lists
                // and master variable lists are rebuilt from the base down, so they include
                // variables added while the derived nodes were processed.
                PopulateAscendantDbFieldNameListCollection(entityDeclarationNode);
            }
        }

        /// <summary>
        /// Fills one entity node in a fixed order, because later steps read what earlier steps set.
        /// The flags and id names come first. Next come added variables and the column collection.
        /// Then the reference lists that use InternalNameOfIdProperty, class properties that fill
        /// foreign keys, the lists that filter PrepareForStore, and derived-child data that reads
        /// the master list and FilteredUsesStatements.
        /// </summary>
        private static void PrepareData(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            // Sets SuppressParentReference, InternalNameOfIdProperty, FilteredUsesStatements and
            // other flags that the filters below depend on.
            PrepareEntityDeclarationNodeProperties(sourceCodeContext, entityDeclarationNode);
            // The variable declarations added from here on must exist before
            // PopulateAscendantDbFieldNameListCollection and the list builders run, or they would
            // not appear as columns or in any filtered list.
            AddIdProperty(entityDeclarationNode);
            AddVariableDeclarationsForChildEntities(entityDeclarationNode);
            AddVariableDeclarationsForChildEntityLists(entityDeclarationNode);
            // Derived entities do not get their own ObjectId or EventRegistration variables. Many
            // filters below exclude these two by name.
            if (!entityDeclarationNode.IsADerivedEntity)
            {
                AddObjectIdVariableDeclaration(entityDeclarationNode);
                AddEventRegistrationVariableDeclaration(entityDeclarationNode);
            }
            // Needs the complete variable set gathered above. It also sets
            // MasterVariableDeclarationNodeList, which PrepareDerivedChildData reads.
            PopulateAscendantDbFieldNameListCollection(entityDeclarationNode);
            // Builds PrepareForStoreVariableDeclarationNodes, which PopulateVariableList narrows
            // further for child entities, and ForeignKeyMappingReferencedEntities, which
            // PrepareDerivedChildData may trim.
            PopulateReferenceVariableDeclarationNodeList(entityDeclarationNode);
            // Fills ForeignKeyVariableDeclarationNodes and NonCloneableVariableDeclarationNodes,
            // and sets CSharpDataType and PropertyName on each variable.
            PrepareClassProperties(entityDeclarationNode);
            PopulateVariableList(entityDeclarationNode);
            PrepareDerivedChildData(entityDeclarationNode);
            PopulateDataTypeList(entityDeclarationNode);
            // Change-type handling runs only when the body declares at least one change-type
            // variable, and it appends companion foreign-key nodes to that same list.
            if (entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes.Any())
            {
                PrepareChangeTypeProperties(entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes,
                    entityDeclarationNode.EntityDeclarationBodyNode.OptionalVariableDeclarationNames,
                    entityDeclarationNode.EntityQualifiedNameNode.Name,
                    entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName);
            }
            // Called once per PrepareData call, so every prepared entity adds its entries to the
            // shared static list.
            PopulateMappedEntities(entityDeclarationNode);
        }

        /// <summary>
        /// Only a top-level entity that is neither a child nor a derived entity gets an Integer
        /// variable named Id. An entity DerivedEntityDetail reports as having a child entity
        /// reference does not get one either. Child and derived entities get their id naming
        /// through InternalNameOfIdProperty instead.
        /// </summary>
        private static void AddIdProperty(BaseEntityDeclarationNode entityDeclarationNode)
        {
            if (!entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.IsADerivedEntity && !DerivedEntityDetail.HasAChildEntityReference(entityDeclarationNode.EntityQualifiedNameNode.Name))
            {
                entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
                {
                    VariableName = "Id",
                    VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                    {
                        QualifiedName = new QualifiedName("Integer")
                    }
                });
            }
        }

        /// <summary>
        /// Sets the per-entity flags and names that the rest of PrepareData filters on. It has to
        /// run before any variable is added.
        /// </summary>
        private static void PrepareEntityDeclarationNodeProperties(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            entityDeclarationNode.LibraryFolderName = BuildLibraryFolderName(sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Namespace);
            // True only for a single child entity, not for a child entity list. When it is set,
            // the parent reference is dropped from FilteredVariableDeclarationNodes and
            // ChildReferenceVariableDeclarationNodes.
            entityDeclarationNode.SuppressParentReference = entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.IsAChildEntityList;
            // HasEvents also looks at all descendants, so a base whose derived entity is an event
            // entity counts as having events.
            entityDeclarationNode.HasEvents = HasEvents(sourceCodeContext, entityDeclarationNode);

            // Event-list support and the event-registration intersection table are set up only on
            // the non-derived entity of a hierarchy.
            if (!entityDeclarationNode.IsADerivedEntity && entityDeclarationNode.HasEvents)
            {
                entityDeclarationNode.RequiresEventListSupport = true;
                entityDeclarationNode.PopulateEventRegistrationIntersectionTable();
            }

            // Top-level entities get the modifier static; child entities and child entity lists
            // get an empty modifier.
            if (!entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.IsAChildEntityList)
            {
                entityDeclarationNode.AccessModifier = "static";
            }
            else
            {
                entityDeclarationNode.AccessModifier = string.Empty;
            }

            // An entity is a parent if it declares at least one child entity or child entity list.
            entityDeclarationNode.IsAParentEntity = entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes.Count > 0 || entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes.Count > 0;
            entityDeclarationNode.EntityDeclarationBodyNode.HasEnumerations = entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode != null;
            // True when any direct derived declaration has a data-values block. Deeper descendants
            // are not checked here.
            entityDeclarationNode.EntityDeclarationBodyNode.DescendantHasEnumerations = entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any(derivedEntityDeclarationNode => derivedEntityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode != null);

            // The && operator binds tighter than ||. A base whose BaseEntityQualifiedName is
            // BaseEntity switches to EnumerationEntity when it has its own data values. Any entity
            // switches when a direct derived entity has data values, even if its base name is not
            // BaseEntity.
            if (entityDeclarationNode.BaseEntityQualifiedName.Name == "BaseEntity" && entityDeclarationNode.EntityDeclarationBodyNode.HasEnumerations || entityDeclarationNode.EntityDeclarationBodyNode.DescendantHasEnumerations)
            {
                entityDeclarationNode.BaseEntityQualifiedName = new QualifiedName("EnumerationEntity");
            }

            // Child entities keep the InternalNameOfIdProperty that the parent walk assigned
            // before PrepareData ran.
            if (!entityDeclarationNode.IsAChildEntity)
            {
                entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
            }

            // A history intersection table is needed when the entity declares entity lists or
            // needs event-list support. PrepareDerivedEntityNodes copies this flag to derived
            // nodes.
            if (entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes.Any() || entityDeclarationNode.RequiresEventListSupport)
            {
                entityDeclarationNode.RequiresIntersectionHistoryTable = true;
            }

            // Derived entities skip this step; their intersection collections are taken over from
            // the base or the wrapper initializer.
            if (!entityDeclarationNode.IsADerivedEntity)
            {
                entityDeclarationNode.PopulateIntersectionTable();
            }

            // Keeps only uses statements that point into another namespace and that are not the
            // base-type reference added by PrepareDerivedEntityNodes. For example, with entity
            // namespace Alpha.Sales, a use of Alpha.Sales.Customer is dropped and a use of
            // Alpha.Core.Region is kept.
            entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements = entityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Where(usesStatement => usesStatement.QualifiedName.Namespace != entityDeclarationNode.EntityQualifiedNameNode.Namespace && !usesStatement.IsBaseTypeReference).ToList();

            // Matches on the short name only, so an entity named AsyncJob in any namespace turns
            // on batch support.
            if (RequiresBatchSupport(entityDeclarationNode.EntityQualifiedNameNode.Name))
            {
                entityDeclarationNode.RequiresBatchSupport = true;
            }
        }

        /// <summary>
        /// Returns true for exactly the ten listed short names. Any other name, including a
        /// different letter case, returns false.
        /// </summary>
        private static bool RequiresBatchSupport(string entityName)
        {
            switch (entityName)
            {
                case "AsyncEntity":
                case "AsyncJob":
                case "AsyncProcess":
                case "AsyncGroup":
                case "AsyncWorker":
                case "AsyncMachine":
                case "AsyncEntityConfig":
                case "AsyncJobConfig":
                case "AsyncProcessConfig":
                case "AsyncGroupConfig":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds further filtered views over the variable declarations. It runs after
        /// PrepareClassProperties, so properties such as PropertyName are already set on the nodes.
        /// </summary>
        private static void PopulateVariableList(BaseEntityDeclarationNode entityDeclarationNode)
        {
            // These are the variables AddVariableDeclarationsForChildEntityLists added, one per
            // child entity list.
            entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(childEntityDeclarationNode => childEntityDeclarationNode.IsAChildListReference).ToList();
            // Change-type declarations that change the item type of a list, kept apart from the
            // plain change-type properties.
            entityDeclarationNode.EntityDeclarationBodyNode.ListOverrideVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes.Where(changeTypeVariableDeclarationNode => changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration).ToList();
            // The subset of child-list references whose list entity declares data values, as
            // flagged when the reference was created.
            entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListEnumSupportNodes = entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes.Where(childEntityListVariableDeclarationNode => childEntityListVariableDeclarationNode.RequiresEnumSupport).ToList();
            // Both the default-value assignment and its initializer value must be present. A
            // declaration with an assignment node but no initializer is left out.
            entityDeclarationNode.EntityDeclarationBodyNode.DefaultValuesVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode => variableDeclarationNode.DefaultValueAssignmentNode != null && variableDeclarationNode.DefaultValueAssignmentNode.InitializerValueNode != null).ToList();
            // Entity references used for change detection, without the EventRegistration variable
            // and without references that belong to a derived child.
            entityDeclarationNode.EntityDeclarationBodyNode.ChangeDetectionVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode => variableDeclarationNode.IsAnEntityReference && variableDeclarationNode.VariableName != "EventRegistration" && !variableDeclarationNode.IsADerivedChild).ToList();

            // PrepareForStoreVariableDeclarationNodes was already built in
            // PopulateReferenceVariableDeclarationNodeList. For a child entity it is narrowed so
            // the reference back to the parent added by PrepareChildEntityNode is not stored
            // separately.
            if (entityDeclarationNode.IsAChildEntity)
            {
                entityDeclarationNode.EntityDeclarationBodyNode.PrepareForStoreVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.PrepareForStoreVariableDeclarationNodes.Where(variableDeclarationNode => !variableDeclarationNode.IsReferenceToTheParentEntity).ToList();
            }
        }

        /// <summary>
        /// Builds the reference-related and column-related variable lists from the full variable
        /// set. Each list is a new List produced by a LINQ filter, so later removals from one list
        /// do not affect the others.
        /// </summary>
        private static void PopulateReferenceVariableDeclarationNodeList(BaseEntityDeclarationNode entityDeclarationNode)
        {
            // Foreign-key mapping covers entity references other than the parent reference, plus
            // the variable named EventRegistration, plus any derived-child entity reference.
            // PrepareDerivedChildData may later remove the entry named after the parent.
            entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyMappingReferencedEntities = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(referencedEntityDeclarationNode => (referencedEntityDeclarationNode.IsAnEntityReference && !referencedEntityDeclarationNode.IsReferenceToTheParentEntity) ||
                                                                                                                                                                                                        referencedEntityDeclarationNode.VariableName == "EventRegistration" ||
                                                                                                                                                                                                        referencedEntityDeclarationNode.IsADerivedChildEntityReference).ToList();
            // Every kind of entity reference (plain, child or derived child), without the
            // EventRegistration and Id variables.
            entityDeclarationNode.EntityDeclarationBodyNode.ReferencedEntityVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(referencedEntityDeclarationNode => (referencedEntityDeclarationNode.IsAnEntityReference ||
                                                                                                                                              referencedEntityDeclarationNode.IsAChildEntityReference ||
                                                                                                                                              referencedEntityDeclarationNode.IsADerivedChildEntityReference) && referencedEntityDeclarationNode.VariableName != "EventRegistration" && referencedEntityDeclarationNode.VariableName != "Id").ToList();
            // Plain properties for the class body. Id, EventRegistration, ALDENORFile and
            // SecuredText typed variables, child entity references and child list references are
            // all removed.
            entityDeclarationNode.EntityDeclarationBodyNode.FilteredVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(filteredVariableDeclarationNode =>
                       filteredVariableDeclarationNode.VariableName != "Id" &&
                       filteredVariableDeclarationNode.VariableName != "EventRegistration" &&
                       filteredVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "ALDENORFile" &&
                       filteredVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "SecuredText" &&
                       !filteredVariableDeclarationNode.IsAChildEntityReference &&
                       !filteredVariableDeclarationNode.IsAChildListReference).ToList();
            // For a single child entity, the parent reference is also removed from the filtered
            // properties.
            if (entityDeclarationNode.SuppressParentReference)
            {
                entityDeclarationNode.EntityDeclarationBodyNode.FilteredVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.FilteredVariableDeclarationNodes.Where(filteredVariableDeclaration => !filteredVariableDeclaration.IsReferenceToTheParentEntity).ToList();
            }

            // For a derived child entity list, the store list still keeps the parent reference for
            // a derived child and the derived-child variables. The else branch removes both of
            // those.
            if (DerivedEntityDetail.IsADerviedChildEntityList(entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
            {
                entityDeclarationNode.EntityDeclarationBodyNode.PrepareForStoreVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode =>
                    variableDeclarationNode.VariableName != "Id" &&
                    variableDeclarationNode.VariableName != "EventRegistration" &&
                    (variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference) &&
                    !variableDeclarationNode.IsAChildEntityReference &&
                    !variableDeclarationNode.IsAChildListReference).ToList();
            }
            else
            {
                // In the general case, the store list holds plain and derived-child entity
                // references, but not Id, EventRegistration, child references, child-list
                // references, the parent reference for a derived child, or variables of a derived
                // child.
                entityDeclarationNode.EntityDeclarationBodyNode.PrepareForStoreVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode =>
                                    variableDeclarationNode.VariableName != "Id" &&
                                    variableDeclarationNode.VariableName != "EventRegistration" &&
                                    (variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference) &&
                                    !variableDeclarationNode.IsAChildEntityReference &&
                                    !variableDeclarationNode.IsAChildListReference &&
                                    !variableDeclarationNode.IsAParentReferenceForDerivedChild &&
                                    !variableDeclarationNode.IsADerivedChild).ToList();
            }

            // The && operators bind tighter than ||. A derived-child entity reference is therefore
            // always included, even when its name matches the id property or EventRegistration.
            // Plain entity references must pass all the name and kind checks.
            entityDeclarationNode.EntityDeclarationBodyNode.ChildReferenceVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode =>
                                variableDeclarationNode.VariableName != entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty &&
                                variableDeclarationNode.VariableName != "EventRegistration" &&
                                variableDeclarationNode.IsAnEntityReference && !variableDeclarationNode.IsAChildEntityReference && !variableDeclarationNode.IsAChildListReference ||
                                variableDeclarationNode.IsADerivedChildEntityReference).ToList();
            if (entityDeclarationNode.SuppressParentReference)
            {
                entityDeclarationNode.EntityDeclarationBodyNode.ChildReferenceVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ChildReferenceVariableDeclarationNodes.Where(entityReferenceVariableDeclaration => !entityReferenceVariableDeclaration.IsReferenceToTheParentEntity).ToList();
            }
            // Plain data variables: anything that is not an id, EventRegistration, entity
            // reference, derived-child reference, child-list reference or child entity reference.
            entityDeclarationNode.EntityDeclarationBodyNode.NonReferencedVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode =>
                                variableDeclarationNode.VariableName != entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty &&
                                variableDeclarationNode.VariableName != "EventRegistration" &&
                                !variableDeclarationNode.IsAnEntityReference &&
                                !variableDeclarationNode.IsADerivedChildEntityReference &&
                                !variableDeclarationNode.IsAChildListReference &&
                                !variableDeclarationNode.IsAChildEntityReference).ToList();

            // Property names to ignore, taken from entity, child and derived-child references
            // other than Id and EventRegistration. Distinct applies only to this first query, by
            // name.
            entityDeclarationNode.EntityDeclarationBodyNode.IgnorablePropertyVariableDeclarationNodes =
            (from referencedEntityDeclarationNode
            in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes
             where (referencedEntityDeclarationNode.IsAnEntityReference ||
                referencedEntityDeclarationNode.IsAChildEntityReference ||
                referencedEntityDeclarationNode.IsADerivedChildEntityReference) &&
                referencedEntityDeclarationNode.VariableName != "Id" &&
                referencedEntityDeclarationNode.VariableName != "EventRegistration"
             select referencedEntityDeclarationNode.VariableName).Distinct().ToList();

            // Child-list reference names and entity-list variable names are appended afterwards
            // without removing duplicates, so one name may occur more than once in the final list.
            entityDeclarationNode.EntityDeclarationBodyNode.IgnorablePropertyVariableDeclarationNodes.AddRange(from childEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes
                                                                                                               where childEntityDeclarationNode.IsAChildListReference
                                                                                                               select childEntityDeclarationNode.VariableName);
            entityDeclarationNode.EntityDeclarationBodyNode.IgnorablePropertyVariableDeclarationNodes.AddRange(from entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes
                                                                                                               select entityListDeclarationNode.ListVariableName);

            // Distinct uses QueryBuilder.VariableDeclarationNodeComparer and keeps the first of
            // any nodes it treats as equal, before child references are filtered out.
            entityDeclarationNode.EntityDeclarationBodyNode.NonChildEntityListVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Distinct(QueryBuilder.VariableDeclarationNodeComparer).Where(variableDeclarationNode => !variableDeclarationNode.IsAChildListReference &&
                                                                                                                      !variableDeclarationNode.IsAChildEntityReference).ToList();
            // Besides Id, EventRegistration and ObjectId, this list also drops the parent
            // reference, child-list references and any variable typed Sequence.
            entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodesWithoutId = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode => variableDeclarationNode.VariableName != "Id" &&
                                                                                                                        !variableDeclarationNode.IsReferenceToTheParentEntity &&
                                                                                                                        !variableDeclarationNode.IsAChildListReference &&
                                                                                                                        variableDeclarationNode.VariableName != "EventRegistration" &&
                                                                                                                        variableDeclarationNode.VariableName != "ObjectId" &&
                                                                                                                        variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "Sequence").ToList();
            // Child-list references, EventRegistration, ObjectId and variables of a derived child
            // are left out. Id and the parent reference stay in.
            entityDeclarationNode.EntityDeclarationBodyNode.NonDerivedEntityAttributeVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(variableDeclarationNode => !variableDeclarationNode.IsAChildListReference &&
                                                                                                                        variableDeclarationNode.VariableName != "EventRegistration" &&
                                                                                                                        variableDeclarationNode.VariableName != "ObjectId" &&
                                                                                                                        !variableDeclarationNode.IsADerivedChild).ToList();
        }

        /// <summary>
        /// Adds two entries for each call: first a history entry whose qualified name and DbSet
        /// name are the entity's with History appended, then the entity itself. For example, DbSet
        /// Orders gives OrdersHistory.
        /// </summary>
        private static void PopulateMappedEntities(BaseEntityDeclarationNode entityDeclarationNode)
        {
            BaseEntityDeclarationNode.MappedEntities.Add(new MappedEntity
            {
                QualifiedName = new QualifiedName($"{entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName}History"),
                DbSetName = $"{entityDeclarationNode.EntityQualifiedNameNode.DbSetName}History"
            });

            // IsDerived and HasDescendants let writers tell leaf, derived and base entities apart.
            // HasDescendants is true when at least one derived declaration exists.
            BaseEntityDeclarationNode.MappedEntities.Add(new MappedEntity
            {
                QualifiedName = entityDeclarationNode.EntityQualifiedNameNode.QualifiedName,
                DbSetName = entityDeclarationNode.EntityQualifiedNameNode.DbSetName,
                IsDerived = entityDeclarationNode.IsADerivedEntity,
                HasDescendants = entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0
            });
        }

        /// <summary>
        /// Groups variables by data type name for type-specific code generation. A variable can
        /// land in several groups, for example an optional Date in both the nullable-date and the
        /// cloneable lists.
        /// </summary>
        private static void PopulateDataTypeList(BaseEntityDeclarationNode entityDeclarationNode)
        {
            // Both Currency and NullableCurrency go here, whether marked optional or not.
            entityDeclarationNode.EntityDeclarationBodyNode.CurrencyVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(currencyVariableDeclarationNode => currencyVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" ||
                                                                          currencyVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "NullableCurrency").ToList();
            entityDeclarationNode.EntityDeclarationBodyNode.DecimalVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(decimalVariableDeclarationNode => decimalVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Decimal").ToList();
            // Only Integer and Date variables marked optional go into the nullable lists. Required
            // ones are left out.
            entityDeclarationNode.EntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(integerVariableDeclarationNode => integerVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Integer" &&
                                                                          integerVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional).ToList();
            entityDeclarationNode.EntityDeclarationBodyNode.NullableDateVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(dateVariableDeclarationNode => dateVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Date" &&
                                                                          dateVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional).ToList();
            entityDeclarationNode.EntityDeclarationBodyNode.SequenceVariableDeclrationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(sequenceVariableDeclarationNode => sequenceVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Sequence").ToList();
            // Required text covers Text and SecuredText that are not marked optional.
            entityDeclarationNode.EntityDeclarationBodyNode.RequiredTextVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(referencedEntityDeclarationNode => (referencedEntityDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Text" || referencedEntityDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "SecuredText") && !referencedEntityDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional).ToList();
            entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(eCVariableDeclarationNode => eCVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "ALDENORFile").ToList();
            entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(eCVariableDeclarationNode => eCVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "SecuredText").ToList();
            // The method group applies the same rule as the public IsCloneableDataType, so this
            // list matches the IsCloneableDataType flags set in PrepareClassProperties.
            entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where(IsCloneableDataType).ToList();
        }

        /// <summary>
        /// Decides id naming for a derived child entity and trims its parent mapping. Every other
        /// entity just copies InternalNameOfIdProperty into NameOfIdProperty.
        /// </summary>
        private static void PrepareDerivedChildData(BaseEntityDeclarationNode entityDeclarationNode)
        {
            if (entityDeclarationNode.IsADerivedEntity && entityDeclarationNode.IsAChildEntity)
            {
                // Looks up the foreign-key mapping entry whose variable name equals the parent's
                // short name. If found, it is removed so the derived child does not map that
                // parent key itself.
                var foreignKeyVariableDeclarationNode = entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyMappingReferencedEntities.FirstOrDefault(variableDeclarationNode => variableDeclarationNode.VariableName == entityDeclarationNode.ParentEntityQualifiedName.Name);

                if (foreignKeyVariableDeclarationNode != null)
                {
                    entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyMappingReferencedEntities.Remove(foreignKeyVariableDeclarationNode);
                }

                // DerivedChildVariableName comes from the DerivedEntityDetail registry by child
                // and parent short names.
                entityDeclarationNode.IsADerivedChild = true;
                entityDeclarationNode.DerivedChildVariableName = DerivedEntityDetail.GetChildVariableName(entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.ParentEntityQualifiedName.Name);

                // An indirect derived child (one that derives from a child) checks whether any
                // ascendant or descendant column list already has an Id.
                if (entityDeclarationNode.IsIndirectDerivedChild)
                {
                    // All returns true on an empty list. For example, if no master variable is
                    // named Id and the parent is Order, RequiresParentId is true and the id
                    // property becomes OrderId.
                    entityDeclarationNode.RequiresParentId = entityDeclarationNode.MasterVariableDeclarationNodeList.All(variableDeclarationNode => variableDeclarationNode.VariableName != "Id");

                    // SingleOrDefault throws InvalidOperationException when more than one filtered
                    // uses statement has the parent's short name. When none matches, Remove(null)
                    // returns false and the list is unchanged.
                    var usesStatement = entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements.SingleOrDefault(usesStatement => usesStatement.QualifiedName.Name == entityDeclarationNode.ParentEntityQualifiedName.Name);
                    entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements.Remove(usesStatement);
                    if (entityDeclarationNode.RequiresParentId)
                    {
                        entityDeclarationNode.NameOfIdProperty = $"{entityDeclarationNode.ParentEntityQualifiedName.Name}Id";
                    }
                    else
                    {
                        entityDeclarationNode.NameOfIdProperty = "Id";
                    }
                    // Keeps the internal id name in step with the public one, so list filters that
                    // compare against InternalNameOfIdProperty exclude the right variable.
                    entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = entityDeclarationNode.NameOfIdProperty;
                }
                else
                {
                    // A direct derived child keeps Id and exposes itself under the registered
                    // child variable name.
                    entityDeclarationNode.NameOfIdProperty = "Id";
                    entityDeclarationNode.PropertyNameOfChildEntity = entityDeclarationNode.DerivedChildVariableName;
                }
            }
            else
            {
                // For example, a top-level entity gets Id, and a plain child gets the
                // parent-derived name that PrepareChildEntityNodes assigned.
                entityDeclarationNode.NameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
            }
        }

        /// <summary>
        /// Turns a derived node into a child of a registered parent, adds a reference to that
        /// parent when one is needed, and then continues through PrepareDerivedEntityNode. It
        /// returns whatever that call returns, which may be a new list wrapper.
        /// </summary>
        private static BaseEntityDeclarationNode PrepareDerivedChildEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode derivedEntityDeclarationNode)
        {
            // Child entity lists already carry their parent and id names from the caller, so only
            // single-child derived nodes are filled here. Setting IsAChildEntity stops
            // PrepareDerivedEntityNode from sending the node straight back here.
            if (!derivedEntityDeclarationNode.IsAChildEntityList)
            {
                derivedEntityDeclarationNode.IsAChildEntity = true;
                derivedEntityDeclarationNode.ParentEntityQualifiedName = DerivedEntityDetail.GetParentEntityQualifiedName(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name);
                derivedEntityDeclarationNode.NameOfParentId = FindNameOfParentId(derivedEntityDeclarationNode.ParentEntityQualifiedName, null);
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                // The external id name is the camel-cased base entity name followed by Id.
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty = $"{derivedEntityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase()}Id";
            }

            // The parent reference is added only when the base has not already implemented one and
            // no variable already has the parent's short name, so the node never gets two
            // variables with that name.
            if (!derivedEntityDeclarationNode.BaseHasImplementedParentReference && derivedEntityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.All(vdn => vdn.VariableName != derivedEntityDeclarationNode.ParentEntityQualifiedName.Name))
            {
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
                {
                    IsAnEntityReference = true,
                    IsReferenceToTheParentEntity = true,
                    ParentEntityQualifiedName = derivedEntityDeclarationNode.ParentEntityQualifiedName,
                    NameOfParentId = derivedEntityDeclarationNode.NameOfParentId,
                    VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                    {
                        QualifiedName = derivedEntityDeclarationNode.ParentEntityQualifiedName
                    },
                    VariableName = derivedEntityDeclarationNode.ParentEntityQualifiedName.Name,
                    IsAParentReferenceForDerivedChild = true,
                });
                // Marked IsAParentReferenceForDerivedChild, so the store list and the ascendant
                // column list leave this reference out. The uses statement lets the generated code
                // refer to the parent type.
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = derivedEntityDeclarationNode.ParentEntityQualifiedName });
            }

            // Continues into the general preparation. It also wraps the node in a list node if the
            // registry says it belongs to a child list.
            return PrepareDerivedEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
        }

        /// <summary>
        /// Prepares every direct derived declaration of a base. Each one inherits naming and flags
        /// from the base, is classified against DerivedEntityDetail, and is sent down the matching
        /// path.
        /// </summary>
        private static void PrepareDerivedEntityNodes(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode baseEntityDeclarationNode)
        {
            foreach (var derivedEntityDeclarationNode in baseEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
            {
                // PropertyNameOfChildEntity, NameOfIdProperty and RequiresIntersectionHistoryTable
                // are taken from the base as the base stands now, so the base must already be
                // prepared.
                derivedEntityDeclarationNode.PropertyNameOfChildEntity = baseEntityDeclarationNode.PropertyNameOfChildEntity;
                derivedEntityDeclarationNode.NameOfIdProperty = baseEntityDeclarationNode.NameOfIdProperty;
                derivedEntityDeclarationNode.BaseEntityQualifiedName = baseEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName;
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty = $"{derivedEntityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase()}Id";
                derivedEntityDeclarationNode.RequiresIntersectionHistoryTable = baseEntityDeclarationNode.RequiresIntersectionHistoryTable;
                // IsBaseTypeReference marks this uses statement so the filter in
                // PrepareEntityDeclarationNodeProperties drops it from FilteredUsesStatements.
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = baseEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, IsBaseTypeReference = true });
                // Names the base treats as optional also count for the derived node. They matter
                // for the int? or int choice in PrepareChangeTypeProperties.
                derivedEntityDeclarationNode.EntityDeclarationBodyNode.OptionalVariableDeclarationNames.AddRange(baseEntityDeclarationNode.EntityDeclarationBodyNode.OptionalVariableDeclarationNames);

                BaseEntityDeclarationNode derivedEntityBody;
                // The four branches are tried in order: the derived node itself as a child, the
                // base as a child, the derived node as a child list, the base as a child list.
                // Only the first match runs.
                if (DerivedEntityDetail.HasAChildEntityReference(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name) || DerivedEntityDetail.IsADerivedChildEntity(derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
                {
                    // The parent comes from the registry by the derived node's short name.
                    derivedEntityDeclarationNode.ParentEntityQualifiedName = DerivedEntityDetail.GetParentEntityQualifiedName(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name);

                    derivedEntityBody = PrepareDerivedChildEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
                }
                else if (DerivedEntityDetail.HasAChildEntityReference(baseEntityDeclarationNode.EntityQualifiedNameNode.Name))
                {
                    // Registers the derived node as a derived child of the base name with no
                    // variable name. From then on it counts as an indirect derived child, and the
                    // base's parent reference covers it.
                    DerivedEntityDetail.AddDerivedChildEntityReference(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name, baseEntityDeclarationNode.EntityQualifiedNameNode.Name, variableName: null);
                    derivedEntityDeclarationNode.BaseHasImplementedParentReference = true;
                    derivedEntityDeclarationNode.IsIndirectDerivedChild = true;
                    // The uses statement names the base's parent, because the derived child
                    // reaches that parent through the base.
                    derivedEntityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = baseEntityDeclarationNode.ParentEntityQualifiedName });

                    derivedEntityBody = PrepareDerivedChildEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
                }
                else if (DerivedEntityDetail.HasAChildEntityListReference(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name) || DerivedEntityDetail.IsADerviedChildEntityList(derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
                {
                    // A derived node that is itself registered as a child list takes its parent
                    // from the registry and uses Id as its internal id name.
                    derivedEntityDeclarationNode.IsAChildEntityList = true;
                    var parentEntityDeclarationNode = DerivedEntityDetail.GetParentEntity(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name);
                    derivedEntityDeclarationNode.ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName;
                    derivedEntityDeclarationNode.NameOfParentId = FindNameOfParentId(derivedEntityDeclarationNode.ParentEntityQualifiedName, null);
                    derivedEntityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                    derivedEntityBody = PrepareDerivedChildEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
                }
                else if (DerivedEntityDetail.HasAChildEntityListReference(baseEntityDeclarationNode.EntityQualifiedNameNode.Name))
                {
                    // A node that derives from a child list becomes an indirect derived child list
                    // under the base's parent, and is registered by short names with no list
                    // variable name.
                    derivedEntityDeclarationNode.IsAChildEntityList = true;
                    derivedEntityDeclarationNode.BaseHasImplementedParentReference = true;
                    derivedEntityDeclarationNode.IsIndirectDerivedChildList = true;
                    derivedEntityDeclarationNode.ParentEntityQualifiedName = DerivedEntityDetail.GetParentEntityQualifiedName(baseEntityDeclarationNode.EntityQualifiedNameNode.Name);
                    derivedEntityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                    DerivedEntityDetail.AddDerivedChildEntityListReference(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name, baseEntityDeclarationNode.EntityQualifiedNameNode.Name, listVariableName: null);

                    derivedEntityBody = PrepareDerivedChildEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
                }
                else
                {
                    // With no child or list registration, the node goes through the plain derived
                    // path.
                    derivedEntityBody = PrepareDerivedEntityNode(sourceCodeContext, derivedEntityDeclarationNode);
                }

                // Only list nodes are collected: either the derived node was already a list node,
                // or PrepareDerivedEntityNode wrapped it. A list derived from a list is flagged as
                // indirect.
                if (derivedEntityBody is ChildEntityListDeclarationNode childEntityListDeclarationNode)
                {
                    if (baseEntityDeclarationNode.IsAChildEntityList)
                    {
                        childEntityListDeclarationNode.IsIndirectDerivedChildList = true;
                    }
                    baseEntityDeclarationNode.EntityDeclarationBodyNode.DerivedChildEntityListDeclarationNodes.Add(childEntityListDeclarationNode);
                }
            }
        }

        /// <summary>
        /// Gives a non-derived child a reference back to its parent and then prepares the child
        /// fully. The reference is added before PrepareData so it shows up in the child's column,
        /// foreign-key and store lists.
        /// </summary>
        private static void PrepareChildEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode parentEntityDeclarationNode, BaseEntityDeclarationNode childEntityDeclarationNode)
        {
            // The parent's own NameOfParentId is passed through, so FindNameOfParentId can keep an
            // inherited name when the registry gives no other.
            var parentEntityNameOfParentDeclarationNode = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId);
            // The parent reference is named after the parent's short name. PopulateVariableList
            // and the SuppressParentReference filters look for it through
            // IsReferenceToTheParentEntity.
            childEntityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
            {
                IsAnEntityReference = true,
                IsReferenceToTheParentEntity = true,
                ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName,
                NameOfParentId = parentEntityNameOfParentDeclarationNode,
                VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                {
                    QualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName
                },
                VariableName = parentEntityDeclarationNode.EntityQualifiedNameNode.Name
            });

            // Recurses: the child's own children and child lists are prepared the same way.
            PrepareData(sourceCodeContext, childEntityDeclarationNode);
            PrepareChildEntityNodes(sourceCodeContext, childEntityDeclarationNode);
            PrepareChildEntityListNodes(sourceCodeContext, childEntityDeclarationNode);
        }

        /// <summary>
        /// Prepares each child entity list of a parent, then the list's derived declarations.
        /// </summary>
        private static void PrepareChildEntityListNodes(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode parentEntityDeclarationNode)
        {
            foreach (var childEntityListDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes)
            {
                // These flags and names are set before PrepareChildEntityNode, because PrepareData
                // reads IsAChildEntityList and InternalNameOfIdProperty.
                childEntityListDeclarationNode.IsAChildEntityList = true;
                childEntityListDeclarationNode.ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName;
                childEntityListDeclarationNode.NameOfParentId = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId);
                childEntityListDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                childEntityListDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName });
                // A list registered as a derived child list is only recorded against the parent
                // and its list variable name here. It is prepared later through the derived path,
                // when its hierarchy is processed.
                if (DerivedEntityDetail.IsADerviedChildEntityList(childEntityListDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
                {
                    DerivedEntityDetail.AddChildEntityListReference(childEntityListDeclarationNode.EntityQualifiedNameNode.Name, parentEntityDeclarationNode, childEntityListDeclarationNode.ListVariableName);
                }
                else
                {
                    PrepareChildEntityNode(sourceCodeContext, parentEntityDeclarationNode, childEntityListDeclarationNode);
                }

                // Runs for both kinds of list, so derived lists below a list are always visited.
                PrepareDerivedEntityNodes(sourceCodeContext, childEntityListDeclarationNode);
            }
        }

        /// <summary>
        /// Prepares each single child entity of a parent, then any derived declarations below that
        /// child.
        /// </summary>
        private static void PrepareChildEntityNodes(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode parentEntityDeclarationNode)
        {
            foreach (var childEntityDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes)
            {
                childEntityDeclarationNode.ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName;
                childEntityDeclarationNode.NameOfParentId = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId);
                // A single child uses the parent-derived id name as its own internal id. For
                // example, under parent Order with no registry override, this is OrderId.
                childEntityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = childEntityDeclarationNode.NameOfParentId;
                // The external id name is the camel-cased parent name followed by Id.
                childEntityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty = $"{parentEntityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase()}Id";
                childEntityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName });
                // A registered derived child is only recorded and flagged as derived here. Its
                // full preparation happens later through the derived path.
                if (DerivedEntityDetail.IsADerivedChildEntity(childEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
                {
                    DerivedEntityDetail.AddChildEntityReference(childEntityDeclarationNode.EntityQualifiedNameNode.Name, parentEntityDeclarationNode, childEntityDeclarationNode.VariableName);
                    childEntityDeclarationNode.IsADerivedEntity = true;
                }
                else
                {
                    PrepareChildEntityNode(sourceCodeContext, parentEntityDeclarationNode, childEntityDeclarationNode);
                }

                // Derived declarations of a child are tied to the child's parent before
                // PrepareDerivedEntityNodes runs. They are registered under the child's variable
                // name and flagged indirect, with the base's parent reference counted as already
                // implemented.
                if (childEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0)
                {
                    foreach (var derivedChildEntityDeclarationNode in childEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
                    {
                        derivedChildEntityDeclarationNode.BaseHasImplementedParentReference = true;
                        DerivedEntityDetail.AddChildEntityReference(derivedChildEntityDeclarationNode.EntityQualifiedNameNode.Name, parentEntityDeclarationNode, childEntityDeclarationNode.VariableName);
                        derivedChildEntityDeclarationNode.IsIndirectDerivedChild = true;
                        derivedChildEntityDeclarationNode.ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName;
                        // Takes the child's PropertyNameOfChildEntity as it stands at this point.
                        derivedChildEntityDeclarationNode.PropertyNameOfChildEntity = childEntityDeclarationNode.PropertyNameOfChildEntity;
                        derivedChildEntityDeclarationNode.EntityDeclarationBodyNode.UsesStatements.Add(new UsesStatement { QualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName });
                    }

                    // The child is passed as the base, so each derived declaration copies naming
                    // from it.
                    PrepareDerivedEntityNodes(sourceCodeContext, childEntityDeclarationNode);
                }
            }
        }

        /// <summary>
        /// Central dispatcher for derived and hierarchy nodes. It returns the node that was
        /// actually prepared, which is either the input or a new child-list wrapper that callers
        /// must use instead.
        /// </summary>
        private static BaseEntityDeclarationNode PrepareDerivedEntityNode(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            // A node registered as having a child entity reference but not yet marked a child is
            // routed to PrepareDerivedChildEntityNode. That method marks it a child and calls back
            // here, so this branch is not taken a second time.
            if (!entityDeclarationNode.IsAChildEntity && DerivedEntityDetail.HasAChildEntityReference(entityDeclarationNode.EntityQualifiedNameNode.Name))
            {
                return PrepareDerivedChildEntityNode(sourceCodeContext, entityDeclarationNode);
            }
            else if (!entityDeclarationNode.IsAChildEntityList && DerivedEntityDetail.HasAChildEntityListReference(entityDeclarationNode.EntityQualifiedNameNode.Name))
            {
                // A node registered as having a child entity list reference, but not yet flagged
                // as a list, is replaced by a TChildEntityListDeclarationNode. The wrapper takes
                // over its body, names, description, derived flag and inherited collections, and
                // gets its parent from the registry.
                entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                var parentEntityDeclarationNode = DerivedEntityDetail.GetParentEntity(entityDeclarationNode.EntityQualifiedNameNode.Name);
                var derivedChildEntityDeclarationNode = new TChildEntityListDeclarationNode
                {
                    IsAChildEntityList = true,
                    BaseEntityQualifiedName = entityDeclarationNode.BaseEntityQualifiedName,
                    BaseHasImplementedParentReference = entityDeclarationNode.BaseHasImplementedParentReference,
                    EntityDeclarationBodyNode = entityDeclarationNode.EntityDeclarationBodyNode,
                    EntityDescriptionCommentNode = entityDeclarationNode.EntityDescriptionCommentNode,
                    EntityQualifiedNameNode = entityDeclarationNode.EntityQualifiedNameNode,
                    IsADerivedEntity = entityDeclarationNode.IsADerivedEntity,
                    ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName,
                    NameOfParentId = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId),
                    AscendantVariableDeclarationNodeListCollection = entityDeclarationNode.AscendantVariableDeclarationNodeListCollection,
                    InheritedIntersectionTableCollection = entityDeclarationNode.InheritedIntersectionTableCollection,
                    IntersectionTableCollection = entityDeclarationNode.IntersectionTableCollection,
                    FullyQualifiedAscendantNames = entityDeclarationNode.FullyQualifiedAscendantNames
                };
                // The list variable name comes from the registry by entity and parent short names.
                // When the registry has none, the wrapper falls back to the body's
                // InheritedListVariableName, and InitializeInheritedMembers is not called.
                var derivedVariableName = DerivedEntityDetail.GetListVariableName(entityDeclarationNode.EntityQualifiedNameNode.Name, derivedChildEntityDeclarationNode.ParentEntityQualifiedName.Name);
                if (derivedVariableName.IsNotEmpty())
                {
                    derivedChildEntityDeclarationNode.ListVariableName = derivedVariableName;
                    ChildEntityListDeclarationNode.InitializeInheritedMembers(derivedChildEntityDeclarationNode, derivedChildEntityDeclarationNode.ListVariableName);
                }
                else
                {
                    derivedChildEntityDeclarationNode.ListVariableName = entityDeclarationNode.EntityDeclarationBodyNode.InheritedListVariableName;
                }

                // The wrapper is a ChildEntityListDeclarationNode with IsAChildEntityList set, so
                // when the chain reaches this method again none of the three branches match and it
                // falls through to the general preparation.
                return PrepareDerivedChildEntityNode(sourceCodeContext, derivedChildEntityDeclarationNode);
            }
            else if (entityDeclarationNode.IsAChildEntityList && !(entityDeclarationNode is ChildEntityListDeclarationNode))
            {
                // A node flagged as a child list that is not a list node type gets the same
                // wrapping as in the branch above.
                entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty = "Id";
                var parentEntityDeclarationNode = DerivedEntityDetail.GetParentEntity(entityDeclarationNode.EntityQualifiedNameNode.Name);
                var derivedChildEntityDeclarationNode = new TChildEntityListDeclarationNode
                {
                    IsAChildEntityList = true,
                    BaseEntityQualifiedName = entityDeclarationNode.BaseEntityQualifiedName,
                    BaseHasImplementedParentReference = entityDeclarationNode.BaseHasImplementedParentReference,
                    EntityDeclarationBodyNode = entityDeclarationNode.EntityDeclarationBodyNode,
                    EntityDescriptionCommentNode = entityDeclarationNode.EntityDescriptionCommentNode,
                    EntityQualifiedNameNode = entityDeclarationNode.EntityQualifiedNameNode,
                    IsADerivedEntity = entityDeclarationNode.IsADerivedEntity,
                    ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName,
                    NameOfParentId = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId),
                    AscendantVariableDeclarationNodeListCollection = entityDeclarationNode.AscendantVariableDeclarationNodeListCollection,
                    InheritedIntersectionTableCollection = entityDeclarationNode.InheritedIntersectionTableCollection,
                    IntersectionTableCollection = entityDeclarationNode.IntersectionTableCollection,
                    FullyQualifiedAscendantNames = entityDeclarationNode.FullyQualifiedAscendantNames
                };
                var derivedVariableName = DerivedEntityDetail.GetListVariableName(entityDeclarationNode.EntityQualifiedNameNode.Name, derivedChildEntityDeclarationNode.ParentEntityQualifiedName.Name);
                if (derivedVariableName.IsNotEmpty())
                {
                    derivedChildEntityDeclarationNode.ListVariableName = derivedVariableName;
                    ChildEntityListDeclarationNode.InitializeInheritedMembers(derivedChildEntityDeclarationNode, derivedChildEntityDeclarationNode.ListVariableName);
                }
                else
                {
                    derivedChildEntityDeclarationNode.ListVariableName = entityDeclarationNode.EntityDeclarationBodyNode.InheritedListVariableName;
                }

                return PrepareDerivedChildEntityNode(sourceCodeContext, derivedChildEntityDeclarationNode);
            }

            // General path: same order as for plain entities, plus the derived declarations of
            // this node, which recurse back here.
            PrepareData(sourceCodeContext, entityDeclarationNode);
            PrepareChildEntityNodes(sourceCodeContext, entityDeclarationNode);
            PrepareChildEntityListNodes(sourceCodeContext, entityDeclarationNode);
            PrepareDerivedEntityNodes(sourceCodeContext, entityDeclarationNode);

            // Returns the input node unchanged in identity. Only the two wrapping branches return
            // a different object.
            return entityDeclarationNode;
        }

        /// <summary>
        /// Adds one reference variable to the parent for each single child entity, named by the
        /// child's variable name and typed by the child's qualified name.
        /// </summary>
        private static void AddVariableDeclarationsForChildEntities(BaseEntityDeclarationNode parentEntityDeclarationNode)
        {
            foreach (var childEntityDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes)
            {
                var childEntityReferenceDeclarationNode = new TVariableDeclarationNode
                {
                    IsAChildEntityReference = true,
                    VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                    {
                        QualifiedName = childEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName
                    },
                    VariableName = childEntityDeclarationNode.VariableName
                };

                // For a child registered as a derived child, the reference becomes a derived-child
                // reference and its type is marked optional. PrepareClassProperties then gives it
                // a nullable Integer id.
                if (DerivedEntityDetail.IsADerivedChildEntity(childEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
                {
                    childEntityReferenceDeclarationNode.IsAChildEntityReference = false;
                    childEntityReferenceDeclarationNode.IsADerivedChildEntityReference = true;
                    childEntityReferenceDeclarationNode.VariableDataTypeQualifiedNameNode.QualifiedName.MarkedAsOptional = true;
                }

                // Added before the column and list builders run, so each child reference appears
                // in the parent's lists.
                parentEntityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(childEntityReferenceDeclarationNode);
            }
        }

        /// <summary>
        /// Adds one child-list reference variable to the parent for each child entity list, named
        /// by the list variable name.
        /// </summary>
        private static void AddVariableDeclarationsForChildEntityLists(BaseEntityDeclarationNode parentEntityDeclarationNode)
        {
            foreach (var childEntityListDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes)
            {
                // RequiresEnumSupport is true when the list entity declares data values. It feeds
                // ChildEntityListEnumSupportNodes in PopulateVariableList.
                parentEntityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
                {
                    IsAChildListReference = true,
                    RequiresEnumSupport = childEntityListDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode != null,
                    ParentEntityQualifiedName = parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName,
                    NameOfParentId = FindNameOfParentId(parentEntityDeclarationNode.EntityQualifiedNameNode.QualifiedName, parentEntityDeclarationNode.NameOfParentId),
                    VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                    {
                        QualifiedName = childEntityListDeclarationNode.EntityQualifiedNameNode.QualifiedName
                    },
                    VariableName = childEntityListDeclarationNode.ListVariableName
                });
            }
        }

        /// <summary>
        /// Derives the library folder from the entity namespace. For Alpha.Beta.Gamma in project
        /// Alpha the result is Alpha. In project Other it is Alpha.Beta. A single-segment namespace
        /// Alpha always gives Alpha.
        /// </summary>
        private static string BuildLibraryFolderName(SourceCodeContext sourceCodeContext, string entityNamespace)
        {
            var splitNamespace = entityNamespace.Split('.');
            var libraryFolderName = splitNamespace[0];
            // Two segments are used only when there are at least two and the first segment is not
            // the project name.
            if (splitNamespace.Count() > 1 && libraryFolderName != sourceCodeContext.Project.ProjectName)
            {
                libraryFolderName = $"{splitNamespace[0]}.{splitNamespace[1]}";
            }

            return libraryFolderName;
        }

        /// <summary>
        /// Builds the per-table column lists for an entity and its descendants, keyed by bracketed
        /// schema and table name. It then sets the entity's master variable list from them. Each
        /// derived entity gets the ascendants' tables plus its own.
        /// </summary>
        private static void PopulateAscendantDbFieldNameListCollection(BaseEntityDeclarationNode entityDeclarationNode)
        {
            Dictionary<string, List<VariableDeclarationNode>> newVariableDeclarationNodeListCollection;
            // For example, schema dbo and entity Order give the key [dbo].[Order].
            var tableName = $"[{entityDeclarationNode.EntityQualifiedNameNode.SchemaName}].[{entityDeclarationNode.EntityQualifiedNameNode.Name}]";
            IEnumerable<VariableDeclarationNode> variableDeclarationNodeList;
            if (entityDeclarationNode.IsADerivedEntity)
            {
                variableDeclarationNodeList = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes;
                // If this entity's table is already a key, the existing dictionary is reused and
                // its list is appended to in place. This happens, for instance, when the method
                // runs again over an entity.
                if (entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.ContainsKey(tableName))
                {
                    newVariableDeclarationNodeListCollection = entityDeclarationNode.AscendantVariableDeclarationNodeListCollection;
                }
                else
                {
                    // Otherwise the dictionary is copied, holding the ascendants' keys and their
                    // list objects, and an empty list is added for this table, so the ascendants'
                    // dictionary does not gain the new key.
                    newVariableDeclarationNodeListCollection = new Dictionary<string, List<VariableDeclarationNode>>(entityDeclarationNode.AscendantVariableDeclarationNodeListCollection)
                    {
                        { tableName, new List<VariableDeclarationNode>() }
                    };
                }
            }
            else
            {
                // A non-derived entity starts a new dictionary with only its own table, discarding
                // any earlier collection.
                variableDeclarationNodeList = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes;
                newVariableDeclarationNodeListCollection = new Dictionary<string, List<VariableDeclarationNode>>
                {
                    { tableName, new List<VariableDeclarationNode>() }
                };

                // TimeStamp, typed Timestamp, is always the first column of a non-derived table.
                newVariableDeclarationNodeListCollection[tableName].Add(new TVariableDeclarationNode
                {
                    VariableName = "TimeStamp",
                    VariableDataTypeQualifiedNameNode = new TQualifiedNameNode()
                    {
                        QualifiedName = new QualifiedName("Timestamp")
                    }
                });
            }

            // For a registered derived child, the parent reference added for the derived child is
            // not a column of its table.
            if (DerivedEntityDetail.IsADerivedChildEntity(entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName))
            {
                variableDeclarationNodeList = variableDeclarationNodeList.Where(variableDeclarationNode => !variableDeclarationNode.IsAParentReferenceForDerivedChild);
            }

            // Where is evaluated lazily while the list grows, so a node is skipped if the list
            // already holds it. This covers an earlier pass and a duplicate within the same
            // variable list.
            foreach (var variableDeclarationNode in variableDeclarationNodeList.Where(variableDeclarationNode => !newVariableDeclarationNodeListCollection[tableName].Contains(variableDeclarationNode)))
            {
                newVariableDeclarationNodeListCollection[tableName].Add(variableDeclarationNode);
            }

            entityDeclarationNode.AscendantVariableDeclarationNodeListCollection = newVariableDeclarationNodeListCollection;
            // Each derived entity inherits this entity's ascendant names plus this entity's own
            // name, and this dictionary as its starting collection. It then recurses, adding its
            // own table to a copy.
            foreach (var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
            {
                derivedEntityDeclarationNode.FullyQualifiedAscendantNames = new List<QualifiedName>(entityDeclarationNode.FullyQualifiedAscendantNames) { entityDeclarationNode.EntityQualifiedNameNode.QualifiedName };
                derivedEntityDeclarationNode.AscendantVariableDeclarationNodeListCollection = newVariableDeclarationNodeListCollection;
                PopulateAscendantDbFieldNameListCollection(derivedEntityDeclarationNode);
            }

            // Runs after the recursion, because CreateMasterVariableDeclarationNodeList reads the
            // collections that the recursion has just set on the descendants.
            entityDeclarationNode.MasterVariableDeclarationNodeList = CreateMasterVariableDeclarationNodeList(entityDeclarationNode);
        }

        /// <summary>
        /// Sets PropertyName, CSharpDataType and IsCloneableDataType on each variable. It also
        /// builds the foreign-key and non-cloneable lists for writers.
        /// </summary>
        private static void PrepareClassProperties(BaseEntityDeclarationNode entityDeclarationNode)
        {
            foreach (var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes)
            {
                // ObjectId already got its C# type and property name when it was created, and
                // EventRegistration is left as it is, so both are skipped.
                if (variableDeclarationNode.VariableName != "EventRegistration" && variableDeclarationNode.VariableName != "ObjectId")
                {
                    variableDeclarationNode.IsCloneableDataType = IsCloneableDataType(variableDeclarationNode);
                    variableDeclarationNode.PropertyName = variableDeclarationNode.VariableName;
                    // An entity reference becomes an Integer id property. For example, an optional
                    // reference Customer gets the type from SyntaxReplacer for Integer? and the
                    // property name CustomerId.
                    if (variableDeclarationNode.IsAnEntityReference || variableDeclarationNode.IsADerivedChildEntityReference)
                    {
                        var entityReferenceDataType = "Integer";

                        if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
                        {
                            entityReferenceDataType = $"{entityReferenceDataType}?";
                        }

                        variableDeclarationNode.CSharpDataType = SyntaxReplacer.PerformKeywordReplacements(entityReferenceDataType);
                        variableDeclarationNode.PropertyName = $"{variableDeclarationNode.VariableName}Id";

                        // We do not need to add derived child references else we get an ambiguous is exception as they already have a
                        // parent reference to the base class
                        if (variableDeclarationNode.IsADerivedChild == false)
                        {
                            // The foreign-key copy has the same name, property name and C# type,
                            // and uses the same type-name node as the original reference.
                            var variableDeclarationForeignKeyNode = new TVariableDeclarationNode
                            {
                                VariableName = variableDeclarationNode.VariableName,
                                PropertyName = variableDeclarationNode.PropertyName,
                                VariableDataTypeQualifiedNameNode = variableDeclarationNode.VariableDataTypeQualifiedNameNode,
                                CSharpDataType = variableDeclarationNode.CSharpDataType
                            };

                            // The parent-reference details are copied only for the parent
                            // reference, so the writers can tell it apart from other foreign keys.
                            if (variableDeclarationNode.IsReferenceToTheParentEntity)
                            {
                                variableDeclarationForeignKeyNode.IsReferenceToTheParentEntity = true;
                                variableDeclarationForeignKeyNode.NameOfParentId = variableDeclarationNode.NameOfParentId;
                                variableDeclarationForeignKeyNode.ParentEntityQualifiedName = variableDeclarationNode.ParentEntityQualifiedName;
                            }

                            entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.Add(variableDeclarationForeignKeyNode);
                        }
                    }
                    else if (variableDeclarationNode.IsAChildListReference == false)
                    {
                        // Child entity references get no C# type here. Child-list references are
                        // skipped by the branch condition above.
                        if (variableDeclarationNode.IsAChildEntityReference == false)
                        {
                            variableDeclarationNode.CSharpDataType = SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name);
                        }
                        // Non-cloneable variables, including child entity references, go to
                        // NonCloneableVariableDeclarationNodes.
                        if (variableDeclarationNode.IsCloneableDataType == false)
                        {
                            entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes.Add(variableDeclarationNode);
                        }
                        else
                        {
                            // Cloneable types replace the SyntaxReplacer result with the DSL type
                            // name, prefixed with Nullable when optional. For example, an optional
                            // Date gives NullableDate and a Currency gives Currency.
                            variableDeclarationNode.CSharpDataType = variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional
                                ? $"Nullable{variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name}"
                                : variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
                        }
                    }
                }
            }

            // A derived child entity loses its parent-reference foreign key. SingleOrDefault
            // throws InvalidOperationException if more than one foreign key is flagged as the
            // parent reference.
            if (entityDeclarationNode.IsADerivedEntity && entityDeclarationNode.IsAChildEntity)
            {
                var foreignKeyVariableDeclarationNode = entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.SingleOrDefault(variableDeclarationNode => variableDeclarationNode.IsReferenceToTheParentEntity);

                if (foreignKeyVariableDeclarationNode != null)
                {
                    entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.Remove(foreignKeyVariableDeclarationNode);
                }
            }
        }

        /// <summary>
        /// Classifies each change-type variable against the registry and copies its C# type and
        /// property name from the DSL. For references it also queues a companion foreign-key node
        /// ending in Id.
        /// </summary>
        private static void PrepareChangeTypeProperties(List<ChangeTypeVariableDeclarationNode> changeTypeVariableDeclarationNodes, List<string> optionalVariableDeclarationNames, string entityName, string fullyQualifiedEntityName)
        {
            // Companions are collected separately and appended after the loop, because adding to a
            // List while a foreach runs over it throws InvalidOperationException.
            var additionalChangeTypeVariableDeclarationNodes = new List<ChangeTypeVariableDeclarationNode>();
            foreach (var changeTypeVariableDeclarationNode in changeTypeVariableDeclarationNodes)
            {
                // The checks run in order, so a name registered both as a child list and as a
                // child is treated only as a child-list reference.
                if (DerivedEntityDetail.HasAChildEntityListReference(changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name))
                {
                    changeTypeVariableDeclarationNode.IsAChildListReference = true;
                }
                else if (DerivedEntityDetail.HasAChildEntityReference(changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name))
                {
                    changeTypeVariableDeclarationNode.IsAChildEntityReference = true;
                }
                else if (DerivedEntityDetail.IsADerivedChildEntity(changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.FullyQualifiedName))
                {
                    changeTypeVariableDeclarationNode.IsADerivedChildEntityReference = true;
                }

                // The registry may return null for an entity without a registered parent, and the
                // null check below handles that case.
                var parentEntityQualifiedName = DerivedEntityDetail.GetParentEntityQualifiedName(entityName);
                // The parent-reference flag is set only when the variable is named after the
                // registered parent and the entity has a derived-entity registration.
                if (parentEntityQualifiedName != null && parentEntityQualifiedName.Name == changeTypeVariableDeclarationNode.VariableName && DerivedEntityDetail.HasDerivedEntityReference(fullyQualifiedEntityName))
                {
                    changeTypeVariableDeclarationNode.IsAParentReferenceForDerivedChild = true;
                }

                changeTypeVariableDeclarationNode.CSharpDataType = changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
                changeTypeVariableDeclarationNode.PropertyName = changeTypeVariableDeclarationNode.VariableName;

                // List item-type changes and child entity references get no companion foreign key.
                if (changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration == false)
                {
                    // A name listed as optional gives a nullable key. For example, a variable
                    // Owner with NewPropertyName Manager gives PropertyName OwnerId,
                    // NewPropertyName ManagerId and type int?.
                    if (changeTypeVariableDeclarationNode.IsAChildEntityReference == false && optionalVariableDeclarationNames.Contains(changeTypeVariableDeclarationNode.VariableName))
                    {
                        additionalChangeTypeVariableDeclarationNodes.Add(new TChangeTypeVariableDeclarationNode
                        {
                            IsAForeignKey = true,
                            PropertyName = changeTypeVariableDeclarationNode.VariableName + "Id",
                            NewPropertyName = changeTypeVariableDeclarationNode.NewPropertyName + "Id",
                            IsAnEntityReference = true,
                            IsADerivedChildEntityReference = changeTypeVariableDeclarationNode.IsADerivedChildEntityReference,
                            CSharpDataType = "int?",
                            IsAParentReferenceForDerivedChild = changeTypeVariableDeclarationNode.IsAParentReferenceForDerivedChild,
                            VariableDataTypeQualifiedNameNode = changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode
                        });
                    }
                    else if (changeTypeVariableDeclarationNode.IsAChildEntityReference == false)
                    {
                        // Same companion as above, with type int for a name not listed as
                        // optional.
                        additionalChangeTypeVariableDeclarationNodes.Add(new TChangeTypeVariableDeclarationNode
                        {
                            IsAForeignKey = true,
                            PropertyName = changeTypeVariableDeclarationNode.VariableName + "Id",
                            NewPropertyName = changeTypeVariableDeclarationNode.NewPropertyName + "Id",
                            IsAnEntityReference = true,
                            IsADerivedChildEntityReference = changeTypeVariableDeclarationNode.IsADerivedChildEntityReference,
                            CSharpDataType = "int",
                            IsAParentReferenceForDerivedChild = changeTypeVariableDeclarationNode.IsAParentReferenceForDerivedChild,
                            VariableDataTypeQualifiedNameNode = changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode,
                        });
                    }
                }
            }

            // After this call the list holds the original nodes followed by their companions, in
            // input order.
            changeTypeVariableDeclarationNodes.AddRange(additionalChangeTypeVariableDeclarationNodes);
        }

        /// <summary>
        /// Adds the EventRegistration variable, typed EventRegistration. Most list builders exclude
        /// it by name.
        /// </summary>
        private static void AddEventRegistrationVariableDeclaration(BaseEntityDeclarationNode entityDeclarationNode)
        {
            entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
            {
                VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                {
                    QualifiedName = new QualifiedName("EventRegistration")
                },
                VariableName = "EventRegistration"
            });
        }

        /// <summary>
        /// Adds the ObjectId variable as Text. Its C# type string and property name are set here,
        /// so PrepareClassProperties skips it.
        /// </summary>
        private static void AddObjectIdVariableDeclaration(BaseEntityDeclarationNode entityDeclarationNode)
        {
            entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Add(new TVariableDeclarationNode
            {
                VariableDataTypeQualifiedNameNode = new TQualifiedNameNode
                {
                    QualifiedName = new QualifiedName("Text")
                },
                VariableName = "ObjectId",
                CSharpDataType = "string",
                PropertyName = "ObjectId"
            });
        }

        /// <summary>
        /// Concatenates every table list of this entity's ascendant collection with the master
        /// lists of all descendants, built recursively, then removes duplicates.
        /// </summary>
        private static List<VariableDeclarationNode> CreateMasterVariableDeclarationNodeList(BaseEntityDeclarationNode entityDeclarationNode)
        {
            var masterVariableDeclarationNodeList = new List<VariableDeclarationNode>();

            // This is the collection PopulateAscendantDbFieldNameListCollection has just assigned,
            // covering this table and all ascendant tables.
            var variableDeclarationNodeListCollection = entityDeclarationNode.AscendantVariableDeclarationNodeListCollection;
            foreach (var variableDeclarationNodeList in variableDeclarationNodeListCollection.Values)
            {
                masterVariableDeclarationNodeList.AddRange(variableDeclarationNodeList);
            }

            foreach (var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
            {
                masterVariableDeclarationNodeList.AddRange(CreateMasterVariableDeclarationNodeList(derivedEntityDeclarationNode));
            }

            // Distinct uses QueryBuilder.VariableDeclarationNodeComparer and keeps the first
            // occurrence, so ascendant columns come before descendant ones.
            return masterVariableDeclarationNodeList.Distinct(QueryBuilder.VariableDeclarationNodeComparer).ToList();
        }

        /// <summary>
        /// Tells whether an entity or any of its descendants is one of the context's event
        /// entities, matched by fully qualified name. A null EventEntities list means false.
        /// </summary>
        private static bool HasEvents(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            if (sourceCodeContext.EntityClassification.EventEntities != null)
            {
                var hasAnEvent = sourceCodeContext.EntityClassification.EventEntities.Exists(eventEntity => eventEntity.FullyQualifiedName == entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName);
                // Recurses through the derived declarations. Any stops at the first descendant
                // with an event.
                var descendantHasAnEvent = entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any(derivedEntityDeclarationNode => HasEvents(sourceCodeContext, derivedEntityDeclarationNode));

                return hasAnEvent || descendantHasAnEvent;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the parent id name for a reference to a parent. Registered child parents that
        /// are not derived children are followed upward through the registry until another rule
        /// applies.
        /// </summary>
        private static string FindNameOfParentId(QualifiedName parentEntityName, string nameOfParentId)
        {
            // If the registry reports a child entity reference for the parent's name and the
            // parent is not a derived child, the lookup moves to the parent's registered parent.
            // For example, a chain that ends at Order gives OrderId.
            if (DerivedEntityDetail.HasAChildEntityReference(parentEntityName.Name))
            {
                if (DerivedEntityDetail.IsADerivedChildEntity(parentEntityName.FullyQualifiedName) == false)
                {
                    return FindNameOfParentId(DerivedEntityDetail.GetParentEntityQualifiedName(parentEntityName.Name), nameOfParentId);
                }

                // A derived child parent stops the walk and gives its own name plus Id.
                return $"{parentEntityName.Name}Id";
            }

            // A parent with a child-list registration, or a call with an empty name, gives the
            // parent's name plus Id. For example, Invoice gives InvoiceId.
            if (DerivedEntityDetail.HasAChildEntityListReference(parentEntityName.Name) || nameOfParentId.IsEmpty())
            {
                return $"{parentEntityName.Name}Id";
            }

            // Otherwise the name passed in is kept unchanged.
            return nameOfParentId;
        }
    }
}
