/*
 * Generates C# source text for a "#region Property Clone Support" block: for each variable
 * declaration node it writes a private backing field and a public property over it, then closes
 * the region. The generated getter returns a cast Clone() of the field, and the setter stores a
 * cast Clone() of the incoming value or, when that value is null, a freshly constructed instance.
 * The generated code therefore assumes each data type has a parameterless constructor and a
 * Clone() method. Indentation comes from the caller's SourceCodeContext, so the region lines,
 * fields and property headers all share the caller's current indentation.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
  public class PropertyCloneSupportWriter
  {
    /// <summary>
    /// Entry point: buffers everything in a StringWriter and returns the whole text, so nothing is
    /// written anywhere until the caller uses the returned string.
    /// </summary>
    public static string GenerateSource( SourceCodeContext sourceCodeContext, IEnumerable< VariableDeclarationNode > variableDeclarationNodes )
    {
      StringWriter cSharpOutput = new StringWriter();
      WriteNullableSupport( cSharpOutput, sourceCodeContext, variableDeclarationNodes );
      return cSharpOutput.ToString();
    }
    /// <summary>
    /// Writes the open region, one field/property pair per node in enumeration order, then the
    /// close region; with no nodes the result is just the two region lines and a blank line.
    /// </summary>
    private static void WriteNullableSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable< VariableDeclarationNode > variableDeclarationNodes )
    {
      WriteOpenRegion( cSharpOutput, sourceCodeContext );
      // Each node produces its field, a blank line, then the property (which ends with its own
      // blank line) and one more blank line.
      foreach ( VariableDeclarationNode variableDeclarationNode in variableDeclarationNodes ) {
        WriteInternalMemberDeclaration( cSharpOutput, sourceCodeContext, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType );
        cSharpOutput.WriteLine();
        WriteProperty( cSharpOutput, sourceCodeContext, variableDeclarationNode.VariableName, variableDeclarationNode.CSharpDataType );
        cSharpOutput.WriteLine();
      }

      WriteCloseRegion( cSharpOutput, sourceCodeContext );
    }
    private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
    {
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}#region Property Clone Support" );
      cSharpOutput.WriteLine();
    }
    private static void WriteInternalMemberDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string variableName, string dataType )
    {
      // The field name is an underscore followed by ToCamelCase of the variable name;
      // WriteProperty builds the same name, so the two must stay in step.
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + $"private {dataType} _{variableName.ToCamelCase()};" );
    }
    private static void WriteProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string variableName, string dataType )
    {
      cSharpOutput.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + $"public {dataType} {variableName} {{" );
      // Nested lines are indented by raising and lowering the tab level on the CreateCopy result,
      // not on the context that was passed in.
      SourceCodeContext dSourceCodeContext = sourceCodeContext.CreateCopy();
      dSourceCodeContext.IncreaseTab();
      // The getter hands back a cast Clone() of the field rather than the field itself.
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + $"get {{ return ( {dataType} )_{variableName.ToCamelCase()}.Clone(); }}" );
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "set {" );
      dSourceCodeContext.IncreaseTab();
      // Null is tested with ReferenceEquals, which ignores any == operator overloaded by the
      // generated type.
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
      dSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + $"_{variableName.ToCamelCase()} = new {dataType}();" );
      dSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "else {" );
      dSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + $"_{variableName.ToCamelCase()} = ( {dataType} )value.Clone();" );
      dSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "}" );
      dSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "}" );
      // Four IncreaseTab calls are matched by four DecreaseTab calls; traced from level L, the
      // else closes at L+2, set at L+1 and the property at L.
      dSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( string.Empty.PadLeft( dSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }
    private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
    {
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}#endregion" );
    }
  }
}
