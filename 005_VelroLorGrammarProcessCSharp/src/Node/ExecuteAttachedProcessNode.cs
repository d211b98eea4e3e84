/*
 * Generates the C# that runs an attached process inside a region. First it declares a variable
 * holding a new process instance, then it assigns that instance's inputs, then it starts it inside
 * a try block. Declaration must come first: it registers the name replacement and sets
 * ProcessVariableName, which every later line uses. The execute step then copies the child's
 * validations into this process's outputs. After that, it appends the source of
 * ExecuteProcessBodyNode.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExecuteAttachedProcessNode : Process.Node.ExecuteAttachedProcessNode
    {
        #region Overridden Public Methods

        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new System.IO.StringWriter();

            sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Execute {0} Process", ProcessName );
            sourceCode.WriteLine();

            sourceCode.Write( WriteVariableDeclaration( sourceCodeContext ) );
            sourceCode.Write( WriteExecuteMethod( sourceCodeContext ) );

            sourceCode.WriteLine();
            sourceCode.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            return sourceCode.ToString();
        }

        #endregion

        #region Methods

        /// <summary>
        /// AddNameReplacement is called on the caller's context, not a copy, so later generated
        /// lines that mention QualifiedProcessName can be rewritten to this variable name. The
        /// returned name becomes ProcessVariableName.
        /// </summary>
        public string WriteVariableDeclaration( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new StringWriter();

            ProcessVariableName = sourceCodeContext.AddNameReplacement( QualifiedProcessName, BuildProcessVariableName() );
            var copyOfSourceCodeContext = sourceCodeContext.CreateCopy();
            // The process instance is taken from a new entity built with the argument true,
            // through the property named by the process-specific part of ProcessName.
            sourceCode.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + $"var {ProcessVariableName} = new {EntityName}( true ).{ProcessName.GetProcessSpecificName()};" );

            // Need to do this first before the Assignments
            WriteVariableAssignments( sourceCode, copyOfSourceCodeContext );

            return sourceCode.ToString();
        }

        /// <summary>
        /// Emits try { start; copy validations } and then the body node's source directly after the
        /// closing brace. Whatever follows the try block therefore comes from
        /// ExecuteProcessBodyNode.
        /// </summary>
        private string WriteExecuteMethod( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new StringWriter();

            var copyOfSourceCodeContext = sourceCodeContext.CreateCopy();

            sourceCode.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            copyOfSourceCodeContext.IncreaseTab();
            sourceCode.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}.StartProcessing();", ProcessVariableName );
            sourceCode.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( {0}.Outputs.Validations );", ProcessVariableName );
            copyOfSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "}" );

            sourceCode.Write( ExecuteProcessBodyNode.GenerateSource( copyOfSourceCodeContext ) );

            return sourceCode.ToString();

        }

        /// <summary>
        /// Every assignment line targets the new process variable and is written at the copy's
        /// indentation. All lines except the final OverriddenValidations line go through keyword,
        /// nullable-indicator and process-name replacement; that last line gets only process-name
        /// replacement.
        /// </summary>
        private void WriteVariableAssignments( TextWriter cSharpStringWriter, SourceCodeContext sourceCodeContext )
        {
            var copyOfSourceCodeContext = sourceCodeContext.CreateCopy();

            // Prevent the attachedProcess name from being replaced in its own assignments
            copyOfSourceCodeContext.ExcludeProcessNameReplacement( QualifiedProcessName );

            var variableAssignmentSource = $"{ProcessVariableName}.Inputs.EventRegistration = Inputs.EventRegistration;";
            variableAssignmentSource = SyntaxReplacer.PerformKeywordReplacements( variableAssignmentSource );
            variableAssignmentSource = SyntaxReplacer.PerformNullableIndicatorReplacements( variableAssignmentSource );
            variableAssignmentSource = SyntaxReplacer.PerformProcessNameReplacement( variableAssignmentSource, copyOfSourceCodeContext.ProcessNameReplacementList );
            cSharpStringWriter.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignmentSource );

            // If this is an Element then we need to pass along the ViewProcessCaller parameter
            if( AttachedProcessType == "ExecuteViewProcess" || AttachedProcessType == "ExecuteElementProcess" )
            {
                // We need to do it this way so that the initializeMethod.imeth will see it in the body of the method
                if( ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode )
                {
                    // The caller property name is the project name followed by ViewProcessCaller.
                    // When the view declaration contains a save-entities call, this process passes
                    // itself; otherwise it forwards the caller it already received.
                    variableAssignmentSource = $"{ProcessVariableName}.{copyOfSourceCodeContext.Project.ProjectName}ViewProcessCaller = this;";
                }
                else
                {
                    variableAssignmentSource = $"{ProcessVariableName}.{copyOfSourceCodeContext.Project.ProjectName}ViewProcessCaller = {copyOfSourceCodeContext.Project.ProjectName}ViewProcessCaller;";
                }                
                variableAssignmentSource = SyntaxReplacer.PerformKeywordReplacements( variableAssignmentSource );
                variableAssignmentSource = SyntaxReplacer.PerformNullableIndicatorReplacements( variableAssignmentSource );
                variableAssignmentSource = SyntaxReplacer.PerformProcessNameReplacement( variableAssignmentSource, copyOfSourceCodeContext.ProcessNameReplacementList );
                cSharpStringWriter.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignmentSource );
            }

            // Write out the variables and assign them with values
            foreach( var variableAssignmentNode in ExecuteProcessBodyNode.VariableAssignmentsNode.VariableAssignmentNodes )
            {
                // Each input assignment is built with the parameter context rather than the copy.
                // Only the process-name replacement step that follows uses the copy's exclusion.
                variableAssignmentSource = $"{ProcessVariableName}.Inputs.{VariableAssignmentNode.BuildVariableAssignmentLine( sourceCodeContext, variableAssignmentNode )};";
                variableAssignmentSource = SyntaxReplacer.PerformKeywordReplacements( variableAssignmentSource );
                variableAssignmentSource = SyntaxReplacer.PerformNullableIndicatorReplacements( variableAssignmentSource );
                variableAssignmentSource = SyntaxReplacer.PerformProcessNameReplacement( variableAssignmentSource, copyOfSourceCodeContext.ProcessNameReplacementList );
                cSharpStringWriter.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignmentSource );
            }

            // Passing OverriddenValidations lets the child process use the same validation
            // overrides as this one.
            variableAssignmentSource = $"{ProcessVariableName}.OverriddenValidations = OverriddenValidations;";
            variableAssignmentSource = SyntaxReplacer.PerformProcessNameReplacement( variableAssignmentSource, copyOfSourceCodeContext.ProcessNameReplacementList );
            cSharpStringWriter.WriteLine( "".PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignmentSource );
        }

        #endregion
    }
}
