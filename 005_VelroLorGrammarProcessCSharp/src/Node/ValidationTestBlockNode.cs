/*
 * Emits the test for a validation check. It declares "<ValidationCheckName>Test" as a new Test,
 * then adds one TestAssertion for each boolean value node. The assertions are numbered from 1 in
 * list order. Each assertion records the expression text from RetreiveIl, a string form of the
 * value, and the generated boolean expression as Result. WriteTestAddMethod changes the
 * indentation of the context copy it receives. Its two IncreaseTab and two DecreaseTab calls
 * cancel out, so every assertion starts at the same level. When the list is empty, only the
 * declaration line is written.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationTestBlockNode : Process.Node.ValidationTestBlockNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            int booleanValueNodeIndex = 0;

            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0}Test = new Test();", ValidationCheckName );
            foreach ( Process.Node.BooleanValueNode booleanValueNode in BooleanValuesNode.BooleanValueNodes )
            {
                // The pre-increment makes the first index 1. For check "Age", the second node
                // writes "AgeTest.Add( "TestAssertion2", new TestAssertion {".
                stringWriter.Write( WriteTestAddMethod( newSourceCodeContext, booleanValueNode, ++booleanValueNodeIndex ) );
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Works directly on the context it is given, which is the loop's shared copy. The
        /// indentation changes must balance, or later assertions would shift.
        /// </summary>
        private string WriteTestAddMethod( SourceCodeContext sourceCodeContext, Process.Node.BooleanValueNode booleanValueNode, int booleanValueNodeIndex )
        {
            StringWriter stringWriter = new StringWriter();

            stringWriter.WriteLine(
                string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}Test.Add( \"TestAssertion{1}\", new TestAssertion {{",
                ValidationCheckName,
                booleanValueNodeIndex
            );

            sourceCodeContext.IncreaseTab();
            sourceCodeContext.IncreaseTab();

            stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "TestAssertionName = \"TestAssertion{0}\",", booleanValueNodeIndex );
            // The RetreiveIl text is wrapped in quotes as written, without escaping.
            stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Expression = \"{0}\",", booleanValueNode.RetreiveIl( sourceCodeContext ) );
            stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "StringValue = {0}," , booleanValueNode.GenerateSourceStringValue( sourceCodeContext ) );
            // Result is the last property, so it has no trailing comma.
            stringWriter.WriteLine(
                string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Result = {0}",
                booleanValueNode.GenerateSource( sourceCodeContext ) );

            // After one DecreaseTab, "} );" lines up one step in from the Add line. The second
            // call restores the starting level.
            sourceCodeContext.DecreaseTab();

            stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "} );" );
            sourceCodeContext.DecreaseTab();

            return stringWriter.ToString();
        }
    }
}
