/*
 * Generates the C# source for an element-pack declaration. The variable declaration and
 * initializer are handed to ViewDeclarationWriter. The security step first writes an ApplySecurity
 * call on this variable, then appends whatever ViewDeclarationWriter writes for it.
 */
using System.IO;
using VelroLor.Grammar.View;
using VelroLor.Grammar.View.CSharp.Writer;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewElementPackDeclarationNode : global::VelroLor.Grammar.View.Node.ViewElementPackDeclarationNode
    {
        public override void WriteVariableDeclaration(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            ViewDeclarationWriter.WriteVariableDeclaration(this, sourceCodeContext, textWriter);
        }

        public override void WriteVariableInitializer(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            ViewDeclarationWriter.WriteVariableInitializer(this, sourceCodeContext, textWriter);
        }

        public override void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName)
        {
            // Inside an element pack the generated call builds its property id at runtime, from
            // the enclosing propertyId parameter plus this identifier, and passes viewId through.
            // Outside one, both ids are written as string literals taken from the context.
            if (sourceCodeContext.IsElementPack)
            {
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{VariableName}.ApplySecurity( securityGroups, viewId, propertyId + \"{ViewIdentifierNode.GenerateSource(sourceCodeContext)}\" );");
            }
            else
            {
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{VariableName}.ApplySecurity( securityGroups, \"{sourceCodeContext.CurrentViewId}\", \"{ViewIdentifierNode.GenerateSource(sourceCodeContext)}\" );");
            }
            // Runs after this node's own ApplySecurity line, so the writer's output follows it in
            // the generated method.
            ViewDeclarationWriter.WriteApplySecurity(this,sourceCodeContext,textWriter,groupBaseClassName);
        }
    }
}
