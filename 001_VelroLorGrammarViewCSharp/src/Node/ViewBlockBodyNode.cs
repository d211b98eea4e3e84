/*
 * Writes the member-level pieces of a generated view class straight to a TextWriter: declarations,
 * initializers, a PopulateViewElements method, and security calls. Initializers treat explicit
 * assignments and declarations as one combined sequence so that the shared IsLastAssignment flag
 * marks only the final entry. Declarations that no assignment names fall back to their own default
 * initializer.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    // ReSharper disable once UnusedMember.Global
    public class ViewBlockBodyNode : VelroLor.Grammar.View.Node.ViewBlockBodyNode
    {
        /// <summary>
        /// Each declaration writes its own text in list order; this method adds no separators.
        /// </summary>
        public override void WriteVariableDeclarations(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            foreach (var variableDeclarationAstNode in this.VariableDeclarationAstNodes)
            {
                variableDeclarationAstNode.WriteVariableDeclaration(sourceCodeContext, textWriter);
            }
        }

        public override void WriteVariableInitializers(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // One counter runs across both loops. The last position is assignments plus
            // declarations: with 2 assignments and 3 declarations, assignments take indexes 1 and
            // 2, declarations take 3 to 5, and only index 5 is flagged last.
            var index = 1;
            foreach (var variableAssignmentAstNode in this.VariableAssignmentNodes)
            {
                // An assignment is flagged last only when there are no declarations. Otherwise at
                // least one declaration index always follows.
                sourceCodeContext.VariableAssignment.IsLastAssignment = index == this.VariableAssignmentNodes.Count + this.VariableDeclarationAstNodes.Count;
                textWriter.Write(variableAssignmentAstNode.GenerateSource(sourceCodeContext));
                index++;
            }

            foreach (var variableDeclarationAstNode in this.VariableDeclarationAstNodes)
            {
                // The match is on VariableName equality, and Find returns the first assignment
                // with that name.
                if (this.VariableAssignmentNodes.Find(variableAssignmentAstNode => variableAssignmentAstNode.VariableName == variableDeclarationAstNode.VariableName) == null) // Might not be initialized below, initialize here with default...
                {
                    // The flag is recomputed here so that a default initializer can also omit its
                    // trailing comma when it holds the final position.
                    sourceCodeContext.VariableAssignment.IsLastAssignment = index==this.VariableAssignmentNodes.Count + this.VariableDeclarationAstNodes.Count;
                    variableDeclarationAstNode.WriteVariableInitializer(sourceCodeContext, textWriter);
                }
                // The index also advances for declarations skipped because an assignment covers
                // them, so the counter keeps tracking position in the combined list.
                index++;
            }
        }

        public override void WritePopulateViewElementsMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // With no PopulateViewElements declarations, nothing is written, not even the leading
            // blank line.
            if (this.PopulateViewElementsVariableDeclarationAstNodes.Any())
            {
                textWriter.WriteLine();
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Populate View Elements");
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "private void PopulateViewElements() {");

                // This is two nested indent levels, one for the method body and one for the list
                // entries. Each is undone in reverse order below.
                sourceCodeContext.IncreaseTab();
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "ViewElements = new List<dynamic> {");
                sourceCodeContext.IncreaseTab();

                foreach (var variableDeclarationAstNode in this.PopulateViewElementsVariableDeclarationAstNodes)
                {
                    // An entry is written without a comma only when it is the same object as the
                    // last element of VariableDeclarationAstNodes. Every other entry is followed
                    // by a comma.
                    if (variableDeclarationAstNode == this.VariableDeclarationAstNodes.Last())
                    {
                        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "{0}", variableDeclarationAstNode.VariableName);
                    }
                    else
                    {
                        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "{0},", variableDeclarationAstNode.VariableName);
                    }
                }

                // This unwinds the list level before the closing }; and then the method level
                // before the final brace.
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "};");
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            }
        }

        /// <summary>
        /// Each declaration writes its own security code in order. The group base class name is
        /// passed through unchanged.
        /// </summary>
        public override void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName)
        {
            foreach (var variableDeclarationAstNode in this.VariableDeclarationAstNodes)
            {
                variableDeclarationAstNode.WriteApplySecurity(sourceCodeContext, textWriter, groupBaseClassName);
            }
            
        }
    }
}
