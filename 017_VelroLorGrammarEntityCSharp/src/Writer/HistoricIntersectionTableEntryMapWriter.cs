/*
 * Generates an Entity Framework fluent-configuration class for the history table of one
 * IntersectionTable, naming both the class and the file after the table's QualifiedName.Name.
 * OutputHistoricIntersectionTableEntryMapFile builds the path and writes whatever GenerateSource
 * returns. GenerateSource calls small writers in a fixed order: usings, namespace, class
 * declaration, BuildMap, class brace, namespace brace. The braces each writer opens must be closed
 * by the later ones in that order. Usings and namespace lines are written without padding. The
 * class and method levels come from copies of the passed context with extra tabs. The generated
 * BuildMap maps the entity to a hashed history table with a three-part key, a required
 * EventRegistration link, a computed timestamp and five ignored properties.
 */
using System;
using System.IO;
using VelroLor.Grammar.Entity.Node;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class HistoricIntersectionTableEntryMapWriter
    {
        /// <summary>
        /// libraryFolderName only picks the output folder, entityNamesapce only prefixes the
        /// generated namespace, and schemaName only reaches the ToTable call.
        /// </summary>
        public static void OutputHistoricIntersectionTableEntryMapFile(
            SourceCodeContext sourceCodeContext,
            string libraryFolderName,
            string entityNamesapce, 
            string schemaName,
            IntersectionTable intersectionTable
        )
        {
            // With OutputPath "C:\out", folder "Lib" and table name "OrderTag", the file is
            // C:\out\Library\Lib\Repository\EFConfiguration\OrderTagMap.cs; backslashes are
            // literal in the verbatim string.
            var outputFileName =
                String.Format
                (
                    @"{0}\Library\{1}\Repository\EFConfiguration\{2}Map.cs",
                    sourceCodeContext.OutputPath,
                    libraryFolderName,
                    intersectionTable.QualifiedName.Name
                );

            var generatedSource =
                GenerateSource
                (
                    sourceCodeContext,
                    entityNamesapce,
                    schemaName,
                    intersectionTable
                );

            FileWriter.Write( outputFileName, generatedSource );
        }

        /// <summary>
        /// Call order matters: each writer appends to the same StringWriter, and the two
        /// closing-brace writers assume the namespace and class lines were opened before them.
        /// </summary>
        private static string GenerateSource(
            SourceCodeContext sourceCodeContext, 
            string entityNamesapce,
            string schemaName,
            IntersectionTable intersectionTable
        )
        {
            var output =
                new StringWriter();

            // Usings and namespace get no indent prefix and do not consult the context.
            WriteUsingSection( output );

            WriteNamespace
            (
                output, 
                entityNamesapce
            );

            // The class line uses its own copy at one tab deeper, so this call leaves
            // sourceCodeContext's level for the next step.
            WriteClassDeclaration
            (
                output, 
                sourceCodeContext, 
                intersectionTable.QualifiedName.Name
            );
            
            // Two tabs over the base is the class-body level, where BuildMap's header goes.
            var tabbedSourceCodeContext =
                sourceCodeContext.CreateCopy();

            tabbedSourceCodeContext.IncreaseTab();
            tabbedSourceCodeContext.IncreaseTab();
            
            WriteBuildMapMethod
            (
                output, 
                tabbedSourceCodeContext,
                intersectionTable,
                schemaName
            );

            // Receives the class-body context and steps back one level to close the class.
            WriteClassClosingBrace
            (
                output, 
                tabbedSourceCodeContext
            );

            WriteNamespaceClosingBrace
            (
                output
            );

            return output.ToString();
        }

        private static void WriteUsingSection(
            StringWriter cSharpOutput
        )
        {
            cSharpOutput.WriteLine( "using System.Data.Entity;" );
            cSharpOutput.WriteLine( "using System.ComponentModel.DataAnnotations.Schema;" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// "{{" in the format string emits one "{", closed later by WriteNamespaceClosingBrace.
        /// </summary>
        private static void WriteNamespace(
            StringWriter cSharpOutput, 
            string entityNamespace
        )
        {
            cSharpOutput.WriteLine
            (
                "namespace {0}.Repository.EFConfiguration {{",
                entityNamespace
            );
        }

        /// <summary>
        /// Indents one tab over the passed context and appends "Map" to the table name, so
        /// "OrderTag" becomes class OrderTagMap.
        /// </summary>
        private static void WriteClassDeclaration(
            StringWriter cSharpOutput,
            SourceCodeContext sourceCodeContext,
            string className
        )
        {
            var tabbedSourceCodeContext =
                sourceCodeContext.CreateCopy();

            tabbedSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine
            (
                "{0} internal class {1}Map {{",
                "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ),
                className
            );
        }

        /// <summary>
        /// Writes the header at the given level. Its statements sit one level deeper on
        /// innerSourceCodeContext, chained calls one more, and the key members one more again. Each
        /// increase is undone before the next statement, so the closing brace returns to the
        /// header's column.
        /// </summary>
        private static void WriteBuildMapMethod(
            StringWriter cSharpOutput,
            SourceCodeContext sourceCodeContext,
            IntersectionTable intersectionTable,
            string schemaName
        )
        {
            cSharpOutput.WriteLine
            (
                "{0}internal static void BuildMap( DbModelBuilder modelBuilder ) {{",
                "".PadLeft( sourceCodeContext.CurrentIndentationAmount )
            );

            var innerSourceCodeContext =
                sourceCodeContext.CreateCopy();

            innerSourceCodeContext.IncreaseTab();

            // No using for a Model namespace is emitted, so entity types are written as
            // Model.{name}, which C# resolves through the namespaces enclosing the generated one.
            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            // The table name is HashedTableName plus "History" in the given schema: hashed name
            // "H1" and schema "dbo" give .ToTable( "H1History", "dbo" ).
            cSharpOutput.WriteLine
            (
                "{0}.ToTable( \"{1}History\", \"{2}\" );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.HashedTableName,
                schemaName
            );

            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            // The key combines both side keys with WrittenByEventRegistrationId, so the same
            // left/right pair can appear in several rows, one for each registration that wrote it.
            cSharpOutput.WriteLine
            (
                "{0}.HasKey( historyTable => new {{",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );

            innerSourceCodeContext.IncreaseTab();
            
            cSharpOutput.WriteLine( 
                "{0}historyTable.{1},", 
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.LeftKeyName 
            );
            
            cSharpOutput.WriteLine( 
                "{0}historyTable.{1},",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.RightKeyName 
            );
            
            cSharpOutput.WriteLine( 
                "{0}historyTable.WrittenByEventRegistrationId",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            innerSourceCodeContext.DecreaseTab();

            // Emitted after one decrease, so the closing "} );" aligns with ".HasKey".
            cSharpOutput.WriteLine
            (
                "{0}}} );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );

            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            // Links each row to the EventRegistration that wrote it; unlike the event process
            // maps, no WillCascadeOnDelete call is emitted, so delete behaviour is left to EF's
            // conventions.
            cSharpOutput.WriteLine
            (
                "{0}.HasRequired( historyTable => historyTable.EventRegistration )",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            cSharpOutput.WriteLine
            (
                "{0}.WithMany()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            cSharpOutput.WriteLine
            (
                "{0}.HasForeignKey(historyTable => historyTable.WrittenByEventRegistrationId );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            // Same concurrency setup as EventProcess: a database-computed timestamp column checked
            // on update.
            cSharpOutput.WriteLine
            (
                "{0}.Property( historyTable => historyTable.TimeStamp )",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            cSharpOutput.WriteLine
            (
                "{0}.IsConcurrencyToken()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            cSharpOutput.WriteLine
            (
                "{0}.HasColumnType( \"timestamp\" )",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            cSharpOutput.WriteLine
            (
                "{0}.HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );

            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();
            
            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            // This and the four following Ignore statements keep TableName and the left and right
            // column names and values out of the database mapping.
            cSharpOutput.WriteLine
            (
                "{0}.Ignore( historyTable => historyTable.TableName );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}.Ignore( historyTable => historyTable.LeftColumnName );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
            
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}.Ignore( historyTable => historyTable.LeftColumnValue );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );           
            
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}.Ignore( historyTable => historyTable.RightColumnName );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );
                
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine
            (
                "{0}modelBuilder.Entity<Model.{1}>()",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount ),
                intersectionTable.QualifiedName.Name
            );

            innerSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}.Ignore( historyTable => historyTable.RightColumnValue );",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            ); 
            
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();
            
            // Returns to the header's level so the "}" closes BuildMap at the column where it was
            // opened.
            innerSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}}}",
                "".PadLeft( innerSourceCodeContext.CurrentIndentationAmount )
            );        
        }

        /// <summary>
        /// Works on a copy, one level below the context it receives, so the class brace aligns with
        /// the class declaration.
        /// </summary>
        private static void WriteClassClosingBrace(
            StringWriter cSharpOutput,
            SourceCodeContext sourceCodeContext
        )
        {
            var tabbedSourceCodeContext =
                sourceCodeContext.CreateCopy();

            tabbedSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine
            (
                "{0}}}",
                "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount )
            );
        }

        /// <summary>
        /// The namespace brace is unindented, matching the unpadded namespace line.
        /// </summary>
        private static void WriteNamespaceClosingBrace(
            StringWriter cSharpOutput
        )
        {
            cSharpOutput.WriteLine( "}" );
        }
    }
}
