/*
 * Generates the C# output for a whole parsed entity definition by walking its declaration tree and
 * handing each node to writer classes. GenerateSource first runs the read-only and
 * entity-enumeration preparation on this node. It then emits entities without derived
 * declarations, then entities with them, then read-only entities. OutputEntityClass writes one
 * entity's files and recurses into child entities and child entity lists.
 * OutputDerivedEntityClasses walks derived declarations and uses DerivedEntityDetail lookups to
 * pick the output path for each one. All output comes from the writer calls, and the returned
 * source text is empty.
 */
using System.Linq;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class EntityDefinitionNode : VelroLor.Grammar.Entity.Node.EntityDefinitionNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            ReadOnlyWriterPreparation.PrepareReadOnlyEntityDeclarationNodes(sourceCodeContext, this);
            // Both preparation calls run on this node before any writer is invoked.
            // EntityParser.Parse runs this same EnumerateEntityDeclarationNodes call with the same
            // four C# node types, so a definition parsed there is enumerated again here.
            WriterPreparation<
                ChangeTypeVariableDeclarationNode,
                VariableDeclarationNode,
                QualifiedNameNode,
                ChildEntityListDeclarationNode>.EnumerateEntityDeclarationNodes(sourceCodeContext, this);

            // Top-level entities are split by their derived-declaration count. A count of 0 lands
            // in this loop and any higher count in the next, so each entity is handled by exactly
            // one loop, and all non-derived entities are written before any derived one.
            foreach( var entityDeclarationNode in EntityDeclarationNodes.Where( entityDeclarationNode => entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count == 0 ))
            {
                OutputEntityClass( sourceCodeContext, entityDeclarationNode );
            }

            // OutputDerivedEntityClass writes the same files OutputEntityClass does, then walks
            // the entity's derived declarations.
            foreach( var entityDeclarationNode in EntityDeclarationNodes.Where( entityDeclarationNode => entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0 ))
            {
                OutputDerivedEntityClass( sourceCodeContext, entityDeclarationNode );
            }

            // Read-only entities get only the model, repository and map writers, with no history
            // or intersection outputs and no descent into children.
            foreach( var readOnlyEntityDeclarationNode in ReadOnlyEntityDeclarationNodes)
            {
                OutputReadOnlyEntityClassFiles(sourceCodeContext, readOnlyEntityDeclarationNode);
            }

            // All output has gone through the writers, so no text is returned to the caller.
            return string.Empty;
        }

        /// <summary>
        /// Writes one entity's files, then its child entities and child entity lists. Because those
        /// calls lead back into this method, nested children are covered to any depth.
        /// </summary>
        private static void OutputEntityClass( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            OutputEntityClassFiles( sourceCodeContext, entityDeclarationNode );
            OutputChildEntityClasses( sourceCodeContext, entityDeclarationNode );
            OutputChildEntityListClasses( sourceCodeContext, entityDeclarationNode );
        }

        private static void OutputDerivedEntityClass( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            OutputEntityClass( sourceCodeContext, entityDeclarationNode );
            OutputDerivedEntityClasses( sourceCodeContext, entityDeclarationNode );
        }

        private static void OutputEntityClassFiles( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // Intersection history outputs are written only when the entity requires them, and
            // they are written before the entity's own files.
            if (entityDeclarationNode.RequiresIntersectionHistoryTable)
            {
                OutputIntersectionHistoryTableClassFiles( sourceCodeContext, entityDeclarationNode );
            }

            // A UI model is written only when the context has a UI entity list containing an entry
            // with the same fully qualified name. A null list means no UI model.
            if( sourceCodeContext.EntityClassification.UiEntities != null && sourceCodeContext.EntityClassification.UiEntities.Exists( uiEntity => uiEntity.FullyQualifiedName == entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ))
            {
                Writer.UiModelWriter.OutputUiModelClassFile( sourceCodeContext, entityDeclarationNode );
            }
            
            // A service model needs a matching fully qualified name in ServiceModels. It is never
            // written for an entity whose short name is exactly YesNoQuestion, whatever its
            // namespace.
            if( entityDeclarationNode.EntityQualifiedNameNode.Name != "YesNoQuestion" && sourceCodeContext.ServiceContext.ServiceModels != null && sourceCodeContext.ServiceContext.ServiceModels.Exists( serviceModel => serviceModel.FullyQualifiedName == entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ))
            {
                Writer.ServiceModelWriter.OutputServiceModelClassFile( sourceCodeContext, entityDeclarationNode );
            }
            
            // These six writers run for every entity that reaches this method, with no condition.
            Writer.PersistableEntityModelWriter.OutputModelClassFile( sourceCodeContext, entityDeclarationNode );
            Writer.RepositoryWriter.OutputRepositoryClassFile( sourceCodeContext, entityDeclarationNode );
            Writer.PersistableEntityFrameworkMapWriter.OutputMapClassFile( sourceCodeContext, entityDeclarationNode );
            Writer.EntityFrameworkHistoryMapWriter.OutputHistoryMapClassFile( sourceCodeContext, entityDeclarationNode );
            Writer.HistoryWriter.OutputHistoryClassFile( sourceCodeContext, entityDeclarationNode );
            Writer.HistoryRepositoryWriter.OutputHistoryRepositoryClassFile( sourceCodeContext, entityDeclarationNode );
        }

		private static void OutputIntersectionHistoryTableClassFiles( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // When event list support is required, the event registration intersection table is
            // written first, then every table in IntersectionTableCollection. An empty collection
            // with no event support writes nothing.
            if( entityDeclarationNode.RequiresEventListSupport )
            {
                OutputIntersectionHistoryTableClassFiles( sourceCodeContext, entityDeclarationNode, entityDeclarationNode.EventRegistrationIntersectionTable );
            }
            
            foreach( var intersectionTable in entityDeclarationNode.IntersectionTableCollection )
            {
                OutputIntersectionHistoryTableClassFiles( sourceCodeContext, entityDeclarationNode, intersectionTable.Value );
            }
        }

        private static void OutputReadOnlyEntityClassFiles(SourceCodeContext sourceCodeContext, Entity.Node.ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode)
        {
            Writer.ReadOnlyEntityModelWriter.OutputModelClassFile(sourceCodeContext, readOnlyEntityDeclarationNode);
            Writer.ReadOnlyEntityRepositoryWriter.OutputRepositoryClassFile(sourceCodeContext, readOnlyEntityDeclarationNode);
            
            Writer.ReadOnlyEntityFrameworkMapWriter.OutputMapClassFile( sourceCodeContext, readOnlyEntityDeclarationNode );
        }

        /// <summary>
        /// Each table yields an entry, an entry repository and an entry map, all placed by the
        /// owning entity's library folder and namespace. Only the map also receives the entity's
        /// schema name.
        /// </summary>
        private static void OutputIntersectionHistoryTableClassFiles( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, IntersectionTable intersectionTable )
        {
            Writer.HistoricIntersectionTableEntryWriter.OutputHistoricIntersectionTableEntryFile( sourceCodeContext, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Namespace, intersectionTable );
            Writer.HistoricIntersectionTableEntryRepositoryWriter.OutputHistoricIntersectionTableEntryRepositoryFile( sourceCodeContext, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Namespace, intersectionTable );
            Writer.HistoricIntersectionTableEntryMapWriter.OutputHistoricIntersectionTableEntryMapFile( sourceCodeContext, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Namespace, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, intersectionTable );
        }

		private static void OutputChildEntityClasses( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode parentEntityDeclarationNode )
        {
            foreach( var childEntityDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes )
            {
                // A child that DerivedEntityDetail records as a derived child entity gets no files
                // here, but its own derived declarations are still walked below.
                if( !DerivedEntityDetail.IsADerivedChildEntity( childEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ))
                {
                    OutputEntityClass( sourceCodeContext, childEntityDeclarationNode );
                }
                
                if( childEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0 )
                {
                    OutputDerivedEntityClasses( sourceCodeContext, childEntityDeclarationNode );
                }
            }
        }

        private static void OutputChildEntityListClasses( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode parentEntityDeclarationNode )
        {
            foreach( var childEntityListDeclarationNode in parentEntityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                // Same rule as for child entities, using the child-entity-list lookup instead.
                if( !DerivedEntityDetail.IsADerviedChildEntityList( childEntityListDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ))
                {
                    OutputEntityClass( sourceCodeContext, childEntityListDeclarationNode );
                }
                
                if( childEntityListDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0 )
                {
                    OutputDerivedEntityClasses( sourceCodeContext, childEntityListDeclarationNode );
                }
            }
        }

        private static void OutputDerivedEntityClasses( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode baseEntityDeclarationNode )
        {
            foreach( var derivedEntityDeclarationNode in baseEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes )
            {
                // Plain derived entity: it is not a derived child entity list, not a derived child
                // entity, and (checked by short name) has no child entity list reference. It is
                // written together with its own derived declarations.
                if( !DerivedEntityDetail.IsADerviedChildEntityList( derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ) && !DerivedEntityDetail.IsADerivedChildEntity( derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ) && !DerivedEntityDetail.HasAChildEntityListReference( derivedEntityDeclarationNode.EntityQualifiedNameNode.Name) )
                {
                    OutputDerivedEntityClass( sourceCodeContext, derivedEntityDeclarationNode );
                }
                else if( DerivedEntityDetail.IsADerivedChildEntity( derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ))
                {
                    // Reached by a derived child entity. A node that is both a derived child
                    // entity and a derived child entity list fails the first test and lands here,
                    // so it gets the same output as a plain derived entity.
                    OutputDerivedEntityClass( sourceCodeContext, derivedEntityDeclarationNode );
                }
                else if( DerivedEntityDetail.IsADerviedChildEntityList( derivedEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ) || DerivedEntityDetail.HasAChildEntityListReference(derivedEntityDeclarationNode.EntityQualifiedNameNode.Name))
                {
                    // This path receives the base node, not the derived one, so every derived
                    // declaration reaching it walks the base's
                    // DerivedChildEntityListDeclarationNodes again.
                    OutputDerivedChildEntityListClass( sourceCodeContext, baseEntityDeclarationNode );
                }
            }
        }

        /// <summary>
        /// Each derived child entity list of the base is written as a full entity and then has its
        /// own derived declarations walked, which can recurse back into this method.
        /// </summary>
        private static void OutputDerivedChildEntityListClass( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode baseEntityDeclarationNode )
        {
            foreach( var childEntityListDeclarationNode in baseEntityDeclarationNode.EntityDeclarationBodyNode.DerivedChildEntityListDeclarationNodes )
            {
                OutputEntityClass( sourceCodeContext, childEntityListDeclarationNode );
                OutputDerivedEntityClasses( sourceCodeContext, childEntityListDeclarationNode );
            }

        }
    }
}
