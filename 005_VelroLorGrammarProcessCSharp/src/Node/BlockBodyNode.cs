/*
 * Concatenates the generated C# of every process line in the block, in order, after marking the
 * shared context's variable assignment as a stand-alone statement.
 */
namespace VelroLor.Grammar.Process.CSharp.Node {
    using System.IO;

    using global::VelroLor.Grammar.Process.Node;

    public class BlockBodyNode : Process.Node.BlockBodyNode {

        public override string GenerateSource(SourceCodeContext sourceCodeContext) {

            StringWriter strWriter = new StringWriter();

            // The flag is set before any line is generated and is not reset here, so it is still
            // true after the block returns.
            sourceCodeContext.VariableAssignment.IsStandAloneStatement = true;
            foreach (ProcessLineNode processLine in this.ProcessLineNodes) {
                strWriter.Write(processLine.GenerateSource(sourceCodeContext));
            }

            return strWriter.ToString();
        }
    }
}
