/*
 * Writes one derived process class to disk under a SoapServiceReference folder of the process's
 * library. The path is computed first, then the inherited GenerateSource produces the class text
 * from the declaration, inputs and outputs nodes, and FileWriter.Write stores it at that path.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class DerivedSoapDataTransferProcessWriter : DerivedProcessWriterBase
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
        /// Concatenates the output root, Library, the library name and SoapServiceReference, then
        /// an optional group, Process, the owner and the process file name. With OutputPath out,
        /// library Lib, owner Own, process Proc and no group the result is
        /// out\Library\Lib\SoapServiceReference\Process\Own\Proc.cs.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DerivedProcessDeclarationNode derivedProcessDeclarationNode )
        {
            var outputPath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = derivedProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputPath = $"{outputPath}\\{libraryName}";
            outputPath = $"{outputPath}\\SoapServiceReference";

            // A non-empty OwnerGroupName inserts its own folder between SoapServiceReference and
            // Process.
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
