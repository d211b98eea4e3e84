/*
 * Generates one abstract external process base class per project and writes it to a fixed path
 * under the output folder. OutputClass builds the target path from the context's output path and
 * project name, asks GenerateSource for the full text, and hands both to FileWriter.Write.
 * GenerateSource builds the text line by line in a StringWriter. It prefixes each line with the
 * working copy's current indentation, raising it after each opening brace line and lowering it
 * before the matching closing brace. The namespace, class name, static constructor and file name
 * all derive from the project name.
 */
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Writer.BaseClass
{
    public class BaseProcessWriter
    {
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // For output path out and project Demo, this gives
            // out\Library\Demo\ExternalProcessReference\DemoExternalProcess.cs. The separators are
            // hard-coded backslashes.
            var outputFilename = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\ExternalProcessReference\\{sourceCodeContext.Project.ProjectName}ExternalProcess.cs";

            var source = GenerateSource(sourceCodeContext);

            FileWriter.Write(outputFilename, source);
        }

        /// <summary>
        /// The emitted text nests three levels: namespace, class, and member bodies. Six
        /// IncreaseTab calls are each matched by a DecreaseTab before the brace they close, so the
        /// final brace returns to the starting indentation.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Initialize and setup the source writer
            var sourceCodeStringWriter = new System.IO.StringWriter();

            // we don't want to modify the sourceCodeContext passed in, so make a copy
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // Write base process class contents
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}using VelroLor.Core.Event;");
            // "".PadLeft(n) yields n spaces, so the prefix is the indentation. These usings are
            // written before the namespace opens, at the copy's starting level.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}using VelroLor.Core.Process;");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}using VelroLor.Core.Utility;");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}using System;");
            sourceCodeStringWriter.WriteLine();

            // Doubled braces in an interpolated string emit a single brace. With project Demo this
            // line becomes "namespace Demo.ExternalProcessReference {".
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}namespace {sourceCodeContextCopy.Project.ProjectName}.ExternalProcessReference {{");
            sourceCodeContextCopy.IncreaseTab();

            // The class name, the static constructor name and the file name in OutputClass are all
            // ProjectName plus ExternalProcess. They must stay equal, since a static constructor
            // must carry its class's name.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}public abstract class {sourceCodeContextCopy.Project.ProjectName}ExternalProcess : VelroLorServiceProcess {{");
            sourceCodeContextCopy.IncreaseTab();

            // The static constructor sets ALDENORSystem once per generated type, before any instance
            // is used. Group, name and id go in as quoted literals with no escaping, so a quote or
            // backslash in them would break the emitted source.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}static {sourceCodeContextCopy.Project.ProjectName}ExternalProcess() {{");
            sourceCodeContextCopy.IncreaseTab();

            // These lines sit one level deeper than the constructor header because of the
            // IncreaseTab before them. Value receives ProjectId, while Group and Name receive the
            // group and project names.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}ALDENORSystem.Group = \"{sourceCodeContextCopy.Project.GroupName}\";");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}ALDENORSystem.Name = \"{sourceCodeContextCopy.Project.ProjectName}\";");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}ALDENORSystem.Value = \"{sourceCodeContextCopy.Project.ProjectId}\";");

            // Indentation is lowered before the brace is written, so the closing brace lines up
            // with the constructor header.
            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");
            sourceCodeStringWriter.WriteLine();

            // The /// lines are literal text, so the generated file carries XML doc comments on
            // Inputs, Outputs and ExecuteProcess.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// <summary>");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///  External process inputs");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// </summary>");
            // The property type is the abstract ExternalProcessInputs written later at namespace
            // level; {{ get; set; }} becomes { get; set; }.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}public ExternalProcessInputs Inputs {{ get; set; }}");
            sourceCodeStringWriter.WriteLine();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// <summary>");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///  External process outputs");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// </summary>");
            // Like Inputs, its type is the empty abstract ExternalProcessOutputs emitted after the
            // process class.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}public ExternalProcessOutputs Outputs {{ get; set; }}");
            sourceCodeStringWriter.WriteLine();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// <summary>");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// Entry point for event processing");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}///");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}/// </summary>");
            // This is emitted as an override, so its signature must match a virtual or abstract
            // member of VelroLorServiceProcess or the generated file will not compile. The body
            // ignores executingEventRegistration and returns ExecuteForwardProcessing's result.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {{");
            sourceCodeContextCopy.IncreaseTab();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}return ExecuteForwardProcessing();");

            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");
            sourceCodeStringWriter.WriteLine();

            // This // line is text written into the generated file, not a comment in this writer.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}// Place holder until we implement the ability to reverse Service Events");
            // Both reversal overrides are emitted with a body that only throws
            // NotImplementedException, so calling either on a generated process fails at run time.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}protected override void ReverseImpactedTable( ImpactedTable impactedTable, ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration ) {{");
            sourceCodeContextCopy.IncreaseTab();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}throw new NotImplementedException();");

            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");
            sourceCodeStringWriter.WriteLine();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}// Place holder until we implement the ability to reverse Service Events");
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}protected override void ReverseIntersectionTableEntry( IntersectionTableEntry intersectionTableEntry ) {{");
            sourceCodeContextCopy.IncreaseTab();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}throw new NotImplementedException();");

            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");

            // This closes the process class. After this DecreaseTab the indentation is back at the
            // class header's level, inside the namespace.
            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");
            sourceCodeStringWriter.WriteLine();

            // These are written after the class closes but before the namespace closes. Both
            // abstract, member-less classes therefore become namespace members beside the process
            // class.
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}public abstract class ExternalProcessInputs {{ }}");
            sourceCodeStringWriter.WriteLine();

            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}public abstract class ExternalProcessOutputs {{ }}");
            sourceCodeStringWriter.WriteLine();

            // The last DecreaseTab undoes the first IncreaseTab, so the namespace's closing brace
            // sits at the starting indentation.
            sourceCodeContextCopy.DecreaseTab();
            sourceCodeStringWriter.WriteLine($"{"".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount)}}}");
            sourceCodeStringWriter.WriteLine();

            // Returns the whole buffer for OutputClass to write. The text ends with the empty line
            // written just above.
            return sourceCodeStringWriter.ToString();
        }
    }
}
