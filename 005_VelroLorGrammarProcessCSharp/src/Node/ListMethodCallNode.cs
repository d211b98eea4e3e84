/*
 * Turns a list method call from the process grammar into C# text. GenerateSource picks a template
 * by MethodName and fills it with the list reference and the initializer's generated source. It
 * passes the result through the process-name replacement, then emits it either as an indented
 * statement or as a bare expression. For Add calls whose new instance converts values to id
 * strings, WriteDelayedPropertyAssignment appends extra statements built by
 * WriteAddDelayedPropertyAssignment. Those statements register a setter aimed at the item just
 * added. Their index variable names come from a static counter on ViewProcessDeclarationNode,
 * which every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ListMethodCallNode : Process.Node.ListMethodCallNode
    {
        /// <summary>
        /// Returns the generated call, followed by any delayed-assignment statements. Any
        /// MethodName not matched below throws an ApplicationException, so a new list operation
        /// needs its own case here.
        /// </summary>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // All tab changes and nested generation below work on the object CreateCopy returns,
            // not on the caller's context.
            var codeContext = sourceCodeContext.CreateCopy();
            var listReference = this.ListNameParameterValueNode.GenerateSource(codeContext);
            string statementText;
            switch (this.MethodName)
            {
                case "Add":
                    // The item is generated one tab deeper so a multi-line initializer lines up
                    // inside the call. The tab is dropped again before anything else is generated.
                    codeContext.IncreaseTab();
                    var itemSource = this.InitializerValueNode.GenerateSource( codeContext );
                    codeContext.DecreaseTab();
                    statementText = listReference +
                                    ".Add( " +
                                    itemSource +
                                    " )";
                    break;
                case "AddRange":
                    statementText = listReference +
                                    ".AddRange( " +
                                    this.InitializerValueNode.GenerateSource(codeContext) +
                                    " )";
                    break;
                case "Cast":
                    // The initializer names the target type. If that name is listed among the view
                    // element's dynamic types, the cast is to dynamic instead: type "Widget"
                    // yields "list.ConvertAll( currentItem => ( dynamic )currentItem )".
                    statementText = listReference +
                                    ".ConvertAll( currentItem => ( " +
                                    (codeContext.ViewElementContext.ViewElementDynamicTypes.Contains(
                                        this.InitializerValueNode.GenerateSource(codeContext))
                                        ? "dynamic"
                                        : this.InitializerValueNode.GenerateSource(codeContext)) +
                                    " )currentItem )";
                    break;
                case "Merge":
                    statementText = listReference +
                                    ".Merge( " +
                                    this.InitializerValueNode.GenerateSource(codeContext) +
                                    " )";
                    break;
                case "MergeRange":
                    statementText = listReference +
                                    ".MergeRange( " +
                                    this.InitializerValueNode.GenerateSource(codeContext) +
                                    " )";
                    break;
                case "Remove":
                    statementText = listReference +
                                    ".Remove( " +
                                    this.InitializerValueNode.GenerateSource(codeContext) +
                                    " )";
                    break;
                // The initializer is read as a property name, so "Amount" produces ".Sum(
                // currentItem => currentItem.Amount )".
                case "Sum":
                    statementText = listReference +
                                    ".Sum( currentItem => currentItem." +
                                    this.InitializerValueNode.GenerateSource( codeContext ) +
                                    " )";
                    break;
                // Replace is plain reassignment of the list variable, with no method call emitted.
                case "Replace":
                    statementText = listReference +
                                    " = " +
                                    this.InitializerValueNode.GenerateSource(codeContext);
                    break;
                // Clear is emitted as assigning a fresh instance of the declared generic list
                // type, not as a call to Clear.
                case "Clear":
                    statementText = listReference +
                                    " = new " +
                                    this.GenericListDeclarationNode.GenerateSource(codeContext) +
                                    "()";
                    break;
                // Count is emitted as a method call with parentheses, not as a property read.
                case "Count":
                    statementText = listReference +
                                    ".Count()";
                    break;
                case "Exists":
                    statementText = listReference +
                                    ".Exists( currentItem => currentItem == " +
                                    this.InitializerValueNode.GenerateSource( codeContext ) +
                                    " )";
                    break;
                // Projects each item to the named property and returns its distinct values as a
                // new list, so the result's element type is the property's type.
                case "Distinct":
                    statementText = listReference +
                                    ".Select( currentItem => currentItem." +
                                    this.InitializerValueNode.GenerateSource( codeContext ) +
                                    " ).Distinct().ToList()";
                    break;
                default:
                    throw new ApplicationException( "Unsupported Syntax" );
            }
            
            // The finished statement text is passed to SyntaxReplacer along with the context's
            // ProcessNameReplacementList before it is written.
            statementText = SyntaxReplacer.PerformProcessNameReplacement( statementText,
                                                           codeContext.ProcessNameReplacementList );

            var sourceWriter = new StringWriter();
            // A stand-alone statement gets the current indentation, a semicolon and a line end.
            // Otherwise the text is written bare so it can sit inside a larger expression.
            if ( codeContext.VariableAssignment.IsStandAloneStatement )
            {
                sourceWriter.WriteLine( string.Empty.PadLeft( codeContext.CurrentIndentationAmount ) + "{0};", statementText );
            }
            else
            {
                sourceWriter.Write( statementText );
            }

            // The delayed assignments are appended in both branches, directly after the call text.
            // They must follow the Add so that Count - 1 in those statements points at the newly
            // added item.
            sourceWriter.Write( WriteDelayedPropertyAssignment( codeContext ) );

            return sourceWriter.ToString();
        }

        /// <summary>
        /// Returns an empty string unless MethodName is "Add" and the initializer creates a new
        /// instance. Two independent checks can each add statements, so one Add may produce several
        /// blocks.
        /// </summary>
        private string WriteDelayedPropertyAssignment(SourceCodeContext sourceCodeContext)
        {
            var source = new StringWriter();

            if (this.MethodName == "Add" && this.InitializerValueNode.IsNewInstance )
            {
                if (this.InitializerValueNode.NewInstanceNode.ContainsAssignmentConvertToIdString)
                {
                    // Picks out every input assignment of the new instance that is flagged
                    // IsConvertToIdString. Each one gets its own delayed setter for the property
                    // it assigns.
                    List<Process.Node.VariableAssignmentNode> idVariableAssignmentNodeList =
                        this.InitializerValueNode.NewInstanceNode.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes
                            .FindAll(
                                variableAssignmentNode =>
                                variableAssignmentNode.IsConvertToIdString );

                    // The object reference is the first simple parameter of the text method call
                    // in the assignment's initializer. The property set later is the assignment's
                    // variable name.
                    var listName = this.ListNameParameterValueNode.GenerateSource( sourceCodeContext );
                    foreach ( Process.Node.VariableAssignmentNode variableAssignmentNode in idVariableAssignmentNodeList )
                    {
                        string objectReference =
                            variableAssignmentNode.InitializerValueNode.TextMethodCallNode.FirstSimpleParameterValueNode
                                                  .GenerateSource( sourceCodeContext );

                        source.Write( WriteAddDelayedPropertyAssignment( sourceCodeContext,
                                                                         listName,
                                                                         objectReference,
                                                                         variableAssignmentNode.VariableNameNode
                                                                                               .GenerateSource(
                                                                                                   sourceCodeContext )
                        ) );
                    }
                }

                // For a new UiParameter with a parameter flagged for id conversion, the object
                // comes from the second optional parameter (index 1). The setter targets the
                // item's Value property.
                if ( this.InitializerValueNode.NewInstanceNode.VariableType == "UiParameter" &&
                     this.InitializerValueNode.NewInstanceNode.ContainsParameterConvertToIdString )
                {
                    var objectReference = this.InitializerValueNode.NewInstanceNode.OptionalInputParametersNode
                                                .SimpleParameterValueNodes[ 1 ].TextMethodCallNode
                                                .FirstSimpleParameterValueNode.GenerateSource( sourceCodeContext );
                    var listName = this.ListNameParameterValueNode.GenerateSource( sourceCodeContext );
                    source.Write( WriteAddDelayedPropertyAssignment( sourceCodeContext, listName, objectReference, "Value" ) );
                }

                
            }

            return source.ToString();
        }

        /// <summary>
        /// Emits a local holding the index of the list's last item and then a
        /// DelayedPropertyAssignments.Add call. That call pairs objectName with a delegate that
        /// writes its string argument into that item's valueName property.
        /// </summary>
        private string WriteAddDelayedPropertyAssignment(SourceCodeContext sourceCodeContext,
                                                         string listName,
                                                         string objectName,
                                                         string valueName)
        {
            var statement = new StringWriter();
            
            // This second copy keeps the IncreaseTab and DecreaseTab calls below inside this
            // method.
            SourceCodeContext context = sourceCodeContext.CreateCopy();

            // The static counter is incremented before use, so a counter at 3 produces the name
            // "delayedPropertyAssignmentIndex4". Every emitted block therefore declares a distinct
            // local, even when several appear in one scope.
            ViewProcessDeclarationNode.DelayedPropertyAssignmentIndex++;
            var delayedPropertyAssignmentIndex = string.Format("delayedPropertyAssignmentIndex{0}", ViewProcessDeclarationNode.DelayedPropertyAssignmentIndex);
            // Count - 1 is captured into a local at this point so the delegate uses this item's
            // position, even if more items are added before it runs.
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "var {0} = {1}.Count - 1;", delayedPropertyAssignmentIndex, listName );
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "DelayedPropertyAssignments.Add( new DelayedPropertyAssignment {" );
            context.IncreaseTab();
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "ObjectInstance = {0}," , objectName);
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "SetterDelegate = delegate( string value ) {");
            context.IncreaseTab();

            // With list "items", counter 4 and valueName "Value", the line emitted is
            // "items[delayedPropertyAssignmentIndex4].Value = value;".
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "{0}[{1}].{2} = value;", listName, delayedPropertyAssignmentIndex, valueName);

            context.DecreaseTab();
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            statement.WriteLine(string.Empty.PadLeft(context.CurrentIndentationAmount) + "} );");

            return statement.ToString();
        }
    }
}
