/*
 * Writes a "JoinQueries = {" block for a complex query. Each join query's generated text is placed
 * in order, with a comma and newline between entries. The block closes with "}," so more
 * initializer members can follow.
 */
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class JoinQueriesNode : Process.Node.JoinQueriesNode
	{
		#region method GenerateSource

		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var writer = new StringWriter();
			writer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "JoinQueries = {" );

			int count = 1;
			foreach ( var joinQueryNode in JoinQueryNodes )
			{
				writer.Write( joinQueryNode.GenerateSource( sourceCodeContext ) );
				if ( count < JoinQueryNodes.Count )
				{
					writer.WriteLine( "," );
				}

				count++;
			}

			writer.WriteLine();
			writer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}," );

			return writer.ToString();
		}
		#endregion
	}
}
