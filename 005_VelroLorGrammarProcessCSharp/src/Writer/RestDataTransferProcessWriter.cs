/*
 * Writes the generated C# source for a REST data-transfer process to a file whose path comes from
 * the output root and the process's qualified name. OutputProcessClass builds the path first, then
 * produces the source through GenerateSource and hands both to FileWriter.Write.
 */
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class RestDataTransferProcessWriter : ProcessWriterBase
    {
        public static void OutputProcessClass(SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase)
        {
            var generatedFilePath = PopulateOutputFilePath(sourceCodeContext, processDefinitionNodeBase.ProcessDeclarationNode);
            var processSourceCode = GenerateSource(sourceCodeContext, processDefinitionNodeBase);
            FileWriter.Write(generatedFilePath, processSourceCode);
        }

        static string PopulateOutputFilePath(SourceCodeContext sourceCodeContext, ProcessDeclarationNode processDeclarationNode)
        {
            // Segments are joined with literal backslashes. For example, output "C:\Out", library
            // "Lib", no group, owner "Acc" and process "Get" give
            // "C:\Out\Library\Lib\RestServiceReference\Process\Acc\Get.cs".
            var processFilePath = sourceCodeContext.OutputPath + "\\Library";

            var libraryName = processDeclarationNode.ProcessQualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation);

            processFilePath += "\\" + libraryName;
            processFilePath += "\\RestServiceReference";

            // The owner group folder is added only when a group name is present.
            if (processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName.IsNotEmpty())
                processFilePath += "\\" + processDeclarationNode.ProcessQualifiedNameNode.OwnerGroupName;

            processFilePath += "\\Process";
            processFilePath += "\\" + processDeclarationNode.ProcessQualifiedNameNode.OwnerName;

            // The file name comes from the context's ProcessName, not from the declaration node.
            processFilePath += "\\" + sourceCodeContext.ProcessName + ".cs";

            return processFilePath;
        }
    }
}
