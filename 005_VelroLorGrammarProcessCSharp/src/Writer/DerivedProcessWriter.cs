/*
 * Generates a derived process's C# source, writes it under a path built from the output root,
 * library, owner and process names, and records the process's qualified name in
 * GeneratedProcesses.
 */
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class DerivedProcessWriter: DerivedProcessWriterBase
    {
        /// <summary>
        /// The path and source are built first, the file is written, and only then is the process
        /// added to GeneratedProcesses.
        /// </summary>
        public static void OutputProcessClass(SourceCodeContext sourceCodeContext, DerivedProcessDeclarationNode derivedProcessDeclarationNode, ProcessInputsNode processInputsNode, ProcessOutputsNode processOutputsNode)
        {
            string codeFilePath = PopulateOutputFilePath(sourceCodeContext, derivedProcessDeclarationNode);

            string generatedSourceCode = GenerateSource(sourceCodeContext, derivedProcessDeclarationNode, processInputsNode, processOutputsNode);

            FileWriter.Write(codeFilePath, generatedSourceCode);

            GeneratedProcesses.Add(derivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName);
        }

        private static string PopulateOutputFilePath(SourceCodeContext sourceCodeContext, DerivedProcessDeclarationNode derivedProcessDeclarationNode)
        {
            string outputFilePath = $@"{sourceCodeContext.OutputPath}\Library";

            string currentLibraryName = derivedProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation);
            outputFilePath = $@"{outputFilePath}\{currentLibraryName}";

            outputFilePath = $@"{outputFilePath}\Process";
            outputFilePath = $@"{outputFilePath}\{derivedProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}";

            // Separators are backslashes, and the file name comes from the context's ProcessName.
            // For example, "Out", "Core", "Billing" and "Invoice" produce
            // "Out\Library\Core\Process\Billing\Invoice.cs".
            return $@"{outputFilePath}\{sourceCodeContext.ProcessName}.cs";
        }
    }
}
