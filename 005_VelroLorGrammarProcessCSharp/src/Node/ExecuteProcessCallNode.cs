/*
 * Emits the C# text for calling another generated process, wrapped in a #region named after the
 * call. The text has three parts in order: an object initializer that creates the called process
 * and fills its Inputs, a try block that calls StartProcessing on that instance, and then whatever
 * the body node generates. The helpers build their text on copies of the context, so their
 * indentation changes stay local. The name replacement registered in WriteVariableDeclaration is
 * added to the caller's context, so it stays in effect after this call.
 */
using System;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExecuteProcessCallNode : Process.Node.ExecuteProcessCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var res = new StringWriter();
            // The region label is AsString. The opening #region and the closing #endregion both
            // use the caller's indentation, which keeps them aligned around the generated block.
            res.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#region Execute {0} Process", AsString);
            res.WriteLine();
            res.Write(WriteVariableDeclaration(sourceCodeContext));
            res.Write(WriteExecuteMethod(sourceCodeContext));
            res.WriteLine();
            res.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#endregion");

            return res.ToString();
        }

        private String WriteVariableDeclaration(SourceCodeContext sourceCodeContext)
        {
            var res = new StringWriter();
            // Registers the node's Name to be replaced by the camel-cased process-specific name,
            // and uses the returned value as the local variable name. This is done on the caller's
            // context, before the copy is made.
            var processSpecificCamelName = sourceCodeContext.AddNameReplacement(QualifiedNameNode.Name, QualifiedNameNode.ProcessSpecificName.ToCamelCase());
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            var leadString = string.Format("var {0} = new {1} {{", processSpecificCamelName, QualifiedNameNode.ProcessSpecificQualifiedName);
            res.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}", leadString);
            childSourceCodeContext.IncreaseTab();
            WriteVariableAssignments(res, childSourceCodeContext);
            childSourceCodeContext.DecreaseTab();
            res.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "};");

            return res.ToString();
        }

        private void WriteVariableAssignments(StringWriter cSharpStringWriter, SourceCodeContext sourceCodeContext)
        {
            var varAssignContext = sourceCodeContext.CreateCopy();
            // Excludes AsString from process name replacement in this copy only, so the
            // assignments inside Inputs are generated without it.
            varAssignContext.ExcludeProcessNameReplacement(AsString);
            cSharpStringWriter.WriteLine("".PadLeft(varAssignContext.CurrentIndentationAmount) + "Inputs = {");
            varAssignContext.IncreaseTab();
            // The caller's EventRegistration is always written as the first Inputs member, before
            // the generated assignments.
            cSharpStringWriter.WriteLine("".PadLeft(varAssignContext.CurrentIndentationAmount) + "EventRegistration = Inputs.EventRegistration,");
            // The assignments node writes its members one tab deeper than the Inputs line.
            // WriteLine ends its text with a line break before the closing brace.
            cSharpStringWriter.WriteLine(ExecuteProcessBodyNode.VariableAssignmentsNode.GenerateSource(varAssignContext));
            varAssignContext.DecreaseTab();
            cSharpStringWriter.WriteLine("".PadLeft(varAssignContext.CurrentIndentationAmount) + "}");
        }

        private String WriteExecuteMethod(SourceCodeContext sourceCodeContext)
        {
            var res = new StringWriter();
            var childSourceCodeContext = sourceCodeContext.CreateCopy();
            res.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "try {");
            childSourceCodeContext.IncreaseTab();
            // The variable name is recomputed here with ToCamelCase rather than taken from
            // AddNameReplacement's return value. It must therefore match the name declared in
            // WriteVariableDeclaration.
            res.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "{0}.StartProcessing();", QualifiedNameNode.ProcessSpecificName.ToCamelCase());
            childSourceCodeContext.DecreaseTab();
            res.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "}");

            // The body node's text is written right after the try block's closing brace, at the
            // same indentation, so anything that follows the try comes from that node.
            res.Write(ExecuteProcessBodyNode.GenerateSource(childSourceCodeContext));

            return res.ToString();
        }
    }
}
