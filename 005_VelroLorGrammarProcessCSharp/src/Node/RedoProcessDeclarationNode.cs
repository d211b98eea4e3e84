/*
 * Generates the C# method that overrides ExecuteRedoProcess. The method creates the process's
 * Outputs object, runs the process body inside a try block and returns the process itself.
 * ValidationResultException and ALDENORException pass through unchanged, while any other exception
 * is wrapped in an ApplicationException that names the redo process. Each indentation level opened
 * on the context copy is closed before the method's final brace.
 */
using System.IO;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class RedoProcessDeclarationNode : VelroLor.Grammar.Process.Node.RedoProcessDeclarationNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter returnValue = new StringWriter();
            // Tab changes below are made on this object, while ProcessName is still read from the
            // context passed in.
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            // Generate the process method
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// Entry point for Business Logic Processing" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteRedoProcess() {" );

            // Opening exception block context
            currentSourceCodeContext.IncreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            currentSourceCodeContext.IncreaseTab();

            // Instantiate the Outputs object
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "Outputs = new {0}Outputs();", sourceCodeContext.ProcessName );
            returnValue.WriteLine();

            //  Logic
            returnValue.Write( base.ProcessBodyNode.GenerateSource( currentSourceCodeContext ) );
            returnValue.WriteLine();
            // The generated method returns the process instance itself once the body completes.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return this;" );

            // Closing exception block context
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The specific exception types are caught first. C# rejects a specific catch placed
            // after catch ( Exception ), so the generated code would not compile if this order
            // were reversed.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );
            currentSourceCodeContext.IncreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "throw;" );
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // ALDENORException is also rethrown unchanged and is not wrapped.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "catch ( ALDENORException ) {" );
            currentSourceCodeContext.IncreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "throw;" );
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            currentSourceCodeContext.IncreaseTab();
            // With ProcessName Order the wrapper message is Error executing RedoOrder., and the
            // original exception is kept as the inner exception.
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing Redo{0}.\", exception );", sourceCodeContext.ProcessName );
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Closing process method code
            currentSourceCodeContext.DecreaseTab();
            returnValue.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The trailing blank line separates this method from whatever is written after it.
            returnValue.WriteLine();

            return returnValue.ToString();
        }
    }
}
