/*
 * Emits a variable assignment as C#. BuildVariableAssignmentLine assembles "name = cast value" and
 * applies SyntaxReplacer passes. GenerateSource then picks the terminator from the context flags
 * and appends any delayed property assignments. Delayed assignments are written only in standalone
 * statements. Each one registers a setter that later stores a string into the variable, or into
 * one of its properties, for initializers converted to an id string. BuildVariableAssignmentLine
 * is public and static, so callers holding only a base-class node can build the same line without
 * a terminator.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class VariableAssignmentNode : Process.Node.VariableAssignmentNode
    {
        /// <summary>
        /// Works on its own copy, so setting IsStandAloneStatement to false does not change the
        /// flag the caller checks afterwards.
        /// </summary>
        public static string BuildVariableAssignmentLine( SourceCodeContext sourceCodeContext, Process.Node.VariableAssignmentNode variableAssignmentNode )
        {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            var variableName = variableAssignmentNode.VariableNameNode.FullyQualifiedName;
            newSourceCodeContext.VariableAssignment.IsStandAloneStatement = false;
            // Forces non-standalone mode and records the target name for the cast and initializer
            // nodes generated below.
            newSourceCodeContext.NameOfVariableBeingAssignedValue = variableName;

            // With name "Total", a cast to "decimal" and initializer "x", the result is "Total = (
            // decimal ) x". With no cast it is "Total = x".
            string variableAssignment = variableName + " = " + variableAssignmentNode.VariableCastNode.GenerateSource( newSourceCodeContext ) + variableAssignmentNode.InitializerValueNode.GenerateSource( newSourceCodeContext );
            // Keyword replacements run on every assignment.
            variableAssignment = SyntaxReplacer.PerformKeywordReplacements( variableAssignment );

            // The nullable-indicator and process-name replacements are skipped for literal
            // initializers, so literal text is left unchanged by them.
            if ( variableAssignmentNode.InitializerValueNode.IsLiteral == false )
            {
                variableAssignment = SyntaxReplacer.PerformNullableIndicatorReplacements( variableAssignment );
                variableAssignment = SyntaxReplacer.PerformProcessNameReplacement( variableAssignment, newSourceCodeContext.ProcessNameReplacementList );
            }

            return variableAssignment;
        }

        /// <summary>
        /// The terminator is chosen by precedence. A local declaration gives "var ...;", a
        /// standalone statement gives ";", and otherwise a comma is added when AlwaysAddComma is
        /// set or this is not the last assignment. For the last item of a list, with AlwaysAddComma
        /// unset, nothing is added.
        /// </summary>
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            string variableAssignment = BuildVariableAssignmentLine( newSourceCodeContext, this );

            if ( newSourceCodeContext.VariableAssignment.IsLocalVariableDeclaration == true )
            {
                variableAssignment = "var " + variableAssignment + ";";
            }
            else if ( newSourceCodeContext.VariableAssignment.IsStandAloneStatement == true )
            {
                variableAssignment += ";";
            }
            else if ( newSourceCodeContext.VariableAssignment.AlwaysAddComma == true || newSourceCodeContext.VariableAssignment.IsLastAssignment == false )
            {
                variableAssignment += ",";
            }

            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignment );
            // Written after the assignment line, so the registered setters follow the value they
            // refer to.
            stringWriter.Write( WriteDelayedPropertyAssignment( newSourceCodeContext ) );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Writes nothing unless the context marks a standalone statement.
        /// </summary>
        private string WriteDelayedPropertyAssignment( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            if ( newSourceCodeContext.VariableAssignment.IsStandAloneStatement == true )
            {
                // A direct conversion to an id string registers a setter on the variable itself.
                // The object instance is the first simple parameter of the text method call.
                if ( InitializerValueNode.IsConvertToIdString == true )
                {
                    string objectName = InitializerValueNode.TextMethodCallNode.FirstSimpleParameterValueNode.GenerateSource( newSourceCodeContext );
                    string variableName = VariableNameNode.GenerateSource( newSourceCodeContext );

                    stringWriter.Write( WriteAddDelayedPropertyAssignment( newSourceCodeContext, objectName, variableName ) );
                }

                // A new instance whose input assignments include such conversions gets one setter
                // per converting property, in list order.
                if ( InitializerValueNode.IsNewInstance == true && InitializerValueNode.NewInstanceNode.ContainsAssignmentConvertToIdString == true )
                {
                    var variableAssignmentNodes = InitializerValueNode.NewInstanceNode.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes;

                    var convertVariableAssignmentNodes = variableAssignmentNodes.FindAll(
                        delegate( Process.Node.VariableAssignmentNode variableAssignmentNode )
                        {
                            return variableAssignmentNode.IsConvertToIdString;
                        }
                    );

                    foreach ( Process.Node.VariableAssignmentNode convertVariableAssignmentNode in convertVariableAssignmentNodes )
                    {
                        string objectName = convertVariableAssignmentNode.InitializerValueNode.TextMethodCallNode.FirstSimpleParameterValueNode.GenerateSource( newSourceCodeContext );
                        // For variable "order" and nested property "CustomerId", the setter target
                        // is "order.CustomerId".
                        string variableName = VariableNameNode.GenerateSource( newSourceCodeContext ) + "." + convertVariableAssignmentNode.VariableNameNode.GenerateSource( newSourceCodeContext );

                        stringWriter.Write( WriteAddDelayedPropertyAssignment( newSourceCodeContext, objectName, variableName ) );
                    }
                }
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Indentation runs base, +1 for the properties, +2 for the setter body, +1 for its closing
        /// brace, and back to base for "} );". A blank line follows.
        /// </summary>
        private string WriteAddDelayedPropertyAssignment( SourceCodeContext sourceCodeContext, string objectName, string variableName )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            // Calls with only a string are not format strings, so single braces are written
            // literally. Calls that pass arguments would need "{{" instead.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "DelayedPropertyAssignments.Add( new DelayedPropertyAssignment {" );
            newSourceCodeContext.IncreaseTab();

            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ObjectInstance = {0},", objectName );
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "SetterDelegate = delegate( string value ) {" );
            newSourceCodeContext.IncreaseTab();

            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = value;", variableName );

            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "} );" );
            stringWriter.WriteLine();

            return stringWriter.ToString();
        }
    }
}
