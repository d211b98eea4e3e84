/*
 * Writes one derived process class to disk. OutputProcessClass builds a target path, gets the
 * class text from the inherited GenerateSource, and passes both to FileWriter.Write. The file is
 * placed under a RestServiceReference folder inside the process's library folder, with an optional
 * owner-group level.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class DerivedRestDataTransferProcessWriter : DerivedProcessWriterBase
    {
        public static void OutputProcessClass( SourceCodeContext sourceCodeContext,
                                               DerivedProcessDeclarationNode derivedProcessDeclarationNode,
                                               ProcessInputsNode processInputsNode,
                                               ProcessOutputsNode processOutputsNode )
        {
            var               outputPath = PopulateOutputFilePath( sourceCodeContext, derivedProcessDeclarationNode );
            var               source     = GenerateSource( sourceCodeContext, derivedProcessDeclarationNode, processInputsNode, processOutputsNode );
            FileWriter.Write( outputPath, source );
        }

        /// <summary>
        /// Joins fixed folder names and qualified-name parts with backslashes. For OutputPath out,
        /// library Lib, group Grp, owner Own and process Proc the result is
        /// out\Library\Lib\RestServiceReference\Grp\Process\Own\Proc.cs.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DerivedProcessDeclarationNode derivedProcessDeclarationNode )
        {
            var outputPath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = derivedProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputPath = $"{outputPath}\\{libraryName}";
            outputPath = $"{outputPath}\\RestServiceReference";

            // The group folder is added only when OwnerGroupName is not empty, so with no group
            // the path is out\Library\Lib\RestServiceReference\Process\Own\Proc.cs.
            if ( derivedProcessDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName.IsNotEmpty() )
            {
                outputPath = $"{outputPath}\\{derivedProcessDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName}";
            }
            
            outputPath = $"{outputPath}\\Process";
            outputPath = $"{outputPath}\\{derivedProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}";

            return $"{outputPath}\\{sourceCodeContext.ProcessName}.cs";
        }
    }
}
