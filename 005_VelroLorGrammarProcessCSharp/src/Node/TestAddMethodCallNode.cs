/*
 * Emits a multi-line C# statement that calls a test method on a test variable, passing an
 * assertion name and a new TestAssertion object initializer. The initializer's fields come from
 * the boolean node: its intermediate text, a string-value expression and its generated result. The
 * work is done on a copy of the context, so the caller's indentation is not changed.
 */
namespace VelroLor.Grammar.Process.CSharp.Node
{
    using System.IO;
    using VelroLor.Grammar.Common.CodeContext;
    using Node;

    public class TestAddMethodCallNode : Process.Node.TestAddMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            // The copy lets the tab changes below stay local to this node.
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            string actionAssertionName = TestAssertionNameNode.GenerateSource(innerSourceCodeContext);
            
            // The doubled braces give a literal "{" in the output. With variable t, method Add and
            // assertion name n, this line reads: t.Add( n, new TestAssertion {
            string methodCallText = string.Format("{0}.{1}( {2}, new TestAssertion {{", TestVariableNameNode.GenerateSource(innerSourceCodeContext), TestMethod, actionAssertionName);
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + methodCallText);

            // The initializer lines sit one tab deeper than the call line.
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "TestAssertionName = {0},", actionAssertionName);
            // The result is placed between double quotes, so its inner quotes must already be
            // escaped. TextNullableCompareMethodCallNode.RetreiveIl does this for a literal second
            // parameter.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "Expression = \"{0}\",", BooleanValueNode.RetreiveIl(innerSourceCodeContext));
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "StringValue = {0},", BooleanValueNode.GenerateSourceStringValue(innerSourceCodeContext));
            // This is the last initializer entry, so it has no trailing comma.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "Result = {0}", BooleanValueNode.GenerateSource(innerSourceCodeContext));
            innerSourceCodeContext.DecreaseTab();
            // The closing line is written back at the call line's indentation. It is passed with
            // no format arguments, so the lone brace is written as is.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "} );");
            innerSourceCodeContext.DecreaseTab();

            return stringWriter.ToString();
        }
    }
}
