/*
 * Turns Copy and CopyList into clone calls on a new HistoryCloneManager, passing the qualified
 * name's source. Any other method name throws.
 */
using System;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
	public class CopyMethodCallNode : Process.Node.CopyMethodCallNode
	{
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			switch ( MethodName )
			{
				// Copy clones a single instance and CopyList clones a list, both through a manager
				// constructed with true.
				case "Copy":
					return $"new HistoryCloneManager( true ).CloneInstance( {QualifiedNameNode.GenerateSource( sourceCodeContext )} )";

				case "CopyList":
					return $"new HistoryCloneManager( true ).CloneInstancesList( {QualifiedNameNode.GenerateSource( sourceCodeContext )} )";

				default:
					throw new ApplicationException( "Invalid method name: " + MethodName );
			}
		}
	}
}
