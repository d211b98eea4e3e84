/*
 * Generates the C# source of an Entity Framework fluent-configuration class,
 * EventProcessHistoryMap, and writes it under the project's Library folder. OutputClass builds the
 * target path and calls GenerateSource, which assembles the whole text in a StringWriter before
 * anything is written. Indentation comes from a copy of the passed context. Every IncreaseTab is
 * paired with a later DecreaseTab, so the three closing braces at the end fall back to the
 * namespace's starting column. The generated BuildMap gives EventProcessHistory a composite key
 * and a required EventRegistration link, marks EventProcess.Name required, and excludes two
 * properties from mapping.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.CSharp;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class EventProcessHistoryMapWriter
    {
        /// <summary>
        /// Entry point: derives the output path from OutputPath and ProjectName, then writes the
        /// generated text there.
        /// </summary>
        public static void OutputClass(
            SourceCodeContext sourceCodeContext
        )
        {
            // Verbatim string, so the backslashes are literal separators; OutputPath "C:\out" with
            // ProjectName "Shop" gives
            // C:\out\Library\Shop\Repository\EFConfiguration\EventProcessHistoryMap.cs.
            var fileName = 
                String.Format
                (
                    @"{0}\Library\{1}\Repository\EFConfiguration\EventProcessHistoryMap.cs",
                    sourceCodeContext.OutputPath,
                    sourceCodeContext.Project.ProjectName
                );

            var output =
                GenerateSource
                (
                    sourceCodeContext
                );

            // The source is fully built before this call, so FileWriter receives the complete text
            // in one call.
            FileWriter.Write( fileName, output );
        }

        /// <summary>
        /// Emits the text line by line, with each line's indent taken from the current tab level of
        /// the copied context.
        /// </summary>
        private static string GenerateSource(
            SourceCodeContext sourceCodeContext
        )
        {
            var output =
                new StringWriter();

            // Every IncreaseTab and DecreaseTab below acts on this copy rather than on the passed
            // context.
            var tabbedSourceCodeContext =
                sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields n spaces, which is the indent prefix used on every line; at an
            // indentation amount of 0 it is empty.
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

            // In format strings "{{" emits a single "{", so this line ends with an opening brace
            // that the last WriteLine in the method closes.
            output.WriteLine
            (
                "{0}namespace {1}.Repository.EFConfiguration {{",
                "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount),
                tabbedSourceCodeContext.Project.ProjectName
            );

            // Levels rise one per construct: namespace body, class body, method body, then the
            // chained fluent calls, and finally the members inside the anonymous key object.
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}internal class EventProcessHistoryMap {{", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}internal static void BuildMap( DbModelBuilder modelBuilder ) {{", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}modelBuilder.Entity<EventProcessHistory>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // The key is an anonymous object over Id and Version, so one Id can have several
            // history rows that differ by Version.
            output.WriteLine("{0}.HasKey( eventProcessHistory => new {{", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}eventProcessHistory.Id,", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}eventProcessHistory.Version", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            // Dropping one level puts the closing "} )" at the same column as ".HasKey".
            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}} )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            // Required link to EventRegistration through EventRegistrationId, with cascade delete
            // turned off in the generated configuration.
            output.WriteLine("{0}.HasRequired( eventProcessHistory => eventProcessHistory.EventRegistration )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.WithMany()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.HasForeignKey( eventProcessHistory => eventProcessHistory.EventRegistrationId )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.WillCascadeOnDelete( false );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine();

            // EventProcessMapWriter's output emits the same Name requirement for EventProcess.
            output.WriteLine("{0}modelBuilder.Entity<EventProcess>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            output.WriteLine("{0}.Property( eventProcess => eventProcess.Name )", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.IsRequired();", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine();

            output.WriteLine("{0}modelBuilder.Entity<EventProcessHistory>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            tabbedSourceCodeContext.IncreaseTab();

            // Ignore keeps AsOfEventRegistrationId out of the database mapping, so EF gives it no
            // column.
            output.WriteLine("{0}.Ignore( eventProcessHistory => eventProcessHistory.AsOfEventRegistrationId );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine();

            // InMemoryState is likewise excluded from mapping.
            output.WriteLine("{0}modelBuilder.Entity<EventProcessHistory>()", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));
            output.WriteLine("{0}.Ignore( eventProcessHistory => eventProcessHistory.InMemoryState );", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            output.WriteLine();

            // Three decreases unwind the method, class and namespace levels; with seven increases
            // and seven decreases overall, the last brace lands at the context's starting indent.
            tabbedSourceCodeContext.DecreaseTab();
            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            tabbedSourceCodeContext.DecreaseTab();

            output.WriteLine("{0}}}", "".PadLeft(tabbedSourceCodeContext.CurrentIndentationAmount));

            return output.ToString();
        }
    }
}
