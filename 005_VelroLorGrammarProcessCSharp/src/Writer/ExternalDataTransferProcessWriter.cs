/*
 * Writes one external process class to disk. OutputProcessClass takes a copy of the context and
 * uses that copy both to build the target path and for the inherited GenerateSource, then passes
 * the path and text to FileWriter.Write.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ExternalDataTransferProcessWriter : ProcessWriterBase
    {
        public static void OutputProcessClass( SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            var outputPath            = PopulateOutputFilePath( sourceCodeContextCopy, processDefinitionNodeBase.ProcessDeclarationNode );
            var source                = GenerateSource( sourceCodeContextCopy, processDefinitionNodeBase );
            FileWriter.Write( outputPath, source );
        }

        /// <summary>
        /// Joins fixed folders and qualified-name parts with backslashes. For OutputPath out,
        /// library Lib, no group, owner Own and process Proc this gives
        /// out\Library\Lib\ExternalProcessReference\Process\Own\Proc.cs; a non-empty group adds its
        /// folder before Process.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ProcessDeclarationNode processDeclarationNode )
        {
            var outputPath = sourceCodeContext.OutputPath + "\\Library";
            var libraryName = processDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputPath = outputPath + "\\" + libraryName;
            outputPath += "\\ExternalProcessReference";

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
