/*
 * Links the view variable declaration node to ViewDeclarationWriter. Each Write override passes
 * the node itself, the context and the writer to the static helper of the same name. All text
 * these overrides produce for the node comes from that helper.
 */
using System;
using VelroLor.Grammar.View.CSharp.Writer;
using System.IO;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewVariableDeclarationNode : VelroLor.Grammar.View.Node.ViewVariableDeclarationNode
    {
        public override string GenerateSource(
            SourceCodeContext sourceCodeContext )
        {
            throw new NotImplementedException();
        }

        public override void WriteVariableDeclaration(
            SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            ViewDeclarationWriter.WriteVariableDeclaration( this,
                sourceCodeContext,
                textWriter );
        }

        public override void WriteVariableInitializer(
            SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            ViewDeclarationWriter.WriteVariableInitializer( this,
                sourceCodeContext,
                textWriter );
        }

        public override void WriteApplySecurity(
            SourceCodeContext sourceCodeContext,
            TextWriter textWriter,
            string groupBaseClassName )
        {
            // groupBaseClassName is handed to the helper unchanged, along with this node.
            ViewDeclarationWriter.WriteApplySecurity( this,
                sourceCodeContext,
                textWriter,
                groupBaseClassName );
        }
    }
}
