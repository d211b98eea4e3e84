/*
 * Generates one C# data-transfer class for a gRPC service reference from a parsed declaration
 * node, then writes it to a file. OutputClass works out the target path, and GenerateSource calls
 * the private writers in a fixed order. Each writer appends text to one shared StringWriter, while
 * a copied SourceCodeContext tracks the indentation. Writers that raise the indentation lower it
 * again before returning, so each closing brace lines up with the line that opened its block.
 * Where a type must be converted for transfer, a domain-typed member is paired with an "External"
 * member of a type such as bool or Timestamp.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;
using VelroLor.Grammar.DataTransfer.Node;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer
{
  /// <summary>
  /// Every member is static and the class holds no fields. All state travels in the
  /// SourceCodeContext and StringWriter arguments, and OutputClass is the entry point that ties
  /// them together.
  /// </summary>
  public class GrpcServiceDataTransferWriter
  : DataTransferBaseWriter
  {
    /// <summary>
    /// The path is computed from the caller's context, while GenerateSource works on its own copy,
    /// so the caller's indentation is left unchanged. The finished text is written in a single call
    /// only after generation completes, so nothing is written if generation throws.
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      string libraryOutputPath = PopulateOutputFilePath( sourceCodeContext, dataTransferDeclarationNodeBase );
      string source = GenerateSource( sourceCodeContext, dataTransferDeclarationNodeBase );
      FileWriter.Write( libraryOutputPath, source );
    }

    /// <summary>
    /// Emits the parameterless constructor, which chains to the parameterized one with
    /// skipInitialization false. A default-constructed object therefore runs the Null-type
    /// initializations that WriteConstructor emits. Doubled braces come out of string.Format as
    /// single ones: for a class named Customer the output is "public Customer() : this( false )
    /// {}". This writer is protected, unlike the others here.
    /// </summary>
    protected static void WriteDefaultConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      // Each line pads an empty string to CurrentIndentationAmount, which gives that many leading
      // spaces; with an amount of 8, "/// <summary>" follows eight spaces.
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() : this( false ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Builds the output file path by nesting folders under OutputPath, using backslash separators.
    /// For OutputPath "C:\Gen", library name "Orders", OwnerName "Billing" and Name "Invoice", the
    /// result is "C:\Gen\Library\Orders\GrpcServiceReference\Billing\DataTransfer\Invoice.cs". The
    /// library name depends on the build's IsImplementation flag, so the same declaration can land
    /// in different folders for different build kinds.
    /// </summary>
    private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      string libraryOutputPath = string.Format( @"{0}\Library", sourceCodeContext.OutputPath );
      string libraryName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

      libraryOutputPath = string.Format( @"{0}\{1}", libraryOutputPath, libraryName );
      libraryOutputPath = string.Format( @"{0}\GrpcServiceReference", libraryOutputPath );
      libraryOutputPath = string.Format( @"{0}\{1}", libraryOutputPath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.OwnerName );
      return string.Format( @"{0}\DataTransfer\{1}.cs", libraryOutputPath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
    }

    /// <summary>
    /// The call order here is the layout of the generated file. Usings and the namespace line are
    /// written at the copy's starting indentation. One level deeper come the body's uses
    /// statements, the aliases and the class header, and one more level holds the members. The two
    /// IncreaseTab calls are matched by the two DecreaseTab calls before each closing brace;
    /// changing either count shifts every following line and misaligns the braces.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      StringWriter stringWriter = new StringWriter();
      // Working on a copy leaves the caller's context at its original indentation after this
      // returns. All nested writers share this one copy, so the tab changes each makes must
      // balance.
      SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      WriteUsingSection( indentedSourceCodeContext, stringWriter );
      WriteNamespace( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      indentedSourceCodeContext.IncreaseTab();
      // The body node's uses statements land inside the namespace, after its opening brace,
      // because the tab was raised first.
      stringWriter.Write( dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateUsesStatmentsSource( indentedSourceCodeContext ) );
      stringWriter.WriteLine();
      // The aliases must come before the class definition, because C# accepts using directives in
      // a namespace only ahead of its type declarations.
      WriteInternalUsingSection( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      WriteClassDefinition( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      indentedSourceCodeContext.IncreaseTab();
      // Process maps are written before any property, so they open the class body.
      stringWriter.Write( dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateProcessMapsSource( indentedSourceCodeContext ) );
      WriteVariableDeclarations( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase.DataTransferBodyNode );
      WriteDefaultConstructor( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      WriteConstructor( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      WriteXmlSupport( indentedSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
      // The identity-user loader is emitted only for the declaration whose fully qualified name
      // equals the identity token's; every other class is generated without it. This call takes
      // the writer before the context, unlike its neighbours.
      if ( sourceCodeContext.IdentityToken.QualifiedName.FullyQualifiedName == dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.FullyQualifiedName )
      {
        WriteLoadIdentityUserMethod( stringWriter, indentedSourceCodeContext, dataTransferDeclarationNodeBase );
      }
      // The tab is lowered before each close so the brace sits at the level of the line that
      // opened it: first the class, then the namespace.
      indentedSourceCodeContext.DecreaseTab();
      WriteCloseBracket( indentedSourceCodeContext, stringWriter );
      indentedSourceCodeContext.DecreaseTab();
      WriteCloseBracket( indentedSourceCodeContext, stringWriter );
      return stringWriter.ToString();
    }

    /// <summary>
    /// Writes fixed usings for System, serialization, the core library and ProtoBuf, then three
    /// project-specific ones built from ProjectName. For a project named "Sample", the last is
    /// "using Sample.Utility;". These come before the namespace line, at the copy's starting
    /// indentation.
    /// </summary>
    private static void WriteUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
    {
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Xml;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
      stringWriter.WriteLine();
      // The ProtoBuf well-known types supply Timestamp, which the External members of Date
      // properties and Date lists use.
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ProtoBuf;" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ProtoBuf.WellKnownTypes;" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
    }
    /// <summary>
    /// Opens the namespace and leaves its brace unclosed; the matching brace is written by the last
    /// WriteCloseBracket in GenerateSource. The namespace name comes from the declaration's
    /// qualified-name node, not from the project.
    /// </summary>
    private static void WriteNamespace( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.DataTransferSpecificNamespace );
    }

    /// <summary>
    /// Writes the class doc comment, the DataContract attribute and the class header, leaving the
    /// class brace open for the member writers; GenerateSource closes it. The contract Name is
    /// MapToName, so the name used in transfer can differ from the C# class name.
    /// </summary>
    private static void WriteClassDefinition( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Data Transfer class for {0}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // A null TargetNamespace and an empty one are treated alike: both leave Namespace out of the
      // attribute.
      if ( string.IsNullOrEmpty( dataTransferDeclarationNodeBase.DataTransferBodyNode.TargetNamespace ) )
      {
        // With no Namespace given, the data-contract serializer falls back to its default
        // namespace, which is derived from the CLR namespace.
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + @"[DataContract( Name = ""{0}"" )]", dataTransferDeclarationNodeBase.MapToName.Name );
      }
      else
      {
        // TargetNamespace is inserted as written, without added quotes. Its text must therefore
        // already be a valid attribute argument, such as a quoted string literal.
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + @"[DataContract( Name = ""{0}"", Namespace = {1} )]", dataTransferDeclarationNodeBase.MapToName.Name, dataTransferDeclarationNodeBase.DataTransferBodyNode.TargetNamespace );
      }
      // Derived declarations inherit from their declared base type; all others inherit from
      // ALDENORSerializer, which is where DeserializeFromXml used by the XML helpers is expected
      // to come from.
      if ( dataTransferDeclarationNodeBase.IsDerived )
      {
        // Only the base type's simple Name is written, so that type must be reachable from this
        // namespace or through the usings above.
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name, dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name );
      }
      else
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : ALDENORSerializer {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      }
    }

    /// <summary>
    /// Emits a using alias for each special type used by at least one scalar variable, matched by
    /// exact string. "Currency?" yields only the NullableCurrency alias and "Currency" only the
    /// Currency alias; a class that uses both gets both. Element types of generic lists are not
    /// checked here. Each alias points into the project's Service.Model namespace, for example
    /// "using Currency = Sample.Service.Model.Currency;". A blank line is written even when no
    /// alias is.
    /// </summary>
    private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      // NullableCurrency
      if ( dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency?" ) )
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using NullableCurrency = {0}.Service.Model.NullableCurrency;", sourceCodeContext.Project.ProjectName );
      }
      // Currency
      if ( dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" ) )
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Currency = {0}.Service.Model.Currency;", sourceCodeContext.Project.ProjectName );
      }
      // Test
      if ( dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Test" ) )
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Test = {0}.Service.Model.Test;", sourceCodeContext.Project.ProjectName );
      }
      // ALDENORFile
      if ( dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "ALDENORFile" ) )
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ALDENORFile = {0}.Service.Model.ALDENORFile;", sourceCodeContext.Project.ProjectName );
      }
      // SecuredText
      if ( dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "SecuredText" ) )
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using SecuredText = {0}.Service.Model.SecuredText;", sourceCodeContext.Project.ProjectName );
      }
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Writes all scalar properties first, then all list properties, each in the order of its node
    /// collection, and ends with one blank line.
    /// </summary>
    private static void WriteVariableDeclarations( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferBodyNode dataTransferBodyNode )
    {
      foreach ( VariableDeclarationNode variableDeclarationNode in dataTransferBodyNode.VariableDeclarationNodes )
      {
        WriteVariableDeclaration( sourceCodeContext, stringWriter, variableDeclarationNode );
      }
      foreach ( GenericListDeclarationNode genericListDeclarationNode in dataTransferBodyNode.GenericListDeclarationNodes )
      {
        WriteGenericListDeclaration( sourceCodeContext, stringWriter, genericListDeclarationNode );
      }
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Chooses a layout by the declared type string. YesNoQuestion, YesNoQuestion?, Integer? and
    /// Decimal? get a domain-typed property without a DataMember that forwards to an External
    /// property carrying the DataMember. Date and Date? do the same with a Timestamp External. Any
    /// other type becomes one auto-property with the DataMember. A YesNoQuestion named Active thus
    /// yields Active plus "public bool ExternalActive { get; set; }".
    /// </summary>
    private static void WriteVariableDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, VariableDeclarationNode variableDeclarationNode )
    {
      switch ( variableDeclarationNode.VariableType )
      {
        case "YesNoQuestion":
        case "YesNoQuestion?":
        case "Integer?":
        case "Decimal?":
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          // The accessors below assign without a cast, so the generated code relies on the
          // replaced type and the service type converting into each other implicitly.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
          // The tab is raised for the get and set lines and lowered before the closing brace. The
          // context is shared with every later writer, so this pair must stay balanced.
          sourceCodeContext.IncreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value; }}", variableDeclarationNode.VariableName );
          sourceCodeContext.DecreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
          stringWriter.WriteLine();

          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// External{0} Auto-Property", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          // Only the External member carries a DataMember. The domain property stays out of the
          // data contract, and the value travels under MapToVariableName.
          WriteDataMember( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.Number, variableDeclarationNode.VariableType );
          // For Decimal? the External type is the declared type text itself, because
          // GetServiceVariableType returns both Decimal types unchanged.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} External{1} {{ get; set; }}", GetServiceVariableType( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
          stringWriter.WriteLine();
          break;

        case "Date?":
        case "Date":
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
          sourceCodeContext.IncreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", variableDeclarationNode.VariableName );
          // The setter marks the value as UTC with DateTime.SpecifyKind before storing it.
          // SpecifyKind only relabels the kind and does not shift the clock time.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = DateTime.SpecifyKind( value, DateTimeKind.Utc ); }}", variableDeclarationNode.VariableName );
          sourceCodeContext.DecreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
          stringWriter.WriteLine();

          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// External{0} Auto-Property", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          WriteDataMember( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.Number, variableDeclarationNode.VariableType );
          // Timestamp is written directly, not through GetServiceVariableType, which would give
          // DateTime or DateTime? for these two types.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Timestamp External{0} {{ get; set; }}", variableDeclarationNode.VariableName );
          stringWriter.WriteLine();
          break;

        default:
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          WriteDataMember( sourceCodeContext, stringWriter, variableDeclarationNode.MapToVariableName, variableDeclarationNode.Number, variableDeclarationNode.VariableType );
          // Here the declared type reaches the generated code only through keyword replacement,
          // with no service-type mapping.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
          stringWriter.WriteLine();
          break;
      }
    }

    /// <summary>
    /// Writes the DataMember attribute under mapToVariableName. A number above zero is added as
    /// Order; zero or below leaves Order out. Any type containing "Decimal" also gets the
    /// CompatibilityLevel attribute, but only when an Order is written. For example, "price", 4,
    /// "Decimal" gives "[DataMember( Name = "price", Order = 4 ), CompatibilityLevel(
    /// CompatibilityLevel.Level240 )]", while "price", 0, "Decimal" gives "[DataMember( Name =
    /// "price" )]".
    /// </summary>
    private static void WriteDataMember( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string mapToVariableName, int number, string variableType )
    {
      if ( number > 0 )
      {
        // Contains is a substring test, so any type name that holds "Decimal" matches, including
        // list element types passed in by WriteGenericListDeclaration.
        if ( variableType.Contains( "Decimal" ) == true )
        {
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + @"[DataMember( Name = ""{0}"", Order = {1} ), CompatibilityLevel( CompatibilityLevel.Level240 )]", mapToVariableName, number );
        }
        else
        {
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + @"[DataMember( Name = ""{0}"", Order = {1} )]", mapToVariableName, number );
        }
      }
      else
      {
        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + @"[DataMember( Name = ""{0}"" )]", mapToVariableName );
      }
    }

    /// <summary>
    /// Chooses a list layout by the element type name, not by the full declared type. YesNoQuestion
    /// lists keep a domain list and expose a bool array. Date lists keep a List&lt;Timestamp&gt;
    /// and expose a converted domain list. Any other element type becomes one List auto-property
    /// with the DataMember.
    /// </summary>
    private static void WriteGenericListDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GenericListDeclarationNode genericListDeclarationNode )
    {
      switch ( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )
      {
        case "YesNoQuestion":
        case "YesNoQuestion?":
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          // The domain list is the one kept, so items added to or removed from it are the ones
          // serialized.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
          stringWriter.WriteLine();

          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// External{0} Auto-Property", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          WriteDataMember( sourceCodeContext, stringWriter, genericListDeclarationNode.MapToVariableName, genericListDeclarationNode.Number, genericListDeclarationNode.GenericListTypeNode.VariableType.Name );
          // The serialized bool array is built from the domain list and read back into a new
          // one; each direction converts element by element and passes null through unchanged.
          // An array, not a list, so a serializer hands what it reads to the setter.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}[] External{1} {{", GetServiceVariableType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
          sourceCodeContext.IncreaseTab();
          // The getter builds a new array on every read, so changing an element of the returned
          // array leaves the domain list unchanged.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return {0} == null ? null : {0}.Select( yesNoQuesion => ( bool )yesNoQuesion ).ToArray(); }}", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ {0} = value == null ? null : value.Select( boolean => ( YesNoQuestion ) boolean ).ToList(); }}", genericListDeclarationNode.VariableName );
          sourceCodeContext.DecreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
          stringWriter.WriteLine();
          break;

        // Here the External list is the one kept. The domain getter builds a new list on every
        // read, so items added to or removed from the returned list are not kept; callers must
        // assign a whole list to change the data.
        case "Date?":
        case "Date":
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          // This domain-typed list has no DataMember; only the External list below is serialized.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
          sourceCodeContext.IncreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0} == null ? null : External{0}.Select( timestamp => ( DateTime ) timestamp ).ToList(); }}", genericListDeclarationNode.VariableName );
          // Each element is marked UTC before the cast to Timestamp, and a null list is stored as
          // null.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value == null ? null : value.Select( datetime => ( Timestamp ) DateTime.SpecifyKind( datetime, DateTimeKind.Utc ) ).ToList(); }}", genericListDeclarationNode.VariableName );
          sourceCodeContext.DecreaseTab();
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
          stringWriter.WriteLine();

          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// External{0} Auto-Property", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          WriteDataMember( sourceCodeContext, stringWriter, genericListDeclarationNode.MapToVariableName, genericListDeclarationNode.Number, genericListDeclarationNode.GenericListTypeNode.VariableType.Name );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<Timestamp> External{0} {{ get; set; }}", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine();
          break;

        default:
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
          WriteDataMember( sourceCodeContext, stringWriter, genericListDeclarationNode.MapToVariableName, genericListDeclarationNode.Number, genericListDeclarationNode.GenericListTypeNode.VariableType.Name );
          // Element types other than YesNoQuestion and Date pass through keyword replacement only,
          // with no paired External member.
          stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
          stringWriter.WriteLine();
          break;
      }
    }

    /// <summary>
    /// Maps a declared type to the type of the serialized member. YesNoQuestion and YesNoQuestion?
    /// become bool; Integer? becomes int? and Integer becomes int; Text and Text? become string;
    /// Date? becomes DateTime? and Date becomes DateTime. Decimal and Decimal? are returned
    /// unchanged, without keyword replacement. Any other type goes through
    /// SyntaxReplacer.PerformKeywordReplacements.
    /// </summary>
    private static string GetServiceVariableType( string variableType )
    {
      switch ( variableType )
      {
        case "YesNoQuestion":
        case "YesNoQuestion?":
          return "bool";

        case "Date?":
          return "DateTime?";

        case "Date":
          return "DateTime";

        case "Integer?":
          return "int?";

        case "Integer":
          return "int";

        case "Text":
        case "Text?":
          return "string";

        case "Decimal?":
        case "Decimal":
          return variableType;

        default:
          return SyntaxReplacer.PerformKeywordReplacements( variableType );
      }
    }

    /// <summary>
    /// Builds the parameterized constructor. The initialization lines are first collected in a
    /// separate writer, indented two levels below the header: one level for the constructor body
    /// and one for the if block. Only scalar variables whose keyword-replaced type starts with
    /// "Null" get "Name = new Type();", and list variables are never initialized. With no such
    /// variables the constructor body is empty; otherwise the lines are wrapped in "if (
    /// !skipInitialization )". Derived classes pass the flag to the base constructor in both forms.
    /// </summary>
    private static void WriteConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      string propertyInitialization;
      SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      StringWriter indentedStringWriter = new StringWriter();

      indentedSourceCodeContext.IncreaseTab();
      indentedSourceCodeContext.IncreaseTab();
      foreach ( VariableDeclarationNode variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
      {
        string variableType = SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType );

        // StartsWith here is case-sensitive. For a variable Amount whose replaced type is
        // NullableCurrency, the collected line is "Amount = new NullableCurrency();".
        if ( variableType.StartsWith( "Null" ) )
        {
          indentedStringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableName, variableType );
        }
      }
      // Lowering the tab again leaves the copy at the caller's level, so the header and doc
      // comment below sit at the same indentation as the other members.
      indentedSourceCodeContext.DecreaseTab();
      indentedSourceCodeContext.DecreaseTab();

      propertyInitialization = indentedStringWriter.ToString();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized constructor" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      // When no variable needed initialization, the collected text is empty and the one-line form
      // is written.
      if ( propertyInitialization.IsEmpty() )
      {
        if ( dataTransferDeclarationNodeBase.IsDerived )
        {
          stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }
        else
        {
          // The non-derived form also takes the flag, so the default constructor's this( false )
          // call and the XML helper's new X( true ) compile for every class.
          stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }
      }
      else
      {
        if ( dataTransferDeclarationNodeBase.IsDerived )
        {
          stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }
        else
        {
          stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }
        // The if block sits one level in. The collected lines were already padded two levels in,
        // so they land inside it.
        indentedSourceCodeContext.IncreaseTab();
        stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( !skipInitialization ) {" );
        stringWriter.Write( propertyInitialization );
        stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        indentedSourceCodeContext.DecreaseTab();
        stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      stringWriter.WriteLine();
    }

    /// <summary>
    /// Emits a region of static XML helpers into the class. LoadFromXmlNode reads only the first
    /// child of the given node, while LoadListFromXmlNode reads every child. Both reach
    /// RestoreFromXmlNode through CreateInstanceFromXmlNode, which deserializes the node's OuterXml
    /// with an XmlSerializer for the class. A local copy of the context keeps these tab changes
    /// from reaching the caller, though each one is matched anyway.
    /// </summary>
    private static void WriteXmlSupport( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
    {
      SourceCodeContext indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#region Xml Support" );
      stringWriter.WriteLine();
      // The generated signature returns the class's own type, so a derived class gets its own
      // static loaders, which hide the base class's loaders of the same name.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      indentedSourceCodeContext.IncreaseTab();
      // A null node, or one without children, yields null rather than an empty object.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null || xmlNode.ChildNodes.Count == 0 ) {" );
      indentedSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
      indentedSourceCodeContext.IncreaseTab();
      // Any children after the first are ignored.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( xmlNode.FirstChild );" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> LoadListFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      indentedSourceCodeContext.IncreaseTab();
      // The list is created before the null check, so the method returns an empty list, never
      // null, when the node is null or has no children.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "var list = new List<{0}>();", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode != null ) {" );
      indentedSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "foreach ( XmlNode childXmlNode in xmlNode.ChildNodes ) {" );
      indentedSourceCodeContext.IncreaseTab();
      // RestoreFromXmlNode returns null for a child with empty InnerXml, and that null is still
      // added. The list can therefore hold null entries, and its count equals the number of child
      // nodes.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "var item = CreateInstanceFromXmlNode( childXmlNode );" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "list.Add( item );" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return list;" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "private static {0} CreateInstanceFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      indentedSourceCodeContext.IncreaseTab();
      // Both public loaders go through this method, which only forwards to RestoreFromXmlNode.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return RestoreFromXmlNode( xmlNode );" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "private static {0} RestoreFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      indentedSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null ) {" );
      indentedSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      // An element with no content has empty InnerXml and also yields null, so an empty element
      // never becomes an object with default values.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else if ( string.IsNullOrEmpty( xmlNode.InnerXml ) ) {" );
      indentedSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
      indentedSourceCodeContext.IncreaseTab();
      // The throwaway instance is created with skipInitialization true, so it allocates none of
      // the Null-typed properties. Its runtime type is the class itself, which is the type the
      // XmlSerializer is built for. The result of DeserializeFromXml goes through an explicit
      // cast, which throws InvalidCastException if an object of another type comes back.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return ( {0} )DeserializeFromXml( xmlNode.OuterXml, new XmlSerializer( new {0}( true ).GetType() ) );", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // Closes the region opened above. Region directives use no braces, and the tab changes in
      // between were all matched, so the indentation ends where it started.
      stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
    }

    /// <summary>
    /// Writes a lone closing brace at the current indentation. Callers lower the tab first, so the
    /// brace lines up with the line that opened the block.
    /// </summary>
    private static void WriteCloseBracket( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
    {
      stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }
  }
}
