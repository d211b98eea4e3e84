/*
 * Prepares read-only entity declarations for code generation, one entity at a time. Each variable
 * in the cloneable, sequence and plain lists gets its C# type name, then the Id variable is
 * dropped from the plain list. The entity's qualified name and DbSet name are then recorded in the
 * static BaseEntityDeclarationNode.MappedEntities collection. Typing runs before the Id removal,
 * so an Id variable in the plain list is still typed. All results are written into the nodes and
 * that shared collection.
 */
using System.Collections.Generic;
using System.Linq;

using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity {
    public class ReadOnlyWriterPreparation {
        /// <summary>
        /// Prepares each read-only entity of the definition in list order.
        /// </summary>
        public static void PrepareReadOnlyEntityDeclarationNodes(SourceCodeContext sourceCodeContext, EntityDefinitionNode entityDefinitionNode) {
            foreach(var readOnlyEntityDeclarationNode in entityDefinitionNode.ReadOnlyEntityDeclarationNodes) {
                PrepareReadOnlyEntityDeclarationNode(sourceCodeContext, readOnlyEntityDeclarationNode);
            }
        }

        static void PrepareReadOnlyEntityDeclarationNode(SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode) {
            PrepareClassProperties(readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode);
            RemoveIdPropertyFromVariableList(readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.VariableDeclarationNodes);
            PopulateMappedEntities(readOnlyEntityDeclarationNode);
        }

        static void PrepareClassProperties(ReadOnlyEntityDeclarationBodyNode readOnlyEntityDeclarationBodyNode) {
            foreach(var variableDeclarationNode in readOnlyEntityDeclarationBodyNode.CloneableVariableDeclarationNodes) {
                PrepareClassProperty(variableDeclarationNode);
            }
            foreach(var variableDeclarationNode in readOnlyEntityDeclarationBodyNode.SequenceVariableDeclarationNodes) {
                PrepareClassProperty(variableDeclarationNode);
            }
            foreach(var variableDeclarationNode in readOnlyEntityDeclarationBodyNode.VariableDeclarationNodes) {
                PrepareClassProperty(variableDeclarationNode);
            }
        }

        /// <summary>
        /// An optional type becomes a Nullable-prefixed name, so an optional Currency gives
        /// NullableCurrency. Sequence, Text and a variable named Id take the other path, as do all
        /// non-optional types, through SyntaxReplacer.PerformKeywordReplacements.
        /// </summary>
        static void PrepareClassProperty(VariableDeclarationNode variableDeclarationNode) {
            if(variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional 
                && variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "Sequence" 
                && variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "Text" 
                && !variableDeclarationNode.VariableName.Equals("Id")) {
                variableDeclarationNode.CSharpDataType = string.Format("Nullable{0}", variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name);
                return;
            }
            variableDeclarationNode.CSharpDataType = SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name);            
        }        

        /// <summary>
        /// Exists guards Single, which throws InvalidOperationException if more than one variable
        /// is named Id; with none, the list is left unchanged.
        /// </summary>
        static void RemoveIdPropertyFromVariableList(List<VariableDeclarationNode> variableDeclarationNodes) {
            if(variableDeclarationNodes.Exists(vnd => vnd.VariableName == "Id")) {
                var idVariableDeclarationNode = variableDeclarationNodes.Single(vdn => vdn.VariableName == "Id");
                variableDeclarationNodes.Remove(idVariableDeclarationNode);
            }
        }
        
        /// <summary>
        /// Adds one entry per call; nothing here looks for an existing entry with the same name.
        /// </summary>
        static void PopulateMappedEntities(ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode) {            
            BaseEntityDeclarationNode.MappedEntities.Add(new MappedEntity {
                QualifiedName = readOnlyEntityDeclarationNode.QualifiedNameNode.QualifiedName,
                DbSetName = readOnlyEntityDeclarationNode.QualifiedNameNode.DbSetName
            });            
        }
    }
}
