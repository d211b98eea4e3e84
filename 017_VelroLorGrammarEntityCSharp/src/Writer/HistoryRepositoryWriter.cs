/*
 * Generates the C# source of a history repository class for one entity declaration and writes it
 * to disk. OutputHistoryRepositoryClassFile builds the target path and hands the text from
 * GenerateSource to FileWriter. GenerateSource collects everything in a StringWriter by calling
 * the Write helpers in a fixed order: using directives, namespace opening, class header, the
 * methods, then the class and namespace closing braces. Each helper sets indentation by calling
 * IncreaseTab or DecreaseTab on a copy from CreateCopy, not on the context it receives.
 * QueryAllIds and GetTypeName are only emitted when the entity's declaration calls for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class HistoryRepositoryWriter
    {
        /// <summary>
        /// The path uses backslash separators and has the form
        /// {OutputPath}\Library\{LibraryFolderName}\Repository\{Name}HistoryRepository.cs, so an
        /// entity named Order yields OrderHistoryRepository.cs.
        /// </summary>
        public static void OutputHistoryRepositoryClassFile(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var filename = string.Format("{0}\\Library\\{1}\\Repository\\{2}HistoryRepository.cs", sourceCodeContext.OutputPath, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Name);
            var sourceCode = GenerateSource(sourceCodeContext, entityDeclarationNode);
            FileWriter.Write(filename, sourceCode);
        }

        /// <summary>
        /// The call order below is the order of the generated text, so moving a call moves that
        /// member in the output file.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var cSharpOutput = new StringWriter();

            WriteUsingSection(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Namespace);
            WriteNamespace(cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace);
            WriteClassDeclaration(cSharpOutput, sourceCodeContext, entityDeclarationNode);

            // The copy is raised two tabs, one for the namespace and one for the class body, so
            // every generated member sits one level deeper than the class header.
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();
            scopedSourceCodeContext.IncreaseTab();

            WriteQueryAllMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);
            WriteQueryAllAsOfBeforeEventMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);
            WriteQueryAllAsOfAfterEventMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);

            // QueryAllIds filters on the parent id, so it is only generated for child entity lists
            // that are not indirectly derived.
            if (entityDeclarationNode.IsAChildEntityList && !entityDeclarationNode.IsIndirectDerivedChildList)
            {
                WriteQueryAllIdsMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);
            }

            WritePrepareForStoreMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);
            WriteGetImpactedObjectIdsMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);

            // GetTypeName maps an id to a derived type number, which only means something when the
            // entity has derived entities.
            if (entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any())
            {
                WriteGetTypeNameMethod(cSharpOutput, scopedSourceCodeContext, entityDeclarationNode);
            }

            // This call gets the unraised context because WriteClassClosingBrace adds one tab
            // itself, matching the indentation of the class header.
            WriteClassClosingBrace(cSharpOutput, sourceCodeContext);
            WriteNamespaceClosingBrace(cSharpOutput);

            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Emits the fixed usings, then the Model and Repository namespaces of the project, which
        /// the generated code needs for the history model types and DbContextManager.
        /// </summary>
        private static void WriteUsingSection(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityNamespace)
        {
            cSharpOutput.WriteLine("using System;");
            cSharpOutput.WriteLine("using System.Collections.Generic;");
            cSharpOutput.WriteLine("using System.Data;");
            cSharpOutput.WriteLine("using System.Data.Entity;");
            cSharpOutput.WriteLine("using System.Transactions;");
            cSharpOutput.WriteLine("using System.Linq;");
            cSharpOutput.WriteLine("using System.IO;");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("using VelroLor.Data;");
            cSharpOutput.WriteLine("using VelroLor.Core.Utility;");
            cSharpOutput.WriteLine("using Microsoft.Data.Extensions;");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("using {0}.Model;", sourceCodeContext.Project.ProjectName);
            cSharpOutput.WriteLine("using {0}.Repository;", sourceCodeContext.Project.ProjectName);
            cSharpOutput.WriteLine();

            // When the entity namespace equals the project name, its Model using is already
            // written above, so it is skipped to avoid a duplicate directive.
            if (sourceCodeContext.Project.ProjectName != entityNamespace)
            {
                cSharpOutput.WriteLine("using {0}.Model;", entityNamespace);
            }

            cSharpOutput.WriteLine();
        }

        private static void WriteNamespace(TextWriter cSharpOutput, string entityNamespace)
        {
            // With a format argument present, "{{" is written as a single opening brace.
            cSharpOutput.WriteLine("namespace {0}.Repository {{", entityNamespace);
        }

        private static void WriteClassDeclaration(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();

            // The header is indented one tab, inside the namespace, and the generated class
            // derives from EntityHistoryRepository.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "public class {0}HistoryRepository : EntityHistoryRepository {{", entityDeclarationNode.EntityQualifiedNameNode.Name);
        }

        /// <summary>
        /// The other generated methods build on this query instead of reading the DbSet directly.
        /// </summary>
        private static void WriteQueryAllMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public static IQueryable<Model.{0}History> QueryAll() {{", entityDeclarationNode.EntityQualifiedNameNode.Name);

            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();

            // AsNoTracking means rows read through this query are not tracked by the thread-safe
            // context.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return DbContextManager.GetThreadSafeContext().{0}History.AsNoTracking().AsQueryable();", entityDeclarationNode.EntityQualifiedNameNode.DbSetName);
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// The generated method only forwards to a three-argument QueryAllAsOfAfterEvent, passing
        /// the model-specific qualified name as a string literal and QueryAll() as the source.
        /// </summary>
        private static void WriteQueryAllAsOfAfterEventMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "public static List<Model.{0}History> QueryAllAsOfAfterEvent( int eventRegistrationId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name);
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return QueryAllAsOfAfterEvent( eventRegistrationId, \"{0}\", QueryAll() );", entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName);
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Same shape as the AfterEvent writer: the generated one-argument method forwards to a
        /// three-argument overload with the qualified name and QueryAll().
        /// </summary>
        private static void WriteQueryAllAsOfBeforeEventMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "public static List<Model.{0}History> QueryAllAsOfBeforeEvent( int eventRegistrationId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name);
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return QueryAllAsOfBeforeEvent( eventRegistrationId, \"{0}\", QueryAll() );", entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName);
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For one parent id, the generated query returns the Ids of rows that are the latest
        /// version at or before executionEndTime and whose operation is not Delete. Example: a
        /// child with Id 5 has rows at end times 1 (Insert), 3 (Update) and 6 (Delete); with
        /// executionEndTime 4 the maximum is 3, that row is an Update, and 5 is returned; with 7
        /// the maximum is 6, that row is a Delete, and 5 is left out.
        /// </summary>
        private static void WriteQueryAllIdsMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            // The parameter name is NameOfParentId in camel case followed by "Id", and the filter
            // below compares against that same name.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "public static List<int> QueryAllIds( DateTime executionEndTime, int {0}Id ) {{", entityDeclarationNode.NameOfParentId.ToCamelCase());
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "var queryAll = QueryAll();");
            // This line ends with "==", and the next line supplies its right-hand side as a
            // correlated subquery. All three lines use the same indentation, though they form one
            // statement.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return queryAll.Where( {0}History => {0}History.{1} == {2}Id && {0}History.Operation != \"Delete\" && {0}History.EventRegistration.ExecutionEndTime ==", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.NameOfParentId, entityDeclarationNode.NameOfParentId.ToCamelCase());
            // The inner lambda variable is "relevant" plus the entity name, and the outer one is
            // the camel-cased name plus "History", so the two never clash.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "queryAll.Where( relevant{0} => relevant{0}.{1} == {2}Id && relevant{0}.Id == {3}History.Id && relevant{0}.EventRegistration.ExecutionEndTime <= executionEndTime ).Max( relevant{0} => relevant{0}.EventRegistration.ExecutionEndTime ) )", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfParentId, entityDeclarationNode.NameOfParentId.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase());
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + ".Select( {0}History => {0}History.Id ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase());
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// The emitted body only adds the history row to the context's DbSet and writes no save, so
        /// the row is stored only when something later saves that context.
        /// </summary>
        private static void WritePrepareForStoreMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public static void PrepareForStore( Model.{0}History modified{0}History, EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name);

            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "DbContextManager.GetThreadSafeContext().{0}History.Add( modified{1}History );", entityDeclarationNode.EntityQualifiedNameNode.DbSetName, entityDeclarationNode.EntityQualifiedNameNode.Name);

            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        private static void WriteGetImpactedObjectIdsMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            // This WriteLine has no format arguments, so the single brace is written as-is and
            // needs no doubling.
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public static List<string> GetImpactedObjectIds( int eventRegistrationId ) {");

            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();
            // The generated method forwards to a three-argument GetImpactedObjectIds and turns the
            // result into a List.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return GetImpactedObjectIds( eventRegistrationId, \"{0}\", QueryAll() ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName);
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// The generated method builds raw SQL at run time, a union of one constant-numbered select
        /// per derived history table, wrapped as "Select * From ( ... ) Results Order by {Name}Type
        /// desc". It returns the first number, so when the id exists in several tables the highest
        /// number wins.
        /// </summary>
        private static void WriteGetTypeNameMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclaration)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "internal static int GetTypeName( int id ) {");
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "var selectStatement = new StringWriter();");
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "selectStatement.WriteLine( \"Select * From ( \");");

            // count starts at 1 and is passed by ref through the recursion, so numbers stay unique
            // across the whole derivation tree and "Union" is written before every select except
            // the first.
            var count = 1;
            WriteGetTypeNameSelectStatment(cSharpOutput, scopedSourceCodeContext, entityDeclaration, ref count, entityDeclaration.EntityQualifiedNameNode.Name);

            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "selectStatement.WriteLine( \") Results Order by {0}Type desc \" );", entityDeclaration.EntityQualifiedNameNode.Name);
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "var dbContext = DbContextManager.GetThreadSafeContext();");
            // FirstOrDefault on ints returns 0 when no derived table contains the id.
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "return dbContext.Database.SqlQuery<int>( selectStatement.ToString() ).ToList().FirstOrDefault();");
            scopedSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// Numbers are assigned depth-first in declaration order. Example: the base has derived B,
        /// which has derived C, and then D; B gets 1, C gets 2 and D gets 3.
        /// </summary>
        private static void WriteGetTypeNameSelectStatment(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, ref int count, string baseEntityName)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            foreach (var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes)
            {
                if (count > 1)
                {
                    cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "selectStatement.WriteLine( \"Union \" );");
                }

                // "{{0}}" becomes "{0}" in the generated code, where the generated
                // StringWriter.WriteLine replaces it with the runtime id.
                cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "selectStatement.WriteLine( \"Select {0} As {1}Type From [{2}].[{3}History] Where Id = {{0}} \", id );", count, baseEntityName, derivedEntityDeclarationNode.EntityQualifiedNameNode.SchemaName, derivedEntityDeclarationNode.EntityQualifiedNameNode.Name);
                count += 1;
                // Recursing right after a node's own select is what puts its descendants' numbers
                // before its next sibling's number.
                WriteGetTypeNameSelectStatment(cSharpOutput, scopedSourceCodeContext, derivedEntityDeclarationNode, ref count, baseEntityName);
            }
        }

        /// <summary>
        /// One tab matches the class header written by WriteClassDeclaration.
        /// </summary>
        private static void WriteClassClosingBrace(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            var scopedSourceCodeContext = sourceCodeContext.CreateCopy();
            scopedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(scopedSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        private static void WriteNamespaceClosingBrace(TextWriter cSharpOutput)
        {
            // The namespace brace goes at column zero, matching WriteNamespace, which writes its
            // line without padding.
            cSharpOutput.WriteLine("}");
        }
    }
}
