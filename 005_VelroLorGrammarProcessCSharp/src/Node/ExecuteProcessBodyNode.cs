/*
 * Emits a catch for ValidationResultException, which must directly follow a try in the generated
 * code. The catch runs the validation result handler's statements, merges the exception's
 * validations into Outputs, and throws a new exception carrying all of Outputs.Validations if any
 * error is present. Indentation changes are made on a copy of the context, and nesting adds one
 * tab for the catch body and another for the if.
 */
using VelroLor.Grammar.Common.CodeContext;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteProcessBodyNode : Process.Node.ExecuteProcessBodyNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            var processBodySourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            processBodySourceCodeContext.IncreaseTab();

            // Because the handler's output is written before the merge line, its statements run
            // before the caught validations join Outputs.
            cSharpStringWriter.Write( ValidationResultHandlerNode.GenerateSource( processBodySourceCodeContext ) );
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) +
                "Outputs.Validations.AddRange( validationResultException.Validations );" );

            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
            processBodySourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) +
                "throw new ValidationResultException( string.Format( \"Processing {0} resulted in an error\", Name ), Outputs.Validations );" );
            processBodySourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "}" );

            processBodySourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            return cSharpStringWriter.ToString();
        }
    }
}
