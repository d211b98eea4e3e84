/*
 * Generates an Entity Framework mapping class, SequenceDataMap, and writes it under the project's
 * Repository\EFConfiguration folder. OutputClass builds the path and writes what GenerateSource
 * returns; GenerateSource emits each line indented by a copied context's current tab level. The
 * generated BuildMap makes TableName the key of the SequenceData entity and marks it required.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class SequenceDataMapWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var fileName = string.Format( "{0}\\Library\\{1}\\Repository\\EFConfiguration\\SequenceDataMap.cs",
                                          sourceCodeContext.OutputPath,
                                          sourceCodeContext.Project.ProjectName
                                        );

            var fileContents = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, fileContents );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter output = new StringWriter();

            // Tab changes are made on this copy; five increases are matched by five decreases so
            // the namespace's closing brace returns to the starting level.
            SourceCodeContext context = sourceCodeContext.CreateCopy();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using System.Data.Entity;" );
            output.WriteLine();
            // The generated file imports the project's Model namespace because it refers to
            // SequenceData without qualification.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using {0}.Model;", context.Project.ProjectName );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"namespace {0}.Repository.EFConfiguration {{", context.Project.ProjectName );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"internal class SequenceDataMap {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"internal static void BuildMap( DbModelBuilder modelBuilder ) {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"modelBuilder.Entity<SequenceData>()" );

            // This extra level indents the fluent continuation line under its modelBuilder.Entity
            // call; it is undone as soon as the chain ends.
            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @".HasKey( sequenceData => sequenceData.TableName );" );

            context.DecreaseTab();

            output.WriteLine();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"modelBuilder.Entity<SequenceData>()" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @".Property( sequenceData => sequenceData.TableName )" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @".IsRequired();" );

            context.DecreaseTab();

            // Two steps back in a row: the first ends the second chain's continuation indent, the
            // second leaves the method body so its closing brace aligns with BuildMap.
            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            return output.ToString();
        }
    }
}
