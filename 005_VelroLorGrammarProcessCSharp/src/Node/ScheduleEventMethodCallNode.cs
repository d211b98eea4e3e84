/*
 * Generates a statement that registers a scheduled event on an entity through
 * AddEventRegistration. The call passes the effective date, the target process name as a string
 * literal, the current Inputs.EventRegistration, and an input collection. ScheduleOnEntity also
 * passes a user qualified name and an event qualified name, both after keyword replacement. The
 * inputs argument is either a collection initializer or null.
 */
using System.IO;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class ScheduleEventMethodCallNode : VelroLor.Grammar.Process.Node.ScheduleEventMethodCallNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {

      var internalSourceCodeContext = sourceCodeContext.CreateCopy();

      var sourceWriter = new System.IO.StringWriter();

      // Any other method type leaves the writer empty.
      switch ( ScheduleEventMethodType ) {

        case "Schedule":
          sourceWriter.Write( GenerateScheduleCSharp( internalSourceCodeContext ) );
          break;

        case "ScheduleOnEntity":
          sourceWriter.Write( GenerateScheduleOnEntityCSharp( internalSourceCodeContext ) );
          break;

      }

      // Nullable-indicator replacement runs once over the whole statement, including the inputs
      // collection text.
      return SyntaxReplacer.PerformNullableIndicatorReplacements( sourceWriter.ToString() );

    }

    public string GenerateScheduleCSharp( SourceCodeContext sourceCodeContext ) {

      var internalSourceCodeContext = sourceCodeContext.CreateCopy();

      var sourceWriter = new System.IO.StringWriter();

      var actionEntityName = EntityQualifiedNameNode.FullyQualifiedName;

      var effectiveDateValue = EffectiveDateValueNode.GenerateSource( sourceCodeContext );

      var processQualifiedName = BusinessProcessQualifiedNameNode.ProcessSpecificQualifiedName;

      // Example: entity policy, date d, process Renew and no inputs gives
      // policy.AddEventRegistration( d, "Renew", Inputs.EventRegistration, null );
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "{0}.AddEventRegistration( {1}, \"{2}\", Inputs.EventRegistration, {3} );", actionEntityName, effectiveDateValue, processQualifiedName, BuildProcessInputsText( internalSourceCodeContext ) );

      return sourceWriter.ToString();

    }


    public string GenerateScheduleOnEntityCSharp( SourceCodeContext sourceCodeContext ) {

      var internalSourceCodeContext = sourceCodeContext.CreateCopy();

      var sourceWriter = new System.IO.StringWriter();

      var actionEntityName = EntityQualifiedNameNode.FullyQualifiedName;

      var effectiveDateValue = EffectiveDateValueNode.GenerateSource( internalSourceCodeContext );

      var entityName = SyntaxReplacer.PerformKeywordReplacements( UserQualifiedNameNode.FullyQualifiedName );

      var entityEventResult = SyntaxReplacer.PerformKeywordReplacements( EventQualifiedNameNode.FullyQualifiedName );

      var processQualifiedName = BusinessProcessQualifiedNameNode.ProcessSpecificQualifiedName;

      // The entity and event arguments sit between the process name and the inputs, so the
      // generated call takes six arguments.
      sourceWriter.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "{0}.AddEventRegistration( {1}, \"{2}\", Inputs.EventRegistration, {3}, {4}, {5} );", actionEntityName, effectiveDateValue, processQualifiedName, entityName, entityEventResult, BuildProcessInputsText( internalSourceCodeContext ) );

      return sourceWriter.ToString();

    }
    /// <summary>
    /// Builds the last argument. When assignments exist, it produces a NameValuePairInputCollection
    /// initializer with one name/value entry per assignment, indented one tab deeper than the
    /// closing brace.
    /// </summary>
    private string BuildProcessInputsText( SourceCodeContext sourceCodeContext ) {

      var sourceWriter = new StringWriter();

      var internalSourceCodeContext = sourceCodeContext.CreateCopy();

      // Both the assignments node and its inner list must be present; if either is missing the
      // result is null, not an empty collection.
      if ( InputAssignmentsNode != null && InputAssignmentsNode.VariableAssignmentsNode != null ) {

        // The opening brace is written without indentation, so it stays on the statement's own
        // line.
        sourceWriter.WriteLine( "new NameValuePairInputCollection {" );

        var count = 0;

        internalSourceCodeContext.IncreaseTab();

        foreach ( var variableAssignmentNode in InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes ) {

          // The doubled braces are format escapes, so a variable Amount set to 5 prints as {
          // "Amount", 5 }.
          sourceWriter.Write( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "{{ \"{0}\", {1} }}", variableAssignmentNode.VariableNameNode.GenerateSource( internalSourceCodeContext ), variableAssignmentNode.InitializerValueNode.GenerateSource( internalSourceCodeContext ) );

          // With three assignments, counts 0 and 1 get a trailing comma and count 2 ends with a
          // bare newline, so the last entry has no comma.
          if ( count < InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Count - 1 )
            sourceWriter.WriteLine( "," );
          else sourceWriter.WriteLine();

          count++;

        }

        internalSourceCodeContext.DecreaseTab();

        // The closing brace is written without a newline so the surrounding call text can continue
        // on the same line.
        sourceWriter.Write( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      else {
        sourceWriter.Write( "null" );
      }

      return sourceWriter.ToString();
    }

  }

}
