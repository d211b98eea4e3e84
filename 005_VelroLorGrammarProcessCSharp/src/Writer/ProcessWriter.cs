/*
 * Writes the generated C# class for one process definition to a file and records the process as
 * generated. OutputProcessClass builds the target path, generates the source text, writes it, then
 * adds the process-specific qualified name to GeneratedProcesses.
 */
#region

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

#endregion

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ProcessWriter : ProcessWriterBase
    {
        public static void OutputProcessClass(SourceCodeContext sourceCodeContext, ProcessDefinitionNodeBase processDefinitionNodeBase)
        {
            var sourceCodeOutputPath = PopulateOutputFilePath(sourceCodeContext, processDefinitionNodeBase.ProcessDeclarationNode);

            var processClassSourceCode = GenerateSource(sourceCodeContext, processDefinitionNodeBase);
            
            FileWriter.Write(sourceCodeOutputPath, processClassSourceCode);

            // Recorded only after the write call returns, so a throwing write leaves the name
            // unrecorded.
            GeneratedProcesses.Add(processDefinitionNodeBase.ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName);
        }

        private static string PopulateOutputFilePath(SourceCodeContext sourceCodeContext, ProcessDeclarationNode processDeclarationNode)
        {
            var fullOutputPath = sourceCodeContext.OutputPath + "\\Library";

            // The library folder name depends on whether the build is an implementation build.
            var currentProjectName = processDeclarationNode.ProcessQualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation);

            // With OutputPath "C:\Out", library "Core", owner "Sales" and ProcessName "Order",
            // this gives "C:\Out\Library\Core\Process\Sales\Order.cs".
            return fullOutputPath + "\\" + currentProjectName + "\\Process" + "\\" + processDeclarationNode.ProcessQualifiedNameNode.OwnerName + "\\" + sourceCodeContext.ProcessName + ".cs";
        }
    }
}
