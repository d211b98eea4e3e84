/*
 * Writes one assignment for each parsed property. Each assignment targets the variable named in
 * the context and is indented by the context's current amount.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DynamicPropertiesNode : Process.Node.DynamicPropertiesNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();
            // A copy is used so that this node's generation does not change the caller's context.
            SourceCodeContext scc = sourceCodeContext.CreateCopy();

            int i = 1;

            foreach ( var node in VariableAssignmentNodes )
            {
                // For example, with indentation 4, variable "o" and assignments A=1 and B=2, the
                // output is "    o.A = 1;" on one line and "    o.B = 2" on the next.
                sourceWriter.Write( "".PadLeft(scc.CurrentIndentationAmount) + "{0}.{1} = {2}", scc.NameOfVariableBeingAssignedValue, node.VariableNameNode.GenerateSource( scc ), node.InitializerValueNode.GenerateSource( scc ) );
                // A semicolon and newline follow every assignment except the last, which ends
                // without either.
                if (i < VariableAssignmentNodes.Count)
                {
                    sourceWriter.WriteLine( ";" );
                }
                i++;
            }

            return sourceWriter.ToString();
        }
    }
}
