/*
 * Generates the C# model class for one historic intersection table entry and writes it under the
 * output folder's Library\<folder>\Model path. The class derives from
 * BaseIntersectionHistoryTableEntry and adds integer properties for the left and right keys. Its
 * QueryAll and PrepareForStore members delegate to the matching <Name>Repository class, which the
 * repository writer emits into the <entityNamespace>.Repository namespace. FindHistoricEntries
 * returns the right keys linked to a given left key as they stood at a given time. GenerateSource
 * writes usings, namespace, class header, members and closing braces in that fixed order.
 */
using System;
using System.IO;

using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class HistoricIntersectionTableEntryWriter
    {
        public static void OutputHistoricIntersectionTableEntryFile( SourceCodeContext sourceCodeContext, string libraryFolderName,
            string entityNamespace, IntersectionTable intersectionTable )
        {
            // The path has the same shape as the repository file's, with Model in place of
            // Repository and no suffix on the file name, such as
            // out\Library\Core\Model\UserRole.cs.
            string filePath = string.Format( @"{0}\Library\{1}\Model\{2}.cs", sourceCodeContext.OutputPath, libraryFolderName, intersectionTable.QualifiedName.Name );
            string source = GenerateSource( sourceCodeContext, entityNamespace, intersectionTable );

            FileWriter.Write( filePath, source );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext, string entityNamespace, IntersectionTable intersectionTable )
        {
            StringWriter cSharpOutput = new StringWriter();

            WriteUsingSection( cSharpOutput, sourceCodeContext, entityNamespace );
            WriteNamespace( cSharpOutput, entityNamespace );
            WriteClassDeclaration( cSharpOutput, sourceCodeContext, intersectionTable.QualifiedName.Name );

            // Member level inside the class: two steps in from the base context. Every member
            // writer below indents from here.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside a method of a class of a namespace
            localSourceCodeContext.IncreaseTab();

            WriteDefaultConstructor( cSharpOutput, localSourceCodeContext, intersectionTable.QualifiedName.Name );
            WriteClassProperties( cSharpOutput, localSourceCodeContext, intersectionTable );
            WriteQueryAllMethod( cSharpOutput, localSourceCodeContext, intersectionTable.QualifiedName.Name );
            WritePrepareForStoreMethod( cSharpOutput, localSourceCodeContext, intersectionTable.QualifiedName.Name );
            WriteFindHistoricEntries( cSharpOutput, localSourceCodeContext, intersectionTable );

            WriteClassClosingBrace( cSharpOutput, localSourceCodeContext );
            WriteNamespaceClosingBrace( cSharpOutput );

            return cSharpOutput.ToString();
        }

        private static void WriteUsingSection( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityNamespace )
        {
            cSharpOutput.WriteLine( "using System;" );
            cSharpOutput.WriteLine( "using System.Linq;" );
            cSharpOutput.WriteLine( "using System.Collections.Generic;" );
            // The generated QueryAll and PrepareForStore call <Name>Repository, which lives in
            // <entityNamespace>.Repository, so that namespace is always imported. The project's
            // Repository namespace is added only when it differs, which avoids a duplicate using.
            cSharpOutput.WriteLine( "using {0}.Repository;", entityNamespace );
            cSharpOutput.WriteLine( "using VelroLor.Core.Event;" );
            cSharpOutput.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            if ( entityNamespace != sourceCodeContext.Project.ProjectName ) {
                cSharpOutput.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            }
            cSharpOutput.WriteLine();
        }

        private static void WriteNamespace( StringWriter cSharpOutput, string entityNamespace )
        {
            cSharpOutput.WriteLine( "namespace {0}.Model {{", entityNamespace );
        }

        private static void WriteClassDeclaration( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string className )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // declaration of class inside a namespace
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "public class {0} : BaseIntersectionHistoryTableEntry {{", className );
            cSharpOutput.WriteLine();
        }

        private static void WriteDefaultConstructor( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string className )
        {
            // "{{}}" formats to "{}", so the generated constructor has an empty body.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{}}", className );
            cSharpOutput.WriteLine();
        }

        private static void WriteClassProperties( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, IntersectionTable intersectionTable )
        {
            // Both keys are emitted as int properties; FindHistoricEntries compares them and
            // returns the right key as an int.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public int {0} {{ get; set; }}", intersectionTable.LeftKeyName );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public int {0} {{ get; set; }}", intersectionTable.RightKeyName );
            cSharpOutput.WriteLine();
        }

        private static void WriteQueryAllMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string className )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                "public static IQueryable<{0}> QueryAll() {{", className );

            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside this method

            // The generated QueryAll only forwards to the repository's QueryAll, so the rows are
            // read without tracking.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "return {0}Repository.QueryAll();", className );

            localSourceCodeContext.DecreaseTab(); // outside this method
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WritePrepareForStoreMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string className )
        {
            // This call passes no format arguments, so the single "{" is written as is. If an
            // argument is added here, the brace must be doubled.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal void PrepareForStore( EventRegistration eventRegistration ) {" );

            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside this method

            // The generated method passes the entry itself as the repository's modified entry.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.PrepareForStore( this, eventRegistration );", className );

            localSourceCodeContext.DecreaseTab(); // outside this method
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteFindHistoricEntries( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext,
            IntersectionTable intersectionTable )
        {
            // The left key value arrives in a parameter named by LocalLeftKeyNameVariable. The
            // lambda on the next lines compares it against the LeftKeyName property.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                "public static List<int> FindHistoricEntries( int {0}, DateTime executionEndTime ) {{", intersectionTable.LocalLeftKeyNameVariable );

            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside this method

            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "var queryAll = QueryAll();" );
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "return queryAll.Where( entry => entry.{0} == {1} && entry.Operation != \"Delete\" && entry.EventRegistration.ExecutionEndTime ==",
                intersectionTable.LeftKeyName, intersectionTable.LocalLeftKeyNameVariable );
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "queryAll.Where( relevantEntry => relevantEntry.{0} == entry.{0} && relevantEntry.{1} == entry.{1} && relevantEntry.EventRegistration.ExecutionEndTime <= executionEndTime ).Max( relevantEntry => relevantEntry.EventRegistration.ExecutionEndTime ) )",
                intersectionTable.LeftKeyName, intersectionTable.RightKeyName );
            // Only the right key of each surviving entry is projected, and ToList runs the query.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + ".Select( entry => entry.{0} ).ToList();", intersectionTable.RightKeyName );

            localSourceCodeContext.DecreaseTab(); // outside this method
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private static void WriteClassClosingBrace( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.DecreaseTab(); // outside a class in a namespace
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private static void WriteNamespaceClosingBrace( StringWriter cSharpOutput )
        {
            cSharpOutput.WriteLine( "}" );
        }
    }
}
