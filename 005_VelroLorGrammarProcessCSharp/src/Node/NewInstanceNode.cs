/*
 * Generates a C# object-creation expression for a new instance in the process grammar.
 * PopulateParameters first builds the constructor or initializer text from input assignments, or
 * failing those from optional input parameters. GenerateSource then picks one of three shapes.
 * With no parameter text it emits a parameterless constructor, or a List of the type when
 * IsGenericList is set. The special type "CreateDate" becomes a DateTime built from Year, Month
 * and Day assignments. Any other type gets its name followed directly by the parameter text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class NewInstanceNode : Process.Node.NewInstanceNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();
            var newInstructionSourceCodeContext = sourceCodeContext.CreateCopy();
            var parameters = PopulateParameters(newInstructionSourceCodeContext);
            // For type "Customer" with IsGenericList set, this gives "new List<Customer>()". If
            // the type is one of the view element's dynamic types, it gives "new List<dynamic>()"
            // instead.
            if (parameters.IsEmpty())
            {
                source.Write("new {0}()", 
                             this.IsGenericList
                                 ? ( newInstructionSourceCodeContext.ViewElementContext.ViewElementDynamicTypes.Contains( this.VariableType)
                                     ? "List<dynamic>"
                                     : "List<" + this.VariableType + ">" )
                                 : this.VariableType);
            }
            else if ( this.VariableType == "CreateDate" )
            {
                // These three values are generated with the caller's context, not the copy used
                // for PopulateParameters.
                var yearText = this.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Find(
                                                                    variableAssignmentNode =>
                                                                    variableAssignmentNode.VariableNameNode.Name ==
                                                                    "Year" ).InitializerValueNode.GenerateSource( sourceCodeContext );

                var monthText = this.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Find(
                                                                    variableAssignmentNode =>
                                                                    variableAssignmentNode.VariableNameNode.Name ==
                                                                    "Month" ).InitializerValueNode.GenerateSource( sourceCodeContext );

                var dayText = this.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Find(
                                                                    variableAssignmentNode =>
                                                                    variableAssignmentNode.VariableNameNode.Name ==
                                                                    "Day" ).InitializerValueNode.GenerateSource( sourceCodeContext );

                source.Write("new DateTime( {0}, {1}, {2} )", yearText, monthText, dayText);
            }
            else
            {
                // The parameter text is written straight after the type name, so optional
                // parameters "( a, b )" give "new Customer( a, b )".
                source.Write("new {0}{1}", this.VariableType, parameters);
            }

            return source.ToString();
        }

        /// <summary>
        /// Prefers the input-assignment text. The optional input parameters are used only when that
        /// text is empty, including when InputAssignmentsNode is absent and the value is still
        /// null.
        /// </summary>
        private string PopulateParameters( SourceCodeContext sourceCodeContext )
        {
            string parameterText = null;
            if ( this.InputAssignmentsNode != null )
            {
                parameterText = this.InputAssignmentsNode.GenerateSource( sourceCodeContext );
            }

            if ( parameterText.IsEmpty() && this.OptionalInputParametersNode != null )
            {
                parameterText = this.OptionalInputParametersNode.GenerateSource( sourceCodeContext );
            }

            return parameterText;
        }
    }
}
