/*
 * Turns a list method call from the process grammar into a C# expression or statement. Each
 * supported method name has its own template. Most templates have two forms: a plain list method
 * on a stand-alone list, or a generated owner method (such as AddLinesX-style names built from
 * parts) when the list hangs off a longer qualified name. The result goes through process-name
 * replacement. It is then written either as an indented statement or as a bare expression for an
 * assignment. For Add calls whose new instance carries convert-to-id values, extra generated lines
 * register delegates that later set those values on the element just added.
 */
using System;
using System.Collections.Generic;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EntityListMethodCallNode : Process.Node.EntityListMethodCallNode
    {
        #region Method Section

        #region Overridden Public Methods

        /// <summary>
        /// Builds the call text from MethodName, rewrites process names, and then appends any
        /// delayed property assignments; an unknown method name throws
        /// ApplicationException("Unsupported Syntax").
        /// </summary>
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // All generation below, including tab changes, goes through this copy from CreateCopy
            // rather than the context passed in.
            SourceCodeContext copySourceCodeContext = sourceCodeContext.CreateCopy();

            // The generated list source drives both the stand-alone test and the QualifiedName
            // split used by the owner-method branches.
            var updatedListNameParameterValueNodeSource = ListNameParameterValueNode.GenerateSource( copySourceCodeContext );

            QualifiedName listNameQualifiedName = new QualifiedName( updatedListNameParameterValueNodeSource );

            string listMethodCallSource;
            switch( MethodName )
            {
            // Add on a stand-alone list becomes list.Add( value ); otherwise the call goes to the
            // owner with a method name made of Add, the list's Name part and
            // NewTypeQualifiedNameNode.Name.
            case "Add":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.Add{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    // Only the stand-alone Add branch generates its initializer one tab deeper, so
                    // multi-line initializer source nests inside the Add( ... ) call; the tab is
                    // restored right after.
                    copySourceCodeContext.IncreaseTab();
                    var initializerValueNodeSource = InitializerValueNode.GenerateSource( copySourceCodeContext );
                    copySourceCodeContext.DecreaseTab();

                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Add( {initializerValueNodeSource} )";
                }
                break;

            // AddRange follows the same two forms as Add, but the initializer is generated at the
            // current indentation.
            case "AddRange":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.AddRange{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.AddRange( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                break;

            // Clear never calls a Clear method: the owner form calls the generated Replace method
            // with a new empty list, and the stand-alone form assigns a new empty list of the
            // declared generic type.
            case "Clear":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.Replace{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( new {GenericListDeclarationNode.GenerateSource( copySourceCodeContext )}() )";
                }
                else
                {
                    // For a stand-alone list this assigns a new list to the whole list source.
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource} = new {GenericListDeclarationNode.GenerateSource( copySourceCodeContext )}()";
                }
                break;

            // Merge and MergeRange map to a plain Merge/MergeRange call on stand-alone lists and
            // to generated owner methods otherwise.
            case "Merge":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.Merge{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Merge( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                break;

            case "MergeRange":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.MergeRange{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.MergeRange( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                break;

            // On a stand-alone list, Replace is a direct assignment of the initializer; the owner
            // form calls the generated Replace method with it.
            case "Replace":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.Replace{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource} = {InitializerValueNode.GenerateSource( copySourceCodeContext )}";
                }
                break;

            // Remove passes the initializer as the item to remove in both forms.
            case "Remove":
                if( !IsStandAloneListVariable( updatedListNameParameterValueNodeSource ) )
                {
                    // If this is a List that is a qualified name 
                    //  then replace the it with a assignment inside the call
                    listMethodCallSource = $"{listNameQualifiedName.OwnerQualifiedName}.Remove{listNameQualifiedName.Name}{NewTypeQualifiedNameNode.Name}( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                else
                {
                    listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Remove( {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                }
                break;

            // Sum, Exists and Distinct skip the stand-alone test and always use the full list
            // source. Sum and Distinct treat the initializer text as a member name read from each
            // item. Exists compares each item with == against the initializer value.
            case "Sum":
                listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Sum( currentItem => currentItem.{InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                break;

            case "Exists":
                listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Exists( currentItem => currentItem == {InitializerValueNode.GenerateSource( copySourceCodeContext )} )";
                break;

            case "Distinct":
                // Distinct projects the member, removes duplicates and materialises the result
                // with ToList, so the generated expression yields a new list of member values
                // rather than items.
                listMethodCallSource = $"{updatedListNameParameterValueNodeSource}.Select( currentItem => currentItem.{InitializerValueNode.GenerateSource( copySourceCodeContext )} ).Distinct().ToList()";
                break;

            default:
                throw new ApplicationException( "Unsupported Syntax" );
            }

            // Replace QualifiedNames with valid variable names
            listMethodCallSource = SyntaxReplacer.PerformProcessNameReplacement( listMethodCallSource, copySourceCodeContext.ProcessNameReplacementList );

            // The statement form is indented and ends with a semicolon and newline; the assignment
            // form is left bare so the caller can place it after an assignment operator.
            var sourceCode = new System.IO.StringWriter();

            // Only add Method Calls that aren't being assigned a value
            // Stand Alone Method Calls
            if( copySourceCodeContext.VariableAssignment.IsStandAloneStatement )
            {
                // The delayed assignment lines are appended after the call in both forms, because
                // their generated Count - 1 index must run after the element has been added.
                sourceCode.WriteLine( string.Empty.PadLeft( copySourceCodeContext.CurrentIndentationAmount ) + "{0};", listMethodCallSource );
            }
            else
            {
                // Used in Assignment
                sourceCode.Write( listMethodCallSource );
            }

            // Add Delayed Property Values
            sourceCode.Write( WriteDelayedPropertyAssignment( copySourceCodeContext ) );

            return sourceCode.ToString();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Treats a name as a stand-alone list when it has no dot, or exactly one dot and starts
        /// with "Outputs." or "Inputs.". For example, "items" and "Outputs.Items" return true,
        /// while "order.Items" and "Inputs.Order.Items" (two dots) return false.
        /// </summary>
        private static bool IsStandAloneListVariable( string listParameterName )
        {
            if( listParameterName.Contains( "." ) )
            {
                if( listParameterName.Split( '.' ).Length - 1 == 1 )
                {
                    if( listParameterName.StartsWith( "Outputs." ) || listParameterName.StartsWith( "Inputs." ) )
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Produces text only for Add calls whose initializer is a new instance. Each assignment in
        /// that instance marked IsConvertToIdString yields one delayed assignment, using its text
        /// method call's first parameter as the object and the variable's own name as the property.
        /// Both blocks can add output for the same call.
        /// </summary>
        private string WriteDelayedPropertyAssignment( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new System.IO.StringWriter();

            // This is a Add Method Call
            if( MethodName == "Add" )
            {
                if( InitializerValueNode.IsNewInstance )
                {
                    // There is no way to query the cSharpObject at this time so we will 
                    // uses a delegate to assign the updated value to the correct object
                    if( InitializerValueNode.NewInstanceNode.ContainsAssignmentConvertToIdString )
                    {
                        var variableAssignmentNodes = InitializerValueNode.NewInstanceNode.InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.FindAll( variableAssignmentNode =>
                        {
                            return variableAssignmentNode.IsConvertToIdString;
                        } );

                        var listNameParameterSource = ListNameParameterValueNode.GenerateSource( sourceCodeContext );

                        foreach( var variableAssignmentNode in variableAssignmentNodes )
                        {
                            var sourceObjectParameterSource = variableAssignmentNode.InitializerValueNode.TextMethodCallNode.FirstSimpleParameterValueNode.GenerateSource( sourceCodeContext );
                            var variableNameParameterSource = variableAssignmentNode.VariableNameNode.GenerateSource( sourceCodeContext );
                            sourceCode.Write( WriteAddDelayedPropertyAssignment( sourceCodeContext, listNameParameterSource, sourceObjectParameterSource, variableNameParameterSource ) );
                        }
                    }
                    // For a UiParameter instance, the source object comes from the second optional
                    // input parameter (index 1), and the target property is always Value.
                    if( InitializerValueNode.NewInstanceNode.VariableType == "UiParameter" &&
                        InitializerValueNode.NewInstanceNode.ContainsParameterConvertToIdString )
                    {
                        var sourceObjectParameterSource = InitializerValueNode.NewInstanceNode.OptionalInputParametersNode.SimpleParameterValueNodes[1].TextMethodCallNode.FirstSimpleParameterValueNode.GenerateSource( sourceCodeContext );
                        var listNameParameterSource = ListNameParameterValueNode.GenerateSource( sourceCodeContext );
                        sourceCode.Write( WriteAddDelayedPropertyAssignment( sourceCodeContext, listNameParameterSource, sourceObjectParameterSource, "Value" ) );
                    }
                }
            }
            return sourceCode.ToString();
        }

        /// <summary>
        /// Emits a local index holding listName.Count - 1, which is the position of the element
        /// just added, and a DelayedPropertyAssignments entry. That entry's delegate writes its
        /// string argument into that element's valueName property.
        /// </summary>
        private string WriteAddDelayedPropertyAssignment( SourceCodeContext sourceCodeContext, string listName, string objectName, string valueName )
        {
            var sourceCode = new System.IO.StringWriter();

            var copyOfSourceCodeContext = sourceCodeContext.CreateCopy();

            // The counter lives on ViewProcessDeclarationNode and is bumped before use, so each
            // emitted index variable gets a distinct name. For example, with the counter at 2 the
            // local becomes delayedPropertyAssignmentIndex3.
            ViewProcessDeclarationNode.DelayedPropertyAssignmentIndex++;

            var delayedValueIndexName = $"delayedPropertyAssignmentIndex{ViewProcessDeclarationNode.DelayedPropertyAssignmentIndex}";
            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "var {0} = {1}.Count - 1;", delayedValueIndexName, listName );
            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "DelayedPropertyAssignments.Add( new DelayedPropertyAssignment {" );
            // Tabs are raised twice, for the initializer body and the delegate body, and lowered
            // in reverse order so the closing "}" and "} );" line up with their openers.
            copyOfSourceCodeContext.IncreaseTab();

            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "ObjectInstance = {0}," , objectName );
            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "SetterDelegate = delegate( string value ) {" );
            copyOfSourceCodeContext.IncreaseTab();

            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "{0}[{1}].{2} = value;", listName, delayedValueIndexName, valueName );

            copyOfSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "}" );

            copyOfSourceCodeContext.DecreaseTab();
            sourceCode.WriteLine( string.Empty.PadLeft( copyOfSourceCodeContext.CurrentIndentationAmount ) + "} );" );

            return sourceCode.ToString();
        }

        #endregion

        #endregion

    }
}
