/*
 * Builds one source-code context from the parser settings and passes that same context to three
 * base-class writers in turn.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass
{
	public class BaseClassWriter
	{
		public static void WriteBaseClasses( IParserSettings parserSettings )
		{
			var sourceCodeContext = new SourceCodeContext( parserSettings );
			SwaggerExceptionWriter.OutputClass( sourceCodeContext );
			RestProjectClientWriter.OutputClass( sourceCodeContext );
			GrpcProjectClientWriter.OutputClass( sourceCodeContext );
		}
	}
}
