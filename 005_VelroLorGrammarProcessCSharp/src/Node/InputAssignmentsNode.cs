/*
 * Turns a node's input assignments into C# text in two forms. GenerateSource writes the
 * assignments as a brace block opened on the current line. BuildProcessInputsText writes a
 * NameValuePairInputCollection initializer of name and value pairs. Both work on a copy of the
 * source context and raise its tab level for the contents. They lower it again afterwards, so
 * closing braces line up with the starting indentation and the caller's context is left unchanged.
 */
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class InputAssignmentsNode : Process.Node.InputAssignmentsNode
	{
		#region method GenerateSource

		/// <summary>
		/// Returns an empty string when there are no assignments or when they generate nothing.
		/// Otherwise it returns " {", a newline, the assignments one tab deeper, and a closing "}"
		/// with no trailing newline.
		/// </summary>
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();
			var variableAssignments = "";

			if ( VariableAssignmentsNode != null )
			{
				newSourceCodeContext.IncreaseTab();
				variableAssignments = VariableAssignmentsNode.GenerateSource( newSourceCodeContext );
				newSourceCodeContext.DecreaseTab();
			}

			if ( variableAssignments.IsNotEmpty() )
			{
				writer.WriteLine( " {" );
				writer.Write( variableAssignments );
				writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			return writer.ToString();
		}

		#endregion

		#region method BuildProcessInputsText

		/// <summary>
		/// Builds the process inputs for use with ProcessRunner's constructor.
		/// </summary>
		/// <param name="inputAssignmentsNode">The input assignments node.</param>
		/// <returns>The process inputs as text</returns>
		public static string BuildProcessInputsText( SourceCodeContext sourceCodeContext, Process.Node.InputAssignmentsNode inputAssignmentsNode )
		{
			var writer = new StringWriter();
			var newSourceCodeContext = sourceCodeContext.CreateCopy();

			if ( inputAssignmentsNode.VariableAssignmentsNode != null )
			{
				writer.WriteLine( "new NameValuePairInputCollection {" );
				int count = 0;

				newSourceCodeContext.IncreaseTab();
				foreach ( var variableAssignmentNode in inputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes )
				{
					// Doubled braces emit literal braces, so a = 1 and b = 2 give { "a", 1 }, and
					// { "b", 2 } on separate lines. Names and values are generated with the
					// caller's context, not the deeper copy.
					writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{{ \"{0}\", {1} }}", variableAssignmentNode.VariableNameNode.GenerateSource( sourceCodeContext ), variableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext ) );

					// Compares against Count - 1 so every entry except the last gets a trailing
					// comma.
					if ( count < inputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Count - 1 )
					{
						writer.WriteLine( "," );
					}
					else
					{
						writer.WriteLine();
					}
					count++;
				}
				newSourceCodeContext.DecreaseTab();

				writer.Write( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}

			// Keyword replacement runs on the whole text, including the empty result when there
			// are no assignments.
			return SyntaxReplacer.PerformKeywordReplacements( writer.ToString() );
		}

		#endregion
	}
}
