/*
 * Generates a nested C# class for a view group segment, plus the property that exposes it and the
 * statements that construct it and apply security. GenerateSource builds the class on the result
 * of CreateCopy, and which members it writes depends on whether the block body has any assignments
 * or declarations. WriteVariableDeclaration writes a backing field and a property whose setter
 * refreshes the member named BaseName, either from the generated PopulateList or with an empty
 * list. That setter and WritePopulateListMethod use the same declaration-count test and must stay
 * in step. WriteVariableInitializer and WriteApplySecurity each write a single statement into the
 * enclosing class's initializer or ApplySecurity body.
 */
using System;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.View;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewGroupSegmentNode : global::VelroLor.Grammar.View.Node.ViewGroupSegmentNode
    {
        public override String GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // The whole class is collected in a StringWriter and returned as one string.
            StringWriter textWriter = new StringWriter();
            // Tab changes and the IsContainerElement flag are applied through
            // newSourceCodeContext, while the IsSecure check below still reads the caller's
            // sourceCodeContext.
            SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IsContainerElement = false;
            // Doubled braces in these interpolated strings produce literal braces in the generated
            // code.
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// Class housing the logic for {VariableName}");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}public class {VariableName} {{");
            // Class members sit one level deeper, and the DecreaseTab after PopulateList restores
            // the level before the closing brace is written.
            newSourceCodeContext.IncreaseTab();
            // Member declarations are written first, whichever constructor shape follows.
            ViewBlockBodyNode.WriteVariableDeclarations(newSourceCodeContext, textWriter);
            // With any assignment or declaration, the parameterless constructor calls
            // Initialize{VariableName}, so that method must be written in the same branch.
            // Otherwise the constructor is empty and no Initialize method exists. Both shapes get
            // the bool overload.
            if (ViewBlockBodyNode.VariableAssignmentNodes.Any() || ViewBlockBodyNode.VariableDeclarationAstNodes.Any())
            {
                WriteConstructor(newSourceCodeContext, textWriter);
                WriteBooleanParameterizedConstructor(newSourceCodeContext, textWriter);
                WriteInitializeMethod(newSourceCodeContext, textWriter);
                // ApplySecurity is only generated when all three hold: the context is secure, this
                // segment contains secure items, and the identity token enables element-level
                // security. WriteApplySecurity below checks only ContainsSecureItems before
                // calling it.
                if (sourceCodeContext.IsSecure && ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled)
                {
                    WriteApplySecurityMethod(newSourceCodeContext, textWriter);
                }
            }
            else
            {
                WriteEmptyConstructor(newSourceCodeContext, textWriter);
                WriteBooleanParameterizedConstructor(newSourceCodeContext, textWriter);
            }

            // PopulateList decides for itself whether anything is emitted.
            WritePopulateListMethod(newSourceCodeContext, textWriter);
            newSourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}}}");
            return textWriter.ToString();
        }

        /// <summary>
        /// For a VariableName of Header this writes "public Header() {" with the body
        /// "InitializeHeader();", which matches the method name written by WriteInitializeMethod.
        /// </summary>
        private void WriteConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// Default Parameterless Constructor");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}public {VariableName}() {{");
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}Initialize{VariableName}();");
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}}");
        }

        /// <summary>
        /// Used when the block body has nothing to initialize, so no Initialize method is called.
        /// </summary>
        private void WriteEmptyConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// Default Parameterless Constructor");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}public {VariableName}() {{}}");
        }

        /// <summary>
        /// The generated overload has an empty body and never reads skipInitialization, so members
        /// stay uninitialized.
        /// </summary>
        private void WriteBooleanParameterizedConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// Constructor does not initialize members");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}public {VariableName}( bool skipInitialization ) {{}}");
        }

        /// <summary>
        /// Works on its own copy so that setting IsStandAloneStatement below affects only the
        /// initializers written in this method.
        /// </summary>
        private void WriteInitializeMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// Initializes properties");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}private void Initialize{VariableName}() {{");
            newSourceCodeContext.IncreaseTab();
            // Each initializer then ends with a semicolon as a separate statement, not with a
            // comma as in an initializer list (see WriteVariableInitializer).
            newSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;
            ViewBlockBodyNode.WriteVariableInitializers(newSourceCodeContext, textWriter);
            newSourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(newSourceCodeContext.CurrentIndentationAmount)}}}");
        }
        
        private void WriteApplySecurityMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// Apply Security");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            // In an element pack the generated method also takes viewId and propertyId, which
            // nested element-pack calls refer to by those names.
            if (sourceCodeContext.IsElementPack)
            {
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}public void ApplySecurity( List<SecurityGroup> securityGroups, List<dynamic> {BaseName}, string viewId, string propertyId ) {{");
            }
            else
            {
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}public void ApplySecurity( List<SecurityGroup> securityGroups, List<dynamic> {BaseName} ) {{");
            }
            sourceCodeContext.IncreaseTab();
            // BaseName is passed as groupBaseClassName, and it also names the List<dynamic>
            // parameter of the generated method.
            ViewBlockBodyNode.WriteApplySecurity(sourceCodeContext, textWriter, BaseName);
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}}");
        }

        private void WritePopulateListMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // With no declarations nothing is emitted, and the setter written by
            // WriteVariableDeclaration assigns an empty list instead.
            if (ViewBlockBodyNode.VariableDeclarationAstNodes.Count > 0)
            {
                textWriter.WriteLine();
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// Populate List");
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}internal List<dynamic> PopulateList() {{");
                sourceCodeContext.IncreaseTab();
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}return new List<dynamic> {{");
                sourceCodeContext.IncreaseTab();
                // The counter puts a comma after every entry except the last. For declarations A,
                // B and C it writes "A,", "B," and "C" inside the collection initializer.
                int counter = 1;
                foreach (var variableDeclarationAstNode in ViewBlockBodyNode.VariableDeclarationAstNodes)
                {
                    if (counter == ViewBlockBodyNode.VariableDeclarationAstNodes.Count)
                    {
                        textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{variableDeclarationAstNode.VariableName}");
                    }
                    else
                    {
                        textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{variableDeclarationAstNode.VariableName},");
                    }
                    counter++;
                }
                // Two DecreaseTab calls undo the two IncreaseTab calls, one for the list body and
                // one for the method body.
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}};");
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}}");
            }
        }

        /// <summary>
        /// The backing field name is an underscore followed by VariableName passed through the
        /// ToCamelCase extension. The property is internal, like PopulateList.
        /// </summary>
        public override void WriteVariableDeclaration(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            String backingVariable = $"_{VariableName.ToCamelCase()}";
            textWriter.WriteLine();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// <summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// {VariableName} getter and setter");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}///");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}/// </summary>");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}private {VariableName} {backingVariable};");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}internal {VariableName} {VariableName} {{");
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}get {{ return {backingVariable}; }}");
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}set {{");
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{backingVariable} = value;");
            // Uses the same test as WritePopulateListMethod; the setter only calls PopulateList
            // when that method was generated.
            if (ViewBlockBodyNode.VariableDeclarationAstNodes.Count > 0)
            {
                // Assigning the segment property therefore also replaces the enclosing member
                // named BaseName with the segment's current declared values.
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{BaseName} = {VariableName}.PopulateList();");
            }
            else
            {
                textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{BaseName} = new List<dynamic>();");
            }
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}}");
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}}}");
        }

        public override void WriteVariableInitializer(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // Uses Write rather than WriteLine so that a terminator chosen from the assignment
            // flags can follow.
            textWriter.Write($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{VariableName} = new {VariableName}()");
            // Terminator choice: a standalone statement ends with a semicolon. Otherwise a comma
            // is added when AlwaysAddComma is set or this is not the last assignment, and a bare
            // newline is written for the last one. For example, with IsStandAloneStatement false,
            // AlwaysAddComma false and IsLastAssignment true, the output is "Header = new
            // Header()" followed by a newline.
            if (sourceCodeContext.VariableAssignment.IsStandAloneStatement)
            {
                textWriter.WriteLine(";");
            }
            else if (sourceCodeContext.VariableAssignment.AlwaysAddComma || !sourceCodeContext.VariableAssignment.IsLastAssignment)
            {
                textWriter.WriteLine(",");
            }
            else
            {
                textWriter.WriteLine();
            }
        }

        public override void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName)
        {
            // Nothing is written when the segment has no secure items, so no call is made to an
            // ApplySecurity method that GenerateSource did not generate.
            if (ContainsSecureItems)
            {
                if (sourceCodeContext.IsElementPack)
                {
                    // Forwards the viewId and propertyId parameters of the enclosing generated
                    // element-pack ApplySecurity method.
                    textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{VariableName}.ApplySecurity( securityGroups, {BaseName}, viewId, propertyId );");
                }
                else
                {
                    textWriter.WriteLine($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}{VariableName}.ApplySecurity( securityGroups, {BaseName} );");
                }
            }
        }
    }
}
