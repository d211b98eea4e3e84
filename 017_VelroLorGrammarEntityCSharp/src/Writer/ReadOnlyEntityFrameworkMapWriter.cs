/*
 * Generates and saves an Entity Framework DbModelBuilder mapping class for a read-only entity
 * declaration node. OutputMapClassFile builds the target path, GenerateSource assembles the text
 * in a StringWriter and FileWriter.Write stores it. The generated class holds one internal static
 * BuildMap method. It maps the entity to a named table and schema, sets its Id key, and then adds
 * mappings for specific property groups taken from the entity body. Text and Date properties count
 * as required unless marked optional, and any property whose name ends in "Id" is passed on for
 * foreign-key mapping. Each nesting level is written on a copied context with
 * IncreaseTab/DecreaseTab, while closing braces use the outer context.
 */
using System.Linq;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
  public class ReadOnlyEntityFrameworkMapWriter : EntityFrameworkMapWriter
  {
    public static void OutputMapClassFile( SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
    {
      // The path is joined with backslashes: OutputPath\Library\<library
      // name>\Repository\EFConfiguration\<entity name>Map.cs, where the library name depends on
      // Build.IsImplementation.
      string fileName = $"{sourceCodeContext.OutputPath}\\Library\\{readOnlyEntityDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation )}\\Repository\\EFConfiguration\\{readOnlyEntityDeclarationNode.QualifiedNameNode.Name}Map.cs";
      string source = GenerateSource( sourceCodeContext, readOnlyEntityDeclarationNode );
      FileWriter.Write( fileName, source );
    }
    protected static void WriteNonDerivedEntityMapping( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
    {
      // Emits two separate modelBuilder.Entity<Model.Name>() statements, one ending in .ToTable
      // and one in .HasKey, each with its chained call one tab deeper.
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}modelBuilder.Entity<Model.{readOnlyEntityDeclarationNode.QualifiedNameNode.Name}>()" );
      SourceCodeContext dotToTableSourceCodeContext = sourceCodeContext.CreateCopy();
      dotToTableSourceCodeContext.IncreaseTab();
      // The table name is the entity's own Name and the schema is its SchemaName, both written
      // verbatim inside string literals.
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( dotToTableSourceCodeContext.CurrentIndentationAmount )}.ToTable( \"{readOnlyEntityDeclarationNode.QualifiedNameNode.Name}\", \"{readOnlyEntityDeclarationNode.QualifiedNameNode.SchemaName}\" );" );
      dotToTableSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine();
      // After DecreaseTab the copied context is back at the method-body level, so this second
      // statement lines up with the first.
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( dotToTableSourceCodeContext.CurrentIndentationAmount )}modelBuilder.Entity<Model.{readOnlyEntityDeclarationNode.QualifiedNameNode.Name}>()" );
      dotToTableSourceCodeContext.IncreaseTab();
      // The key lambda's parameter is ToCamelCase of the entity name, and it always selects a
      // property called Id.
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( dotToTableSourceCodeContext.CurrentIndentationAmount )}.HasKey( {readOnlyEntityDeclarationNode.QualifiedNameNode.Name.ToCamelCase()} => {readOnlyEntityDeclarationNode.QualifiedNameNode.Name.ToCamelCase()}.Id );" );
      dotToTableSourceCodeContext.DecreaseTab();
    }
    private static string GenerateSource( SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
    {
      StringWriter cSharpOutput = new StringWriter();
      WriteUsingSection( cSharpOutput );
      WriteNamespace( cSharpOutput, readOnlyEntityDeclarationNode.QualifiedNameNode.Namespace );
      WriteClassDeclaration( cSharpOutput, sourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      // The class body context sits two IncreaseTab steps deeper than the one used for the class
      // declaration and its closing brace.
      SourceCodeContext classBodySourceCodeContext = sourceCodeContext.CreateCopy();
      classBodySourceCodeContext.IncreaseTab();
      classBodySourceCodeContext.IncreaseTab();
      WriteBuildMapMethod( cSharpOutput, classBodySourceCodeContext, readOnlyEntityDeclarationNode );
      WriteClassClosingBrace( cSharpOutput, sourceCodeContext );
      WriteNamespaceClosingBrace( cSharpOutput );
      return cSharpOutput.ToString();
    }
    private static void WriteBuildMapMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode )
    {
      // The braces are doubled because they sit inside an interpolated string, so the output has a
      // single "{".
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}internal static void BuildMap( DbModelBuilder modelBuilder ) {{" );
      SourceCodeContext methodSourceCodeContext = sourceCodeContext.CreateCopy();
      methodSourceCodeContext.IncreaseTab();
      WriteNonDerivedEntityMapping( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode );
      // Each property group comes from its own list on the body node and is written in this fixed
      // order, after the table and key mapping.
      WriteMappingForDecimalProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.DecimalVariableDeclarationNodes, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteMappingForNullableIntegerProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteMappingForNullableDateProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.NullableDateVariableDeclarationNodes, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteMappingForCurrencyProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.CurrencyVariableDeclarationNodes, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteMappingForSequenceProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.SequenceVariableDeclarationNodes, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      // Only Text properties not marked optional get required mappings; the filter compares the
      // type's Name exactly with "Text", and the next line applies the same test with "Date".
      WriteRequiredForTextProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.VariableDeclarationNodes.Where( vdn => vdn.VariableDataTypeQualifiedNameNode.Name == "Text" && !vdn.VariableDataTypeQualifiedNameNode.MarkedAsOptional ).ToList(), readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteRequiredForDateProperties( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.VariableDeclarationNodes.Where( vdn => vdn.VariableDataTypeQualifiedNameNode.Name == "Date" && !vdn.VariableDataTypeQualifiedNameNode.MarkedAsOptional ).ToList(), readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      // Foreign-key candidates are chosen only by name: any variable whose name ends in "Id", for
      // example CustomerId, is included, whatever its type.
      WriteForeignKeyMappings( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.VariableDeclarationNodes.Where( vdn => vdn.VariableName.EndsWith( "Id" ) ).ToList(), readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      WriteIgnoreForInMemoryStateProperty( cSharpOutput, methodSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name );
      // The closing brace uses the incoming context, not methodSourceCodeContext, so it lines up
      // with the method declaration.
      cSharpOutput.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
      cSharpOutput.WriteLine();
    }
  }
}
