/*
 * Generates the C# source of an Entity Framework fluent-configuration class, EventProcessMap, and
 * writes it under the project's Library folder. OutputClass builds the path and hands the result
 * of GenerateSource to FileWriter. GenerateSource writes usings, namespace, class and a BuildMap
 * method, and moves indentation up and down on a copy of the passed context. The generated
 * BuildMap configures EventProcess with a store-generated timestamp concurrency token, an identity
 * key, a required Name, a required EventRegistration link without cascade delete, and two ignored
 * properties. Each configuration is emitted as its own modelBuilder.Entity statement.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.CSharp;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class EventProcessMapWriter
    {
        /// <summary>
        /// Same flow as the history map writer: compute the path from OutputPath and ProjectName,
        /// generate the text, write it once.
        /// </summary>
        public static void OutputClass(
            SourceCodeContext sourceCodeContext
        )
        {
            // Verbatim string with literal backslashes; OutputPath "C:\out" and ProjectName "Shop"
            // give C:\out\Library\Shop\Repository\EFConfiguration\EventProcessMap.cs.
            var fileName = 
                String.Format
                (
                    @"{0}\Library\{1}\Repository\EFConfiguration\EventProcessMap.cs",
                    sourceCodeContext.OutputPath,
                    sourceCodeContext.Project.ProjectName
                );

            var output =
                GenerateSource
                (
                    sourceCodeContext
                );

            FileWriter.Write( fileName, output );
        }

        /// <summary>
        /// Returns the full file text. Indent prefixes are computed from the copy's
        /// CurrentIndentationAmount at the moment each line is written.
        /// </summary>
        private static string GenerateSource(
            SourceCodeContext sourceCodeContext
        )
        {
            var output =
                new StringWriter();

            // All tab changes in this method act on this copy rather than on the passed context.
            var tabbedSourceCodeContext =
                sourceCodeContext.CreateCopy();
                
            // The generated code uses DatabaseGeneratedOption, which this namespace provides;
            // without the using, the emitted file would not compile.
            output.WriteLine
                (
                    "{0}using System.ComponentModel.DataAnnotations.Schema;", 
                    "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount)
                );

            output.WriteLine
                (
                    "{0}using System.Data.Entity;",
                    "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount)
                );

            output.WriteLine();

            output.WriteLine
            (
                "{0}using {1}.Model;",
                "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount),
                tabbedSourceCodeContext.Project.ProjectName
            );

            output.WriteLine();

            // "{{" emits a literal "{"; it is closed by the final WriteLine of this method.
            output.WriteLine
            (
                "{0}namespace {1}.Repository.EFConfiguration {{",
                "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount),
                tabbedSourceCodeContext.Project.ProjectName
            );

            // After these four increases the context stands at the chained-call level, one deeper
            // than the statements in BuildMap.
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}internal class EventProcessMap {{", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}internal static void BuildMap( DbModelBuilder modelBuilder ) {{", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // TimeStamp becomes a "timestamp" column that the database computes and EF checks on
            // update, so a concurrent change to the same row makes the later save fail as a
            // concurrency conflict.
            output.WriteLine("{0}.Property( eventProcess => eventProcess.TimeStamp )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.IsConcurrencyToken()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.HasColumnType( \"timestamp\" )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            
            // Blank lines carry no padding, so writing this one before the DecreaseTab does not
            // change the output.
            output.WriteLine();

            // Back to statement level so the next modelBuilder.Entity starts at the column of the
            // first one.
            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // Unlike the history map's composite key, EventProcess is keyed by Id alone.
            output.WriteLine("{0}.HasKey( eventProcess => eventProcess.Id );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // Identity means the database assigns Id on insert.
            output.WriteLine("{0}.Property( eventProcess => eventProcess.Id )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.HasDatabaseGeneratedOption( DatabaseGeneratedOption.Identity );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            
            output.WriteLine();

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // EventProcessHistoryMapWriter's output also marks Name required.
            output.WriteLine("{0}.Property( eventProcess => eventProcess.Name )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.IsRequired();", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            
            output.WriteLine();

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // Required link to EventRegistration via EventRegistrationId; WillCascadeOnDelete(
            // false ) stops deleting a registration from deleting its event processes.
            output.WriteLine("{0}.HasRequired( eventProcess => eventProcess.EventRegistration )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.WithMany()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.HasForeignKey( eventProcess => eventProcess.EventRegistrationId )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.WillCascadeOnDelete( false );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            
            output.WriteLine();

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // BusinessProcessHistories and, below, InMemoryState are kept out of the database
            // mapping.
            output.WriteLine("{0}.Ignore( eventProcess => eventProcess.BusinessProcessHistories );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine();

            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}.Ignore( eventProcess => eventProcess.InMemoryState );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            // The first decrease leaves the chained-call level; the second leaves the method body,
            // so the next "}" closes BuildMap at its header's column.
            tabbedSourceCodeContext.DecreaseTab();
            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            // The next two decreases close the class and then the namespace, returning to the
            // starting indent.
            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            return output.ToString();
        }
    }
}
