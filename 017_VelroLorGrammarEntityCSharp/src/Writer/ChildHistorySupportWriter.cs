/*
 * Generates the C# text of a "#region Child History Support" block for one entity declaration. The
 * block holds static methods that load the historic state of related entities as of an execution
 * end time. GenerateSource writes the region opening and then walks five collections of the
 * declaration body in a fixed order: child entities, child entity lists, entity lists, change-type
 * variables, and entity-reference variables. Each step appends to one shared StringWriter.
 * Single-valued relations go through WriteChildFindHistoryMethod and collections go through
 * WriteListFindHistoryMethod, and the region is then closed and the text returned.
 */
using System;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Stateless generator. Its only state is the StringWriter passed down the calls of one
    /// GenerateSource run.
    /// </summary>
    public class ChildHistorySupportWriter
    {
        /// <summary>
        /// The emitted methods appear in the same order as the calls below. If every collection is
        /// empty, the result is only the region markers surrounded by blank lines.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var cSharpOutput = new StringWriter();
            WriteOpenRegion( cSharpOutput,
                             sourceCodeContext );
            ChildEntityHistorySupport( cSharpOutput,
                                       sourceCodeContext,
                                       entityDeclarationNode );
            ChildEntityListHistorySupport( cSharpOutput,
                                           sourceCodeContext,
                                           entityDeclarationNode );
            EntityListHistorySupport( cSharpOutput,
                                      sourceCodeContext,
                                      entityDeclarationNode );
            ChangeTypeVariableHistorySupport( cSharpOutput,
                                              sourceCodeContext,
                                              entityDeclarationNode );
            VariableHistorySupport( cSharpOutput,
                                    sourceCodeContext,
                                    entityDeclarationNode );
            WriteCloseRegion( cSharpOutput,
                              sourceCodeContext );
            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Each child entity yields one Find&lt;VariableName&gt;History method that returns a
        /// single instance. The entity's short name is passed as both the return type and the
        /// History class prefix.
        /// </summary>
        private static void ChildEntityHistorySupport( StringWriter cSharpOutput,
                                                       SourceCodeContext sourceCodeContext,
                                                       BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach ( var childEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes )
            {
                WriteChildFindHistoryMethod( cSharpOutput,
                                             sourceCodeContext,
                                             childEntityDeclarationNode.EntityQualifiedNameNode.Name,
                                             childEntityDeclarationNode.EntityQualifiedNameNode.Name,
                                             childEntityDeclarationNode.VariableName );
            }
        }

        private static void ChildEntityListHistorySupport( StringWriter cSharpOutput,
                                                           SourceCodeContext sourceCodeContext,
                                                           BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach ( var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                // the derivied child entity lists are actually stored on the parent object
                if ( DerivedEntityDetail.IsADerviedChildEntityList( childEntityListDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ) )
                {
                    // Derived child lists are keyed by the parent entity's name instead of the
                    // declaring entity's name. For a parent named Order, the generated method
                    // would take an id parameter named from Order through ToCamelCase. The empty
                    // intersection name selects the QueryAllIds branch in the writer.
                    WriteListFindHistoryMethod( cSharpOutput,
                                                sourceCodeContext,
                                                childEntityListDeclarationNode.ParentEntityQualifiedName.Name,
                                                childEntityListDeclarationNode.EntityQualifiedNameNode.Name,
                                                childEntityListDeclarationNode.EntityQualifiedNameNode.Name,
                                                childEntityListDeclarationNode.ListVariableName,
                                                string.Empty );
                }
                else
                {
                    // Ordinary child lists belong to the entity being generated, so its own name
                    // becomes the id parameter.
                    WriteListFindHistoryMethod( cSharpOutput,
                                                sourceCodeContext,
                                                entityDeclarationNode.EntityQualifiedNameNode.Name,
                                                childEntityListDeclarationNode.EntityQualifiedNameNode.Name,
                                                childEntityListDeclarationNode.EntityQualifiedNameNode.Name,
                                                childEntityListDeclarationNode.ListVariableName,
                                                string.Empty );
                }
            }
        }

        private static void EntityListHistorySupport( StringWriter cSharpOutput,
                                                      SourceCodeContext sourceCodeContext,
                                                      BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
            {
                // Entity lists are resolved through an intersection table looked up by the list's
                // variable name. Its ModelSpecificQualifiedName is passed on, so when it is not
                // empty the generated code gets the ids from that class's FindHistoricEntries
                // instead of QueryAllIds.
                WriteListFindHistoryMethod( cSharpOutput,
                                            sourceCodeContext,
                                            entityDeclarationNode.EntityQualifiedNameNode.Name,
                                            entityListDeclarationNode.ListItemDataTypeNameNode.Name,
                                            entityListDeclarationNode.ListItemDataTypeNameNode.Name,
                                            entityListDeclarationNode.ListVariableName,
                                            entityDeclarationNode.IntersectionTableCollection[entityListDeclarationNode.ListVariableName].QualifiedName.ModelSpecificQualifiedName );
            }
        }

        private static void ChangeTypeVariableHistorySupport( StringWriter cSharpOutput,
                                                              SourceCodeContext sourceCodeContext,
                                                              BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
            {
                // Foreign-key declarations and change-list-item declarations are skipped. The
                // method is named after NewPropertyName rather than the original variable name.
                if ( !changeTypeVariableDeclarationNode.IsAForeignKey && !changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration )
                {
                    WriteChildFindHistoryMethod( cSharpOutput,
                                                 sourceCodeContext,
                                                 changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name,
                                                 changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name,
                                                 changeTypeVariableDeclarationNode.NewPropertyName );
                }
            }
        }

        private static void VariableHistorySupport( StringWriter cSharpOutput,
                                                    SourceCodeContext sourceCodeContext,
                                                    BaseEntityDeclarationNode entityDeclarationNode )
        {
            // The two Where calls act as one AND filter. A variable qualifies only if it
            // references an entity, does not point back to the parent, is not of type
            // EventRegistration, and is not a derived child.
            foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.IsAnEntityReference &&
                                                                                                                                                              !variableDeclarationNode.IsReferenceToTheParentEntity &&
                                                                                                                                                              variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "EventRegistration" )
                                                                                  .Where( variableDeclarationNode => !variableDeclarationNode.IsADerivedChild ) )
            {
                WriteChildFindHistoryMethod( cSharpOutput,
                                             sourceCodeContext,
                                             variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name,
                                             variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name,
                                             variableDeclarationNode.VariableName );
            }
        }

        private static void WriteOpenRegion( StringWriter cSharpOutput,
                                             SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine();
            // PadLeft on an empty string yields exactly CurrentIndentationAmount spaces, which is
            // how every emitted line here is indented.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Child History Support" );
            cSharpOutput.WriteLine();
        }

        private static void WriteChildFindHistoryMethod( StringWriter cSharpOutput,
                                                         SourceCodeContext sourceCodeContext,
                                                         string fullyQualifiedVariableDataType,
                                                         string variableDataType,
                                                         string variableName )
        {
            // Indentation changes go through the context returned by CreateCopy, and each
            // IncreaseTab below is matched by a DecreaseTab.
            var localSourceCodeContext = sourceCodeContext.CreateCopy();

            // Doubled braces escape literal braces in the composite format. With variableName
            // Customer and type Customer, this writes "public static Customer FindCustomerHistory(
            // int? <camel-cased Customer>Id, DateTime executionEndTime ){".
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static {0} Find{1}History( int? {2}Id, DateTime executionEndTime ){{",
                                    fullyQualifiedVariableDataType,
                                    variableName,
                                    variableName.ToCamelCase() );
            localSourceCodeContext.IncreaseTab();
            // The generated guard treats both null and 0 as "no reference" and returns null, so
            // the load below is reached only with a real id.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}Id == 0 || {0}Id == null ) {{",
                                    variableName.ToCamelCase() );
            localSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            localSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The load is delegated to a class named <variableDataType>History. GetValueOrDefault
            // is only reached after the guard has excluded null.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.LoadHistoricVersion( executionEndTime, {1}Id.GetValueOrDefault() );",
                                    variableDataType,
                                    variableName.ToCamelCase() );
            // Returning to method-body level before writing the closing brace keeps the brace
            // aligned with the signature.
            localSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteListFindHistoryMethod( StringWriter cSharpOutput,
                                                        SourceCodeContext sourceCodeContext,
                                                        string parentEntityName,
                                                        string fullyQualifiedVariableDataType,
                                                        string variableDataType,
                                                        string variableName,
                                                        string intersectionTableClassName )
        {
            var localSourceCodeContext = sourceCodeContext.CreateCopy();

            // Unlike the single-value method, the list method takes a non-nullable int named after
            // the parent entity. For example, parent Order and list Lines give FindLinesHistory
            // with an id parameter derived from Order.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> Find{1}History( int {2}Id, DateTime executionEndTime ) {{",
                                    fullyQualifiedVariableDataType,
                                    variableName,
                                    parentEntityName.ToCamelCase() );
            localSourceCodeContext.IncreaseTab();
            // The choice between the two id sources is made while generating, not at run time. An
            // empty intersection class name means the items are found directly by parent id.
            if ( intersectionTableClassName.IsEmpty() )
            {
                // QueryAllIds on the item type's History class receives the execution time and the
                // parent id, and yields the ids of items that belonged to that parent.
                cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var {0}Ids = {1}History.QueryAllIds( executionEndTime, {2}Id );",
                                        variableDataType.ToCamelCase(),
                                        fullyQualifiedVariableDataType,
                                        parentEntityName.ToCamelCase() );
            }
            else
            {
                // For intersection-backed lists, the intersection class itself reports which item
                // ids were linked to the parent at that time.
                cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var {0}Ids = {1}.FindHistoricEntries( {2}Id, executionEndTime );",
                                        variableDataType.ToCamelCase(),
                                        intersectionTableClassName,
                                        parentEntityName.ToCamelCase() );
            }

            // The generated code returns an empty list, never null, when no ids are found. That
            // spares callers a null check and skips the historic load entirely.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}Ids == null || {0}Ids.Count == 0 ) {{",
                                    variableDataType.ToCamelCase() );
            localSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return new List<{0}>();",
                                    fullyQualifiedVariableDataType );
            localSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The format indexes are used out of order: {1} is the item type and {0} is the id
            // variable. ToList materialises whatever LoadHistoricVersions yields into the declared
            // List return type.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return {1}History.LoadHistoricVersions( executionEndTime, {0}Ids ).ToList();",
                                    variableDataType.ToCamelCase(),
                                    fullyQualifiedVariableDataType );
            // Brings indentation back to the signature level so the closing brace lines up with
            // the method header.
            localSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteCloseRegion( StringWriter cSharpOutput,
                                              SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine();
            // Uses the same indentation as WriteOpenRegion, which reads the unmodified context, so
            // the two markers line up.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            cSharpOutput.WriteLine();
        }
    }
}
