/*
 * Generates the ExecuteReversalProcess override. The output is a doc comment and a method whose
 * body wraps the process body in a try block followed by three catch clauses. Indentation is
 * raised and lowered on the context returned by CreateCopy, and each IncreaseTab is paired with a
 * DecreaseTab so every closing brace lines up with its opening line. The process body is rendered
 * with that context, and its output references are then redirected to ReversalOutputs.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class ReversalProcessDeclarationNode : VelroLor.Grammar.Process.Node.ReversalProcessDeclarationNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var sourceWriter = new StringWriter();

      var internalSourceCodeContext = sourceCodeContext.CreateCopy();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// Entry point for Reversal Logic Processing" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "protected override void ExecuteReversalProcess( ALDENOREventRegistration eventToReverseEventRegistration, ALDENOREventRegistration reversingEventRegistration ) {" );

      internalSourceCodeContext.IncreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "try {" );

      internalSourceCodeContext.IncreaseTab();

      // The outputs class is named from ProcessName on the caller's context; for example, a
      // ProcessName of Transfer gives new TransferReversalOutputs().
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "ReversalOutputs = new {0}ReversalOutputs();", sourceCodeContext.ProcessName );
      sourceWriter.WriteLine();

      var source = ProcessBodyNode.GenerateSource( internalSourceCodeContext );

      // This is a plain string replace, not a syntax-aware one: every occurrence of the text
      // Outputs. in the body, wherever it appears, is rewritten.
      source = source.Replace( "Outputs.", "ReversalOutputs." );

      sourceWriter.Write( source );

      internalSourceCodeContext.DecreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
      // ValidationResultException and the next exception type are rethrown unchanged; only other
      // exceptions are wrapped.
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );

      internalSourceCodeContext.IncreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "throw;" );

      internalSourceCodeContext.DecreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "catch ( ALDENORException ) {" );

      internalSourceCodeContext.IncreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "throw;" );

      internalSourceCodeContext.DecreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );

      internalSourceCodeContext.IncreaseTab();

      // Wraps any remaining exception with the process name, for example Error executing
      // ReverseTransfer., keeping the original as the inner exception.
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing Reverse{0}.\", exception );", sourceCodeContext.ProcessName );

      internalSourceCodeContext.DecreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // This final DecreaseTab returns to the signature's level so that the method's closing brace
      // aligns with it.
      internalSourceCodeContext.DecreaseTab();

      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
      sourceWriter.WriteLine();

      return sourceWriter.ToString();
    }

  }

}
