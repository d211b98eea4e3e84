/*
 * Generates an Entity Framework mapping class, ValidationResultMap, and writes it to the project's
 * Repository\EFConfiguration folder. OutputClass builds the path, GenerateSource produces the text
 * and FileWriter.Write stores it. The emitted BuildMap method takes a DbModelBuilder and
 * configures the ValidationResult entity through a series of separate
 * modelBuilder.Entity<ValidationResult>() statements. Indentation comes from two contexts:
 * workingContext for the using lines and the namespace header, and localContext, copied from it,
 * for everything nested inside.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {

    public class ValidationResultMapWriter {

        public static void OutputClass ( SourceCodeContext sourceCodeContext ) {

            // For OutputPath "C:\out" and ProjectName "Sample" this gives
            // C:\out\Library\Sample\Repository\EFConfiguration\ValidationResultMap.cs.
            var fileName = string.Format ( "{0}\\Library\\{1}\\Repository\\EFConfiguration\\ValidationResultMap.cs",

                sourceCodeContext.OutputPath,
                sourceCodeContext.Project.ProjectName );

            var writerContent = GenerateSource ( sourceCodeContext );

            FileWriter.Write ( fileName, writerContent );
        }

        private static string GenerateSource ( SourceCodeContext sourceCodeContext ) {

            var writer = new StringWriter ();

            var workingContext = sourceCodeContext.CreateCopy ();

            // These usings provide DatabaseGeneratedOption and DbModelBuilder, both of which the
            // emitted BuildMap refers to.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using System.ComponentModel.DataAnnotations.Schema;" );
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using System.Data.Entity;" );
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            // The entity types come from the generated project's Model namespace.
            // VelroLor.Core.Common.Model is imported as well.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "using {0}.Model;", workingContext.Project.ProjectName );
            writer.WriteLine ();

            // The brace is escaped as "{{" because this WriteLine call formats its arguments.
            writer.WriteLine ( "".PadLeft ( workingContext.CurrentIndentationAmount ) + "namespace {0}.Repository.EFConfiguration {{",

                workingContext.Project.ProjectName );

            // localContext starts at the same indent as workingContext and carries all nesting
            // from here on; workingContext is not written with again.
            var localContext = workingContext.CreateCopy ();
            localContext.IncreaseTab ();

            // The class and BuildMap are emitted as internal, so they are reachable only within
            // the generated assembly. BuildMap takes the DbModelBuilder that it configures.
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "internal class ValidationResultMap {" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "internal static void BuildMap( DbModelBuilder modelBuilder ) {" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            // Chained calls are indented one tab past their modelBuilder line. Each chain is
            // followed by a DecreaseTab, so the next statement starts at the method-body level
            // again.
            localContext.IncreaseTab ();
            // Id is the primary key, and the database generates its value as an identity column.
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasKey( validationResult => validationResult.Id )" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".Property( validationResult => validationResult.Id )" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasDatabaseGeneratedOption( DatabaseGeneratedOption.Identity );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasOptional( validationResult => validationResult.IsError );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasOptional( validationResult => validationResult.IsSecurityError );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasOptional( validationResult => validationResult.IsSuppressed );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasOptional( validationResult => validationResult.IsOverridden );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasOptional( validationResult => validationResult.IsOverridable );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            // Each ValidationResult must have an EventRegistration, which reaches back to it
            // through EventRegistration.ValidationResults, and EventRegistrationId serves as the
            // foreign key.
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasRequired(validationResult => validationResult.EventRegistration)" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".WithMany(eventRegistration => eventRegistration.ValidationResults)" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasForeignKey(validationResult => validationResult.EventRegistrationId);" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            // OverriddenByUserId is an optional column stored under the same name.
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".Property( validationResult => validationResult.OverriddenByUserId )" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".IsOptional()" );
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".HasColumnName( \"OverriddenByUserId\" );" );

            localContext.DecreaseTab ();
            writer.WriteLine ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "modelBuilder.Entity<ValidationResult>()" );

            localContext.IncreaseTab ();
            // OverriddenByUser is left out of the model, so only the id column above is mapped for
            // it.
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + ".Ignore( validationResult => validationResult.OverriddenByUser );" );

            // The first DecreaseTab ends the chain indent. The second returns to the class level,
            // so the closing brace of BuildMap lines up with its header.
            localContext.DecreaseTab ();
            localContext.DecreaseTab ();

            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "}" );

            // Closes the class and then the namespace; after the last DecreaseTab the indent
            // matches workingContext's again.
            localContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "}" );

            localContext.DecreaseTab ();
            writer.WriteLine ( "".PadLeft ( localContext.CurrentIndentationAmount ) + "}" );

            return writer.ToString ();
        }
    }
}
