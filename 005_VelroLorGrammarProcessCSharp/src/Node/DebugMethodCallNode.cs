/*
 * Emits one indented statement that calls the matching method on Debugging.DebugWorker.Current.
 * The Begin and End methods take no arguments, while SetVariableValue and BeginInstruction pass
 * two. An unrecognised DebugMethod yields an empty string.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class DebugMethodCallNode : Process.Node.DebugMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var source = new StringWriter();

			switch ( DebugMethod )
			{
				case "BeginProcess":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.BeginProcess();" );
					break;

				case "EndProcess":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.EndProcess();" );
					break;

				case "BeginScope":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.BeginScope();" );
					break;

				case "EndScope":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.EndScope();" );
					break;

				case "BeginBlockScope":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.BeginBlockScope();" );
					break;

				case "EndBlockScope":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.EndBlockScope();" );
					break;

				// FirstParameter is inserted verbatim, while SecondParameter is rendered through
				// GenerateSource as an expression.
				case "SetVariableValue":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.SetVariableValue( {FirstParameter}, {SecondParameter.GenerateSource( sourceCodeContext )} );" );
					break;

				// This follows the same pattern as SetVariableValue, with the same two arguments.
				case "BeginInstruction":
					source.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Debugging.DebugWorker.Current.BeginInstruction( {FirstParameter}, {SecondParameter.GenerateSource( sourceCodeContext )} );" );
					break;
			}

			return source.ToString();
		}
	}
}
