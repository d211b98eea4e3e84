/*
 * Writes one process class to disk under a GrpcServiceReference folder. The target path and the
 * inherited GenerateSource's text are both built from the context passed in, without a copy, then
 * written with FileWriter.Write.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class GrpcDataTransferProcessWriter : ProcessWriterBase
    {
        public static void OutputProcessClass( SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase )
        {
            var outputPath = PopulateOutputFilePath( sourceCodeContext, processDefinitionNodeBase.ProcessDeclarationNode );
            var source = GenerateSource( sourceCodeContext, processDefinitionNodeBase );
            FileWriter.Write( outputPath, source );
        }

        /// <summary>
        /// For OutputPath out, library Lib, group Grp, owner Own and process Proc the result is
        /// out\Library\Lib\GrpcServiceReference\Grp\Process\Own\Proc.cs. The Grp folder is left out
        /// when OwnerGroupName is empty.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ProcessDeclarationNode processDeclarationNode )
        {
            var outputPath = sourceCodeContext.OutputPath + "\\Library";
            var libraryName = processDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputPath = outputPath + "\\" + libraryName;
            outputPath += "\\GrpcServiceReference";

            if ( processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName.IsNotEmpty() )
            {
                outputPath = outputPath + "\\" + processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName;
            }

            outputPath += "\\Process";
            outputPath = outputPath + "\\" + processDeclarationNode.ProcessQualifiedNameNode.OwnerName;

            return outputPath + "\\" + sourceCodeContext.ProcessName + ".cs";
        }
    }
}
