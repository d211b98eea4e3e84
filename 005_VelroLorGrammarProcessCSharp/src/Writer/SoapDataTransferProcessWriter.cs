/*
 * Generates the C# source for a SOAP data-transfer process and writes it to a file under a folder
 * tree built from the process's qualified name. OutputProcessClass builds the output path and the
 * source text from the same context and definition, then passes both to FileWriter.Write.
 */
using VelroLor.Grammar.Process.Node;

using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class SoapDataTransferProcessWriter : ProcessWriterBase
    {
        /// <summary>
        /// Process 코드를 생성하여 파일로 쓰기
        /// </summary>
        /// <param name="sourceCodeContext"></param>
        /// <param name="processDefinitionNodeBase"></param>
        public static void OutputProcessClass(SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase)
        {
            string outputFilePath = PopulateOutputFilePath(sourceCodeContext, processDefinitionNodeBase.ProcessDeclarationNode);
            string source = GenerateSource(sourceCodeContext, processDefinitionNodeBase);
            FileWriter.Write(outputFilePath, source);
        }
        /// <summary>
        /// Process Class 파일의 출력 경로를 설정한다.
        /// </summary>
        /// <param name="sourceCodeContext"></param>
        /// <param name="processDeclarationNode"></param>
        /// <returns></returns>
        static string PopulateOutputFilePath(SourceCodeContext sourceCodeContext, ProcessDeclarationNode processDeclarationNode)
        {
            // Path segments are joined with backslashes, so the result is a Windows-style path.
            var outputFilePath = $"{sourceCodeContext.OutputPath}\\Library";

            // The library folder name varies with the build's IsImplementation flag.
            var libararyName = processDeclarationNode.ProcessQualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation);
            outputFilePath = $"{outputFilePath}\\{libararyName}";
            outputFilePath += $"\\SoapServiceReference";
            // The owner-group folder is added only when OwnerGroupName is not empty; otherwise
            // that level is skipped.
            if (processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName.IsNotEmpty())
                outputFilePath = $"{outputFilePath}\\{processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName}";

            outputFilePath += $"\\Process";

            outputFilePath = $"{outputFilePath}\\{processDeclarationNode.ProcessQualifiedNameNode.OwnerName}";

            // With OutputPath "out", library "Lib", no group, owner "Order" and ProcessName
            // "Save", this yields out\Library\Lib\SoapServiceReference\Process\Order\Save.cs.
            return $"{outputFilePath}\\{sourceCodeContext.ProcessName}.cs";
        }
    }
}
