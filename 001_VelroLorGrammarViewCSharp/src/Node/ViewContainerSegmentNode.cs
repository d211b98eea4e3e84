/*
 * Emits the C# source text of a nested class for a container segment of a view, along with the
 * member, initializer and security lines that an enclosing class writes for it. GenerateSource
 * builds the class on a copy of the context flagged as a container element, then writes its
 * members through ViewBlockBodyNode, then constructors, an Initialize method and, when security
 * applies, an ApplySecurity method, then the PopulateViewElements method. Every emitted line is
 * left-padded with CurrentIndentationAmount spaces, and each IncreaseTab is paired with a
 * DecreaseTab so nesting returns to where it started. The WriteVariableDeclaration,
 * WriteVariableInitializer and WriteApplySecurity overrides produce the lines that refer to this
 * segment from inside the surrounding class.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.View.CSharp.Node
{
  /// <summary>
  /// Latent Source code writer for a container element view within a pack.
  /// </summary>
  public class ViewContainerSegmentNode : VelroLor.Grammar.View.Node.ViewContainerSegmentNode
  {
    public override string GenerateSource( SourceCodeContext sourceCodeContext )
    {
      var sw = new StringWriter();
      // The class is written on the CreateCopy result, and IsContainerElement is set on that copy
      // rather than on the passed context; nested nodes see the flag through it and pick the
      // property form in WriteVariableDeclaration.
      var currentSourceCodeContext = sourceCodeContext.CreateCopy();
      currentSourceCodeContext.IsContainerElement = true;

      sw.WriteLine();
      // string.Empty.PadLeft(n) yields n spaces, so every line begins at the current indentation.
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", VariableName );
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // Doubled braces are string.Format escapes, so for VariableName "Header" and VariableType
      // "Base" this prints "public class Header : Base {".
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", VariableName, VariableType );

      // The class body is written one tab deeper; the matching DecreaseTab comes just before the
      // closing brace.
      currentSourceCodeContext.IncreaseTab();

      ViewBlockBodyNode.WriteVariableDeclarations( currentSourceCodeContext, sw );

      // Members that have assignments or declarations need an Initialize method, so the default
      // constructor calls it; otherwise an empty default constructor is written. Both branches
      // also write the skipInitialization constructor.
      if( ViewBlockBodyNode.VariableAssignmentNodes.Any() || ViewBlockBodyNode.VariableDeclarationAstNodes.Any() )
      {
        WriteConstructor( currentSourceCodeContext, sw );
        WriteBooleanParameterizedConstructor( currentSourceCodeContext, sw );
        WriteInitializeMethod( currentSourceCodeContext, sw );

        // The security check reads IsSecure and IdentityToken from the caller's context, not the
        // copy, and requires the segment to contain secure items and element-level security to be
        // enabled.
        if( sourceCodeContext.IsSecure && ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
        {
          WriteApplySecurityMethod( currentSourceCodeContext, sw );
        }
      }
      else
      {
        WriteEmptyConstructor( currentSourceCodeContext, sw );
        WriteBooleanParameterizedConstructor( currentSourceCodeContext, sw );
      }

      // PopulateViewElements is written in both branches; the setter produced by WriteProperty
      // calls it.
      ViewBlockBodyNode.WritePopulateViewElementsMethod( currentSourceCodeContext, sw );

      currentSourceCodeContext.DecreaseTab();

      // No format arguments are passed here, so the single brace is written literally.
      sw.WriteLine( string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

      return sw.ToString();
    }

    /// <summary>
    /// Writes a parameterless constructor whose body calls Initialize{VariableName}(), the method
    /// produced by WriteInitializeMethod. It raises and lowers the tab on the passed context,
    /// leaving its indentation as it found it.
    /// </summary>
    protected void WriteConstructor( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// Default Parameterless Constructor" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // For VariableName "Header" this prints "public Header() {".
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{",
        VariableName );

      sourceCodeContext.IncreaseTab();

      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "Initialize{0}();", VariableName );

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Writes a parameterless constructor with an empty body, used when the segment has nothing to
    /// initialize.
    /// </summary>
    private void WriteEmptyConstructor( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// Default Parameter-less Constructor" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "public {0}() {{}}", VariableName );
    }

    /// <summary>
    /// Writes a constructor that passes skipInitialization to the base constructor and has an empty
    /// body, so it does not call Initialize.
    /// </summary>
    private void WriteBooleanParameterizedConstructor( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// Constructor does not initialize members" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", VariableName );
    }

    /// <summary>
    /// Writes the private Initialize{VariableName}() method that the default constructor calls,
    /// filled with the initializers written by ViewBlockBodyNode.
    /// </summary>
    private void WriteInitializeMethod( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      // The method works on a copy, so the IsStandAloneStatement setting made below is applied
      // through the copy's VariableAssignment.
      var currentSourceCodeContext = sourceCodeContext.CreateCopy();

      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) +
        "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) +
        "/// Initializes properties" );
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) +
        "/// </summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) +
        "private void Initialize{0}() {{", VariableName );

      currentSourceCodeContext.IncreaseTab();

      // Set before the initializers are written, so ViewBlockBodyNode writes them with this flag
      // in effect.
      currentSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;

      ViewBlockBodyNode.WriteVariableInitializers( currentSourceCodeContext, textWriter );

      currentSourceCodeContext.DecreaseTab();

      textWriter.WriteLine(
        string.Empty.PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Chooses how the enclosing class declares this segment: with a backing field and a full
    /// property when the context is a container element, otherwise with an auto-property.
    /// </summary>
    public override void WriteVariableDeclaration( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      if( sourceCodeContext.IsContainerElement )
      {
        WriteProperty( sourceCodeContext, textWriter );

        return;
      }

      WriteAutoProperty( sourceCodeContext, textWriter );
    }

    /// <summary>
    /// Writes a private backing field and an internal property of the segment's own type. Its
    /// setter stores the value and then calls PopulateViewElements.
    /// </summary>
    private void WriteProperty( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      // The field name is an underscore followed by the ToCamelCase result for VariableName.
      var fieldName = string.Format( "_{0}", VariableName.ToCamelCase() );

      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// {0} getter and setter", VariableName );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "private {0} {1};", VariableName, fieldName );
      // Property name and type are both VariableName, so "{0} {0}" prints, for example, "internal
      // Header Header {".
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "internal {0} {0} {{", VariableName );

      sourceCodeContext.IncreaseTab();

      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return {0}; }}",
        fieldName );
      // No format arguments are given, so the single brace is literal here, unlike the escaped
      // braces in the formatted lines.
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {" );

      sourceCodeContext.IncreaseTab();

      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = value;", fieldName );
      // Calling PopulateViewElements after the assignment runs it each time the property is set.
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "PopulateViewElements();" );

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Writes an internal get/set auto-property whose type and name are both VariableName.
    /// </summary>
    private void WriteAutoProperty( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// {0} Auto-Property", VariableName );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "internal {0} {0} {{ get; set; }}", VariableName );
    }

    /// <summary>
    /// Writes the ApplySecurity method of the nested class. Its body comes from the
    /// WriteApplySecurity output of the block's members.
    /// </summary>
    private void WriteApplySecurityMethod( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine();
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "/// Apply Security" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      textWriter.WriteLine(
        string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

      // Inside an element pack the method is a plain public method that also takes viewId and
      // propertyId; otherwise it overrides the single-argument ApplySecurity.
      if( sourceCodeContext.IsElementPack )
      {
        textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "public void ApplySecurity( List<SecurityGroup> securityGroups, string viewId, string propertyId ) {" );
      }
      else
      {
        textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "public override void ApplySecurity( List<SecurityGroup> securityGroups ) {" );
      }

      sourceCodeContext.IncreaseTab();

      // An empty group base class name is passed to the members' WriteApplySecurity.
      ViewBlockBodyNode.WriteApplySecurity( sourceCodeContext, textWriter, string.Empty );

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Writes the line that creates the segment instance inside the enclosing Initialize method,
    /// such as "Header = new Header();" for VariableName "Header".
    /// </summary>
    public override void WriteVariableInitializer( SourceCodeContext sourceCodeContext,
      TextWriter textWriter )
    {
      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
        "{0} = new {0}();", VariableName );
    }

    /// <summary>
    /// Writes the enclosing class's security lines for this segment. When the segment holds secure
    /// items it first delegates to the segment's own ApplySecurity. It then writes a check that
    /// removes the segment when no security group grants authorization.
    /// </summary>
    public override void WriteApplySecurity( SourceCodeContext sourceCodeContext,
      TextWriter textWriter,
      string groupBaseClassName )
    {
      if( ContainsSecureItems )
      {
        // The delegated call passes viewId and propertyId only inside an element pack, matching
        // the two signatures written by WriteApplySecurityMethod.
        if( sourceCodeContext.IsElementPack )
        {
          textWriter.WriteLine(
            string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
            "{0}.ApplySecurity( securityGroups, viewId, propertyId );", VariableName );
        }
        else
        {
          textWriter.WriteLine(
            string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
            "{0}.ApplySecurity( securityGroups );", VariableName );
        }
      }

      // Inside an element pack the element id is built at run time as propertyId plus the
      // identifier text. Otherwise both the view id and the identifier are written as string
      // literals.
      if( sourceCodeContext.IsElementPack )
      {
        textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( viewId, propertyId + \"{0}\" ) ) ) {{",
          ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
      }
      else
      {
        textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"{0}\", \"{1}\" ) ) ) {{",
          sourceCodeContext.CurrentViewId,
          ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
      }

      sourceCodeContext.IncreaseTab();

      // A container element removes the segment from ViewElements; otherwise the removal is
      // written against the name given in groupBaseClassName.
      if( sourceCodeContext.IsContainerElement )
      {
        textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "ViewElements.Remove( {0} );", VariableName );
      }
      else
      {
        textWriter.WriteLine(
          string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
          "{0}.Remove( {1} );", groupBaseClassName, VariableName );
      }

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }
  }
}
