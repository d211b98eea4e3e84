/*
 * Generates the C# source of a static repository class for one historic intersection table and
 * writes it under the output folder's Library\<folder>\Repository path. The class gets a QueryAll
 * method that reads the table's DbSet without change tracking, and a PrepareForStore method that
 * adds an entry to that DbSet. GenerateSource builds the text in a fixed order: usings, namespace,
 * class header, members, then closing braces. The two member writers receive a context indented to
 * class-member level; the class header and closing brace step one level in or back from the
 * context they are given.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class HistoricIntersectionTableEntryRepositoryWriter
    {
        public static void OutputHistoricIntersectionTableEntryRepositoryFile( SourceCodeContext sourceCodeContext,
            string libraryFolderName, string entityNamespace, IntersectionTable intersectionTable )
        {
            // The path is joined with backslashes; for example, OutputPath "out", folder "Core"
            // and table "UserRole" give out\Library\Core\Repository\UserRoleRepository.cs.
            string filePath = string.Format( @"{0}\Library\{1}\Repository\{2}Repository.cs", sourceCodeContext.OutputPath, libraryFolderName,
                intersectionTable.QualifiedName.Name );
            string source = GenerateSource( sourceCodeContext, entityNamespace, intersectionTable );

            FileWriter.Write( filePath, source );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext, string entityNamespace, IntersectionTable intersectionTable )
        {
            StringWriter cSharpOutput = new StringWriter();

            // Usings must come before the namespace declaration in C#, so this section is written
            // first. The class header takes the unindented context and adds its own one level.
            WriteUsingSection( cSharpOutput, sourceCodeContext, entityNamespace );
            WriteNamespace( cSharpOutput, entityNamespace );
            WriteClassDeclaration( cSharpOutput, sourceCodeContext, intersectionTable.QualifiedName.Name );

            // Two levels from the base context put the text at member level inside the class. The
            // class closing brace later steps back one level from this context.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside a method of a class of a namespace
            localSourceCodeContext.IncreaseTab();

            WriteQueryAllMethod( cSharpOutput, localSourceCodeContext, intersectionTable );
            WritePrepareForStoreMethod( cSharpOutput, localSourceCodeContext, intersectionTable );

            WriteClassClosingBrace( cSharpOutput, localSourceCodeContext );
            WriteNamespaceClosingBrace( cSharpOutput );

            return cSharpOutput.ToString();
        }

        private static void WriteUsingSection( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityNamespace )
        {
            cSharpOutput.WriteLine( "using System.Linq;" );
            cSharpOutput.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            if ( entityNamespace != sourceCodeContext.Project.ProjectName ) {
                cSharpOutput.WriteLine( "using {0}.Model;", entityNamespace );
            }
            cSharpOutput.WriteLine();
        }

        private static void WriteNamespace( StringWriter cSharpOutput, string entityNamespace )
        {
            // The namespace line has no padding, and "{{" becomes a literal brace because
            // WriteLine formats its arguments.
            cSharpOutput.WriteLine( "namespace {0}.Repository {{", entityNamespace );
        }

        private static void WriteClassDeclaration( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string className )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // declaration of class inside a namespace
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "public class {0}Repository {{", className );
            cSharpOutput.WriteLine();
        }

        private static void WriteQueryAllMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext,
            IntersectionTable intersectionTable )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                "public static IQueryable<{0}> QueryAll() {{", intersectionTable.QualifiedName.Name );

            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside this method

            // The generated QueryAll reads through the DbSet named by DbSetName with AsNoTracking,
            // so the context does not track the returned entries.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "return DbContextManager.GetThreadSafeContext().{0}.AsNoTracking().AsQueryable();", intersectionTable.DbSetName );

            localSourceCodeContext.DecreaseTab(); // outside this method
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WritePrepareForStoreMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext,
            IntersectionTable intersectionTable )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                "public static void PrepareForStore( {0} modified{0}, EventRegistration eventRegistration ) {{",
                intersectionTable.QualifiedName.Name );

            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IncreaseTab(); // inside this method

            // The generated PrepareForStore only adds the entry to the DbSet. Writing the change
            // to the database is left to whatever later saves the thread's context.
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                "DbContextManager.GetThreadSafeContext().{0}.Add( modified{1});", intersectionTable.DbSetName, intersectionTable.QualifiedName.Name );

            localSourceCodeContext.DecreaseTab(); // outside this method
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private static void WriteClassClosingBrace( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            // Stepping back one level from member level puts this brace at the column of the class
            // header.
            localSourceCodeContext.DecreaseTab(); // outside a class in a namespace
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private static void WriteNamespaceClosingBrace( StringWriter cSharpOutput )
        {
            cSharpOutput.WriteLine( "}" );
        }
    }
}
