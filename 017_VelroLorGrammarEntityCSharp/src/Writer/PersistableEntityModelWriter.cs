/*
 * Generates the C# source of one persistable model class from a parsed entity declaration and
 * saves it as a .cs file under the output path. GenerateSource appends every section to one
 * StringWriter in a fixed order: usings, namespace, type aliases, class header, constructors,
 * mapped properties, support regions, then the static load, query and store methods and the
 * closing braces. Each helper raises indentation with IncreaseTab on its SourceCodeContext and
 * lowers it again before returning, so the next section starts at the same column. Many sections
 * branch on entity kind (derived, child, parent) or on a few fixed entity names.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
  /// <summary>
  /// Static writer with no fields of its own. All output goes through the TextWriter argument, and
  /// OutputModelClassFile is the only public entry point. Helpers called here without a definition
  /// in this class, such as WriteUsingSection, WriteNamespace, WriteDefaultConstructor,
  /// WriteClassProperty, WriteNullableSupport and the closing-brace writers, are inherited from
  /// BaseModelWriter.
  /// </summary>
  public class PersistableEntityModelWriter : BaseModelWriter {
    /// <summary>
    /// Builds the target path by joining OutputPath, the entity's LibraryFolderName and its simple
    /// name with literal backslashes. For example, OutputPath Out, folder Billing and entity
    /// Invoice give Out\Library\Billing\Model\Invoice.cs. The whole class is generated in memory
    /// first, so FileWriter.Write receives finished text in a single call.
    /// </summary>
    public static void OutputModelClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{entityDeclarationNode.LibraryFolderName}\\Model\\{entityDeclarationNode.EntityQualifiedNameNode.Name}.cs";
      var source = GenerateSource( sourceCodeContext, entityDeclarationNode );
      FileWriter.Write( fileName, source );
    }

    /// <summary>
    /// The order of calls below sets the order of members in the generated class. Moving a call
    /// moves that block in the output. Some blocks also depend on state set earlier in this method,
    /// such as CurrentEntityName.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      using ( var cSharpOutput = new StringWriter() ) {
        // The using section, namespace line and alias section are written with the caller's
        // context. WriteClassDeclaration then adds one tab of its own for the class header.
        WriteUsingSection( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Namespace, entityDeclarationNode.EntityQualifiedNameNode.Name );
        WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
        WriteInternalUsingSection( cSharpOutput, entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements );
        WriteClassDeclaration( cSharpOutput, sourceCodeContext, entityDeclarationNode );

        // Member writers share this copy, which is two tabs deeper than the caller's context: one
        // tab for the namespace and one for the class body. CurrentEntityName must be set before
        // any member writer runs. WriteParameterizedChildConstructor reads it for the constructor
        // name, and WriteChangeTypeProperty reads it for the <Entity>History type it calls.
        var nodeSourceCodeContext = sourceCodeContext.CreateCopy();
        nodeSourceCodeContext.IncreaseTab();
        nodeSourceCodeContext.IncreaseTab();
        nodeSourceCodeContext.CurrentEntityName = entityDeclarationNode.EntityQualifiedNameNode.Name;

        WriteDefaultConstructor( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
        // Only a direct child (IsAChildEntity and not IsIndirectDerivedChild) gets the pair of
        // child constructors. In that pair, the bool overload chains to the overload that takes
        // the parent, passing a null parent. Every other entity, including indirect derived
        // children, gets the plain bool constructor. Either way, exactly one constructor taking
        // only a bool is emitted.
        if ( entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.IsIndirectDerivedChild ) {
          WriteBoolParameterChildConstructor( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
          WriteParameterizedChildConstructor( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        }
        else {
          WriteBoolParameterConstructor( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        }
        // Base process maps are written before the entity's own process maps. Both calls receive
        // the same data values declaration, which decides whether each property creates a new
        // process or calls an Instantiate method.
        WriteProcessMapReferences( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.BaseProcessMapNodes, entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode );
        WriteProcessMapReferences( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.ProcessMapNodes, entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode );
        WriteDerivedProcessMapReferences( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.DerivedProcessMapNodes );
        // Enumeration entity map properties are emitted before the class properties. Their
        // Override properties are the targets the constructors above assign when the entity has no
        // data values declaration.
        WriteEnumerationEntityMapReferences( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.EnumerationEntityMapNodes, entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode );
        WriteClassProperties( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode );
        // The YesNoQuestion name is special-cased in two places. The implicit conversions written
        // here call Equals( true ), which resolves to the Equals( bool ) overload that
        // WriteIEquatableImplementation emits under the same name check. Renaming one check
        // without the other leaves a conversion calling an overload that is not emitted.
        if ( entityDeclarationNode.EntityQualifiedNameNode.Name == "YesNoQuestion" ) {
          WriteYesNoQuestionImplicitCastSupport( cSharpOutput, nodeSourceCodeContext );
        }
        WriteNullableSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes );
        // Change-type properties come first, then the IQueryable wrappers for change lists. The
        // wrappers are written only for declarations flagged IsChangeListItemTypeDeclaration,
        // which is a subset of the same ChangeTypeVariableDeclarationNodes.
        WriteChangeTypeProperties( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteQueryablePropertyForChangeTypeList( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteChangeDetectionSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode );
        WriteReversalSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteAttributeListSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode, entityDeclarationNode.IsADerivedEntity, entityDeclarationNode.IsAChildEntity );
        WriteEnumerationSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode, entityDeclarationNode.AccessModifier, entityDeclarationNode.EntityDeclarationBodyNode.ProcessMapNodes, entityDeclarationNode.EntityDeclarationBodyNode.BaseProcessMapNodes, entityDeclarationNode.EntityDeclarationBodyNode.EnumerationEntityMapNodes );
        WriteDeletionSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode );
        WriteXmlSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteHistorySupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteLazyLoadingSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteIEquatableImplementation( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode );
        WriteCloneSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteComplexQuerySupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        // Batch support is tied to RequiresBatchSupport. That same flag makes
        // WriteClassDeclaration use AsyncBaseEntity as the base class instead of the declared base
        // entity.
        if ( entityDeclarationNode.RequiresBatchSupport ) {
          WriteBatchSupport( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        }
        WriteGetTypeNameMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        // Skipped for derived entities, so a derived class never gets its own GetPrimaryKeyIdValue
        // override from this writer.
        if ( !entityDeclarationNode.IsADerivedEntity ) {
          WriteGetPrimaryKeyIdValueMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        }
        WriteLoadMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        WriteLoadByObjectIdMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        // Only the entity whose fully qualified name equals the identity token's qualified name
        // gets LoadIdentityUser and LoadSystemIdentityUser. All other entities skip both methods.
        if ( sourceCodeContext.IdentityToken.QualifiedName.FullyQualifiedName == entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName ) {
          WriteLoadIdentityUserMethods( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        }
        // The entity named PropertyChangeDetail is the only one that gets no static QueryAll
        // method.
        if ( entityDeclarationNode.EntityQualifiedNameNode.Name != "PropertyChangeDetail" ) {
          WriteQueryAllMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity );
        }
        WriteStoreMethod( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode, entityDeclarationNode.IsAParentEntity );
        // SecurityGroup gets the authorization methods. These read the _authorizedViewElements
        // dictionary, which WriteClassProperties declares under the same name check. Both checks
        // must stay in step or the generated class will not compile.
        if ( entityDeclarationNode.EntityQualifiedNameNode.Name == "SecurityGroup" ) {
          WriteUserAuthorizationMethods( cSharpOutput, nodeSourceCodeContext );
        }
        // The closing braces are given the original context rather than the two-tab member context
        // used for the body.
        WriteClassClosingBrace( cSharpOutput, sourceCodeContext );
        WriteNamespaceClosingBrace( cSharpOutput );

        // Returns the accumulated text before the using block disposes the writer.
        return cSharpOutput.ToString();
      }
    }
    
    /// <summary>
    /// Writes nothing when the entity has no description comment node, so the class header follows
    /// directly. The comment's own GenerateSource decides its text and indentation from the context
    /// passed in.
    /// </summary>
    private static void WriteEntityDescriptionComment( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var entityDescriptionComment = entityDeclarationNode.EntityDescriptionCommentNode;
      if ( entityDescriptionComment != null ) {
        cSharpOutput.Write( entityDescriptionComment.GenerateSource( sourceCodeContext ) );
      }
    }

    /// <summary>
    /// Emits an override of HasReferenceChanges that ORs the base result with one check per tracked
    /// reference variable, one per entity list and one per child entity list. Plain and child
    /// entity lists both use EntityListHasChanges, and tracked variables use EntityHasChanges.
    /// </summary>
    private static void WriteChangeDetectionSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#region Change Detection Support" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "protected override bool HasReferenceChanges() {" );

      // "return" sits one tab below the method header, and each term of the expression sits one
      // tab further in.
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return" );
      indentedSourceCodeContext.IncreaseTab();
      // Terms are written with Write, not WriteLine. Each later term first appends " ||" and a
      // line break to the previous one, so only the last term has no operator, and the closing ";"
      // ends the expression. For example, a tracked variable Customer and a list Orders give three
      // lines: base.HasReferenceChanges() ||, EntityHasChanges( Customer ) ||, and
      // EntityListHasChanges( Orders );. With nothing tracked, the body is just return
      // base.HasReferenceChanges();.
      cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "base.HasReferenceChanges()" );

      var changeDetectionVariableDeclarationNodes = entityDeclarationBodyNode.ChangeDetectionVariableDeclarationNodes;
      if ( changeDetectionVariableDeclarationNodes.Any() ) {
        foreach ( var changeDetectionVariableDeclarationNode in changeDetectionVariableDeclarationNodes ) {
          cSharpOutput.WriteLine( " ||" );
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityHasChanges( {0} )", changeDetectionVariableDeclarationNode.VariableName );
        }
      }

      var entityListDeclarationNodes = entityDeclarationBodyNode.EntityListDeclarationNodes;
      if ( entityListDeclarationNodes.Any() ) {
        foreach ( var entityListDeclarationNode in entityListDeclarationNodes ) {
          cSharpOutput.WriteLine( " ||" );
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityListHasChanges( {0} )", entityListDeclarationNode.ListVariableName );
        }
      }

      var childEntityListDeclarationNodes = entityDeclarationBodyNode.ChildEntityListDeclarationNodes;
      if ( childEntityListDeclarationNodes.Any() ) {
        foreach ( var childEntityListDeclarationNode in childEntityListDeclarationNodes ) {
          cSharpOutput.WriteLine( " ||" );
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityListHasChanges( {0} )", childEntityListDeclarationNode.ListVariableName );
        }
      }

      cSharpOutput.WriteLine( ";" );
      // The two DecreaseTab calls undo the two increases made for "return" and its terms, so the
      // closing brace and the #endregion line up with the method header.
      indentedSourceCodeContext.DecreaseTab();
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
    }

    /// <summary>
    /// Emits the BuildAttributeList override inside a region. A derived entity extends the list its
    /// base class returns. Any other entity returns a new list built in a single expression.
    /// Indentation is raised once for the body and restored before the closing brace.
    /// </summary>
    private static void WriteAttributeListSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode, bool isADerivedEntity, bool isAChildEntity ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#region Attribute List Support" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "protected override List<EntityAttribute> BuildAttributeList() {" );

      indentedSourceCodeContext.IncreaseTab();
      if ( isADerivedEntity ) {
        WriteDerivedEntityAttributes( cSharpOutput, indentedSourceCodeContext, entityDeclarationBodyNode, isAChildEntity );
      }
      else {
        WriteNonDerivedEntityAttributes( cSharpOutput, indentedSourceCodeContext, entityDeclarationBodyNode );
      }
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
    }

    /// <summary>
    /// Starts from base.BuildAttributeList() and appends attributes only for the variables declared
    /// at this level. This way, each level of a derivation chain adds its own attributes on top of
    /// those from the levels above it.
    /// </summary>
    private static void WriteDerivedEntityAttributes( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode, bool isAChildEntity ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var attributes = base.BuildAttributeList();" );
      foreach ( var variableDeclarationNode in entityDeclarationBodyNode.VariableDeclarationNodes ) {
        // For a child entity, the reference back to its parent is not added as an attribute. Child
        // list references are never added, whatever the entity kind.
        if ( isAChildEntity && variableDeclarationNode.IsReferenceToTheParentEntity ) { continue; }
        if ( variableDeclarationNode.IsAChildListReference ) { continue; }
        // Names and values of the emitted attributes: a ALDENORFile stores its RelativeFilePath; a
        // plain value stores itself; an entity reference with NameOfParentId stores that id; any
        // other reference stores its name plus "Id". Example: variable Customer gives
        // CreateAttribute( "CustomerId", CustomerId ).
        if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "ALDENORFile" ) {
          cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "attributes.Add( EntityAttribute.CreateAttribute( \"{0}\", {0}.RelativeFilePath ) );", variableDeclarationNode.VariableName );
        }
        else if ( !variableDeclarationNode.IsAnEntityReference && !variableDeclarationNode.IsADerivedChildEntityReference ) {
          cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "attributes.Add( EntityAttribute.CreateAttribute( \"{0}\", {0} ) );", variableDeclarationNode.VariableName );
        }
        else if ( variableDeclarationNode.NameOfParentId.IsNotEmpty() ) {
          cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "attributes.Add( EntityAttribute.CreateAttribute( \"{0}\", {0} ) );", variableDeclarationNode.NameOfParentId );
        }
        else {
          cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "attributes.Add( EntityAttribute.CreateAttribute( \"{0}Id\", {0}Id ) );", variableDeclarationNode.VariableName );
        }
      }
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return attributes;" );
    }

    /// <summary>
    /// Builds the attribute list as one collection initializer, so the generated method is a single
    /// return statement. It uses NonDerivedEntityAttributeVariableDeclarationNodes and applies no
    /// parent or child-list filtering here.
    /// </summary>
    private static void WriteNonDerivedEntityAttributes( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return new List<EntityAttribute> {" );

      indentedSourceCodeContext.IncreaseTab();
      // hasWritten puts a comma and line break before every element except the first, so there is
      // never a trailing comma. Three variables A, B and C give "A," then "B," then "C", and the
      // WriteLine after the loop ends the last line. With no variables, the result is an empty
      // initializer, which still compiles.
      var hasWritten = false;
      foreach ( var variableDeclarationNode in entityDeclarationBodyNode.NonDerivedEntityAttributeVariableDeclarationNodes ) {
        if ( hasWritten ) {
          cSharpOutput.WriteLine( "," );
        }
        else {
          hasWritten = true;
        }
        // Uses the same four-way choice of attribute name and value as the derived case:
        // ALDENORFile, plain value, NameOfParentId, or the variable name plus "Id".
        if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "ALDENORFile" ) {
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityAttribute.CreateAttribute( \"{0}\", {0}.RelativeFilePath )", variableDeclarationNode.VariableName );
        }
        else if ( !variableDeclarationNode.IsAnEntityReference && !variableDeclarationNode.IsADerivedChildEntityReference ) {
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityAttribute.CreateAttribute( \"{0}\", {0} )", variableDeclarationNode.VariableName );
        }
        else if ( variableDeclarationNode.NameOfParentId.IsNotEmpty() ) {
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityAttribute.CreateAttribute( \"{0}\", {0} )", variableDeclarationNode.NameOfParentId );
        }
        else {
          cSharpOutput.Write( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "EntityAttribute.CreateAttribute( \"{0}Id\", {0}Id )", variableDeclarationNode.VariableName );
        }
      }
      cSharpOutput.WriteLine();
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "};" );
    }

    /// <summary>
    /// Writes alias using directives inside the namespace, indented with a literal tab rather than
    /// the context. Duplicates are detected by ModelSpecificQualifiedName, not by alias. A later
    /// uses statement with the same target is therefore dropped even if its Name differs, and the
    /// first alias wins. A blank line is always written, even when no alias was emitted.
    /// </summary>
    private static void WriteInternalUsingSection( TextWriter cSharpOutput, IEnumerable<UsesStatement> usesStatements ) {
      var writtenUsesStatements = new List<string>();
      foreach ( var usesStatement in usesStatements ) {
        if ( !writtenUsesStatements.Contains( usesStatement.QualifiedName.ModelSpecificQualifiedName ) ) {
          cSharpOutput.WriteLine( "\tusing {0} = {1};", usesStatement.QualifiedName.Name, usesStatement.QualifiedName.ModelSpecificQualifiedName );
          writtenUsesStatements.Add( usesStatement.QualifiedName.ModelSpecificQualifiedName );
        }
      }
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// The class header goes one tab deeper than the caller, inside the namespace. The description
    /// comment comes first, then XmlInclude attributes when the entity has derived entities (with a
    /// blank line on each side), then the header line. The doubled braces in the format strings
    /// produce a single literal "{".
    /// </summary>
    private static void WriteClassDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var nodeSourceCodeContext = sourceCodeContext.CreateCopy();
      nodeSourceCodeContext.IncreaseTab();
      WriteEntityDescriptionComment( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
      if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0 ) {
        cSharpOutput.WriteLine();
        WriteIncludeAttributesForAllDerivedTypes( cSharpOutput, nodeSourceCodeContext, entityDeclarationNode );
        cSharpOutput.WriteLine();
      }
      // A batch entity always derives from AsyncBaseEntity and ignores BaseEntityQualifiedName.
      // Every other entity derives from its declared base's model-specific name. Both forms
      // implement IEquatable of the generated type, which the typed Equals from
      // WriteIEquatableImplementation satisfies.
      if ( entityDeclarationNode.RequiresBatchSupport ) {
        cSharpOutput.WriteLine( "".PadLeft( nodeSourceCodeContext.CurrentIndentationAmount ) + "public class {0} : AsyncBaseEntity, IEquatable<{0}> {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( nodeSourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1}, IEquatable<{0}> {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName );
      }
    }

    /// <summary>
    /// Walks the derived-entity tree depth first and writes one XmlInclude attribute per
    /// descendant, at every depth and at the same indentation. The base class therefore names every
    /// type XmlSerializer may meet in its place. For example, A derives to B and B to C, so A gets
    /// XmlInclude(typeof(B)) followed by XmlInclude(typeof(C)).
    /// </summary>
    private static void WriteIncludeAttributesForAllDerivedTypes( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      foreach ( var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlInclude(typeof({0}))]", derivedEntityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName );
        if ( derivedEntityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Count > 0 ) {
          WriteIncludeAttributesForAllDerivedTypes( cSharpOutput, sourceCodeContext, derivedEntityDeclarationNode );
        }
      }
    }

    /// <summary>
    /// Emits the bool constructor for entities that are not direct children. A derived entity
    /// forwards skipInitialization to its base constructor, so base-level fields follow the same
    /// flag. All assignments sit inside if( !skipInitialization ), so passing true skips every one
    /// of them. Wrapper-typed values are assigned through their backing fields, named "_" plus
    /// ToCamelCase of the variable name.
    /// </summary>
    private static void WriteBoolParameterConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode.IsADerivedEntity ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if( !skipInitialization ) {" );

      indentedSourceCodeContext.IncreaseTab();
      foreach ( var securedTextDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new SecuredText();", securedTextDeclarationNode.VariableName.ToCamelCase() );
      }
      foreach ( var aldenorFileDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new ALDENORFile();", aldenorFileDeclarationNode.VariableName.ToCamelCase() );
      }
      foreach ( var currencyVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.CurrencyVariableDeclarationNodes ) {
        // The currency type to construct comes from the node's CSharpDataType. Required and
        // nullable currency variables are therefore handled by the same line.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new {1}();", currencyVariableDeclarationNode.VariableName.ToCamelCase(), currencyVariableDeclarationNode.CSharpDataType );
      }
      foreach ( var nullableDateVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableDateVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new NullableDate();", nullableDateVariableDeclarationNode.VariableName.ToCamelCase() );
      }
      foreach ( var decimalVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DecimalVariableDeclarationNodes ) {
        // Only decimals marked optional get a NullableDecimal instance. Required decimals get no
        // assignment here.
        if ( decimalVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new NullableDecimal();", decimalVariableDeclarationNode.VariableName.ToCamelCase() );
        }
      }
      foreach ( var nullableIntegerVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new NullableInteger();", nullableIntegerVariableDeclarationNode.VariableName.ToCamelCase() );
      }
      // Default values are assigned through the property, without an underscore. The right-hand
      // side is whatever source the initializer node generates for the current indentation.
      foreach ( var defaultValuesVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DefaultValuesVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1};", defaultValuesVariableDeclarationNode.VariableName, defaultValuesVariableDeclarationNode.DefaultValueAssignmentNode.InitializerValueNode.GenerateSource( indentedSourceCodeContext ) );
      }
      // Override properties are set only when there is no data values declaration. This matches
      // WriteEnumerationEntityMapReferences, whose getter returns <Name>Override only in that
      // case; otherwise it calls an Instantiate method and the Override is not read there.
      if ( entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode == null ) {
        foreach ( var enumerationEntityMapNode in entityDeclarationNode.EntityDeclarationBodyNode.EnumerationEntityMapNodes ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Override = new {1}();", enumerationEntityMapNode.CreateInstanceMethodName, enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName );
        }
      }
      // Derived enumeration map overrides are assigned whether or not a data values declaration
      // exists.
      foreach ( var derivedEnumerationEntityMapNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEnumerationEntityMapNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Override = new {1}();", derivedEnumerationEntityMapNode.CreateInstanceMethodName, derivedEnumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName );
      }
      indentedSourceCodeContext.DecreaseTab();

      // The first brace closes the skipInitialization block and the second closes the constructor.
      // A blank line then separates the constructor from the next member.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Emits a one-line constructor that chains to the parent-taking constructor written next,
    /// passing null for the parent. The "{{}}" in the format produces an empty body.
    /// </summary>
    private static void WriteBoolParameterChildConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : this( null, skipInitialization ) {{}}", entityDeclarationNode.EntityQualifiedNameNode.Name );
      cSharpOutput.WriteLine();
    }
    
    /// <summary>
    /// The parameter type is the parent's simple name, and the parameter name is its ToCamelCase
    /// form. The constructor name comes from CurrentEntityName, which GenerateSource sets. Inside
    /// the guarded block, the parent property is assigned first. Wrapper values are then created
    /// through their properties rather than their backing fields, unlike the plain bool
    /// constructor.
    /// </summary>
    private static void WriteParameterizedChildConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var parentEntityTypeName = entityDeclarationNode.ParentEntityQualifiedName.Name;
      var parentEntityVariableName = entityDeclarationNode.ParentEntityQualifiedName.Name.ToCamelCase();

      if ( entityDeclarationNode.IsADerivedEntity ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( {1} {2}, bool skipInitialization ) : base( skipInitialization ) {{", sourceCodeContext.CurrentEntityName, parentEntityTypeName, parentEntityVariableName );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( {1} {2}, bool skipInitialization ) {{", sourceCodeContext.CurrentEntityName, parentEntityTypeName, parentEntityVariableName );
      }

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if( !skipInitialization ) {" );

      indentedSourceCodeContext.IncreaseTab();
      // Assigns the parameter to a property named after the parent type. When this constructor is
      // reached through the bool child constructor, the value is null.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1};", parentEntityTypeName, parentEntityVariableName );
      foreach ( var securedTextDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new SecuredText();", securedTextDeclarationNode.VariableName.ToCamelCase() );
      }
      foreach ( var aldenorFileDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new ALDENORFile();", aldenorFileDeclarationNode.VariableName.ToCamelCase() );
      }
      foreach ( var currencyVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.CurrencyVariableDeclarationNodes ) {
        // Chooses between Currency and NullableCurrency by the declared type name "Currency"
        // rather than by CSharpDataType.
        if ( currencyVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "Currency" ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new Currency();", currencyVariableDeclarationNode.VariableName );
        }
        else {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableCurrency();", currencyVariableDeclarationNode.VariableName );
        }
      }
      foreach ( var nullableDateVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableDateVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableDate();", nullableDateVariableDeclarationNode.VariableName );
      }
      foreach ( var decimalVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DecimalVariableDeclarationNodes ) {
        if ( decimalVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableDecimal();", decimalVariableDeclarationNode.VariableName );
        }
      }
      foreach ( var nullableIntegerVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableInteger();", nullableIntegerVariableDeclarationNode.VariableName );
      }
      foreach ( var defaultValuesVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DefaultValuesVariableDeclarationNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1};", defaultValuesVariableDeclarationNode.VariableName, defaultValuesVariableDeclarationNode.DefaultValueAssignmentNode.InitializerValueNode.GenerateSource( indentedSourceCodeContext ) );
      }
      if ( entityDeclarationNode.EntityDeclarationBodyNode.DataValuesDeclarationNode == null ) {
        foreach ( var enumerationEntityMapNode in entityDeclarationNode.EntityDeclarationBodyNode.EnumerationEntityMapNodes ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Override = new {1}();", enumerationEntityMapNode.CreateInstanceMethodName, enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName );
        }
      }
      foreach ( var derivedEnumerationEntityMapNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEnumerationEntityMapNodes ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Override = new {1}();", derivedEnumerationEntityMapNode.CreateInstanceMethodName, derivedEnumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName );
      }
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Non-cloneable variables are written first, then foreign keys, each through the inherited
    /// WriteClassProperty with the same context. A SecurityGroup also gets a private dictionary,
    /// which UserHasViewElementAuthorization uses as a per-view cache.
    /// </summary>
    private static void WriteClassProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, BaseEntityDeclarationNode entityDeclarationNode ) {
      foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes ) {
        WriteClassProperty( cSharpOutput, sourceCodeContext, variableDeclarationNode, entityDeclarationNode );
      }
      foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes ) {
        WriteClassProperty( cSharpOutput, sourceCodeContext, variableDeclarationNode, entityDeclarationNode );
      }
      if ( entityName == "SecurityGroup" ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private readonly Dictionary<string, List<string>> _authorizedViewElements = new Dictionary<string, List<string>>();" );
      }
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Emits one read-only virtual property per process map. The type is the process-specific
    /// qualified name, and the property name comes from BaseProcessName. Without data values, the
    /// getter returns a new process on every read, so two reads give two distinct objects. With
    /// data values, it calls Instantiate&lt;Name&gt;( &lt;PropertyName&gt; ), taking the property
    /// from the first line of the first value assignment. First() throws InvalidOperationException
    /// if either collection is empty.
    /// </summary>
    private static void WriteProcessMapReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<ProcessMapNode> processMapNodes, DataValuesDeclarationNode dataValuesDeclarationNode ) {
      foreach ( var processMapNode in processMapNodes ) {
        var instantiationValue = String.Empty;
        if ( dataValuesDeclarationNode == null ) {
          instantiationValue = $"new {processMapNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName}()";
        }
        else {
          var propertyName = dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyName;
          instantiationValue = $"Instantiate{processMapNode.BaseProcessName.GetProcessSpecificName()}( {propertyName} )";
        }

        // The attribute pair keeps each mapped process out of XML and JSON serialization, so
        // serializing an entity does not instantiate its processes.
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public virtual {0} {1} {{ get {{ return {2}; }} }}", processMapNode.ProcessQualifiedNameNode.ProcessSpecificQualifiedName, processMapNode.BaseProcessName.GetProcessSpecificName(), instantiationValue );
        cSharpOutput.WriteLine();
      }
    }

    /// <summary>
    /// Emits an override of a process property declared higher up the hierarchy. The property type
    /// uses the root process's namespace, and the getter returns a new instance of the process from
    /// the derived process's namespace. No serialization attributes or blank lines are written
    /// here.
    /// </summary>
    private static void WriteDerivedProcessMapReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<DerivedProcessMapNode> derivedProcessMapNodes ) {
      foreach ( var derivedProcessMapNode in derivedProcessMapNodes ) {
        var instantiationValue = $"new {derivedProcessMapNode.DerivedProcessQualifiedNameNode.ProcessSpecificNamespace}.{derivedProcessMapNode.ProcessQualifiedNameNode.ProcessSpecificName}()";
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override {0}.{1} {1} {{ get {{ return {2}; }} }}", derivedProcessMapNode.RootProcessQualifiedNameNode.ProcessSpecificNamespace, derivedProcessMapNode.BaseProcessName.GetProcessSpecificName(), instantiationValue );
      }
    }

    /// <summary>
    /// Emits, for each enumeration entity map, a public getter plus an internal settable
    /// &lt;Name&gt;Override property of the same type. Without data values, the getter returns the
    /// Override that the constructors assign. With data values, it calls Instantiate&lt;Name&gt;(
    /// &lt;PropertyName&gt; ), using the first value assignment line in the same way as process
    /// maps.
    /// </summary>
    private static void WriteEnumerationEntityMapReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<EnumerationEntityMapNode> enumerationEntityMapNodes, DataValuesDeclarationNode dataValuesDeclarationNode ) {
      foreach ( var enumerationEntityMapNode in enumerationEntityMapNodes ) {
        var instantiationValue = String.Empty;
        if ( dataValuesDeclarationNode == null ) {
          instantiationValue = $"{enumerationEntityMapNode.CreateInstanceMethodName}Override";
        }
        else {
          var propertyName = dataValuesDeclarationNode.DataValuesDeclarationBodyNode.ValueAssignmentDeclarationNodes.First().ValueAssignmentDeclarationBodyNode.ValueAssignmentDeclarationLineNodes.First().PropertyName;
          instantiationValue = $"Instantiate{enumerationEntityMapNode.CreateInstanceMethodName}( {propertyName} )";
        }

        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get {{ return {2}; }} }}", enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName, enumerationEntityMapNode.CreateInstanceMethodName, instantiationValue );

        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal {0} {1}Override {{ get; set; }}", enumerationEntityMapNode.QualifiedNameNode.ModelSpecificQualifiedName, enumerationEntityMapNode.CreateInstanceMethodName );
        cSharpOutput.WriteLine();
      }
    }

    /// <summary>
    /// Foreign-key change types become internal properties through
    /// WriteChangeTypeForeignKeyProperty. Every other change type, list or not, goes to
    /// WriteChangeTypeProperty with the entity's InternalNameOfIdProperty, which is used only for
    /// child entity references.
    /// </summary>
    private static void WriteChangeTypeProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      foreach ( var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes ) {
        if ( changeTypeVariableDeclarationNode.IsAForeignKey ) {
          WriteChangeTypeForeignKeyProperty( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode, entityDeclarationNode );
        }
        else if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration && !changeTypeVariableDeclarationNode.IsAChildListReference ) {
          WriteChangeTypeProperty( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
        }
        else {
          WriteChangeTypeProperty( cSharpOutput, sourceCodeContext, changeTypeVariableDeclarationNode, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
        }
      }
    }

    /// <summary>
    /// For each change-list declaration, emits Queryable&lt;NewPropertyName&gt;, which returns
    /// base.Queryable&lt;VariableName&gt; cast to the new item type. LINQ's Cast is deferred, so an
    /// element of another type fails only when the query is enumerated. The indentation copy is
    /// raised and lowered within each iteration, so every property starts at the same column.
    /// </summary>
    private static void WriteQueryablePropertyForChangeTypeList( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      foreach ( var changeListTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes.Where( changeTypeVariable => changeTypeVariable.IsChangeListItemTypeDeclaration ) ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public IQueryable<{0}> Queryable{1} {{", changeListTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName, changeListTypeVariableDeclarationNode.NewPropertyName );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "get {" );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return base.Queryable{0}.Cast<{1}>();", changeListTypeVariableDeclarationNode.VariableName, changeListTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        cSharpOutput.WriteLine();
      }
    }

    /// <summary>
    /// The generated override returns the entity's internal id property. GenerateSource calls this
    /// only for non-derived entities.
    /// </summary>
    private static void WriteGetPrimaryKeyIdValueMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override int GetPrimaryKeyIdValue() {" );
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0};", entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// A derived entity's Load is declared "new static" to hide the base class's Load with the same
    /// signature. The parameter uses ExternalNameOfIdProperty. The generated method returns null
    /// for id 0 without touching the repository, and otherwise returns
    /// &lt;Entity&gt;Repository.Find( id ).
    /// </summary>
    private static void WriteLoadMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode.IsADerivedEntity ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new static {0} Load( int {1} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static {0} Load( int {1} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
      }

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} == 0 ) {{", entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.Find( {1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Emits the string overload of Load. A null or empty objectId returns null. Any other value is
    /// passed to &lt;Entity&gt;Repository.FindByObjectId. A derived entity again uses "new static".
    /// </summary>
    private static void WriteLoadByObjectIdMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      if ( entityDeclarationNode.IsADerivedEntity ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public new static {0} Load( string objectId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static {0} Load( string objectId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( objectId ) ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.FindByObjectId( objectId );", entityDeclarationNode.EntityQualifiedNameNode.Name );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// LoadIdentityUser takes the identity key: its type is the token's UniqueIdentifierType after
    /// SyntaxReplacer keyword replacement, and its name is the camel-cased entity name plus "Id".
    /// The generated body reaches the &lt;LoadBehavior&gt;Process through a new entity instance,
    /// sets the LoadBehaviorInput, runs StartProcessing, and returns the LoadBehaviorOutput.
    /// </summary>
    private static void WriteLoadIdentityUserMethods( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadIdentityUser( {1} {2}Id ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, SyntaxReplacer.PerformKeywordReplacements( sourceCodeContext.IdentityToken.UniqueIdentifierType ), entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "var process = new {0}().{1}Process;", entityDeclarationNode.EntityQualifiedNameNode.Name, sourceCodeContext.IdentityToken.LoadBehavior );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "process.Inputs.{0} = {1}Id;", sourceCodeContext.IdentityToken.LoadBehaviorInput, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "try {" );
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "process.StartProcessing();" );
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // The generated catch rethrows only when the validation exception contains an error. In that
      // case it logs the process validations through <ProjectName>Logger, then throws an
      // AuthorizationException. An exception without errors is swallowed, and the method goes on
      // to return the process output.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( process.Outputs.Validations );", sourceCodeContext.Project.ProjectName );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.EntityBehavior, \"Processing {0}Process resulted in an error\" );", sourceCodeContext.IdentityToken.LoadBehavior );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return process.Outputs.{0};", sourceCodeContext.IdentityToken.LoadBehaviorOutput );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      // The system variant takes no parameter and sets no inputs. It runs the LoadSystemBehavior
      // process, handles validation exceptions in the same way, and returns
      // LoadSystemBehaviorOutput.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadSystemIdentityUser() {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "var process = new {0}().{1}Process;", entityDeclarationNode.EntityQualifiedNameNode.Name, sourceCodeContext.IdentityToken.LoadSystemBehavior );

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "try {" );
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "process.StartProcessing();" );
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( process.Outputs.Validations );", sourceCodeContext.Project.ProjectName );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.EntityBehavior, \"Processing {0}Process resulted in an error\" );", sourceCodeContext.IdentityToken.LoadBehavior );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return process.Outputs.{0};", sourceCodeContext.IdentityToken.LoadSystemBehaviorOutput );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Emits a static QueryAll that returns &lt;Entity&gt;Repository.QueryAll(). A derived entity
    /// uses "new static" to hide its base class's version.
    /// </summary>
    private static void WriteQueryAllMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity ) {
      if ( isADerivedEntity ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public new static IQueryable<{0}> QueryAll() {{", entityName );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<{0}> QueryAll() {{", entityName );
      }

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll();", entityName );
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Emits Store(ALDENOREventRegistration). Read-only clones never persist, because the whole body
    /// sits inside "if( !IsReadOnlyClone )". Entities that are parents, have no parent, or are
    /// indirect derived children that need no parent id go straight to their repository. Every
    /// other child is stored through its parent.
    /// </summary>
    private static void WriteStoreMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, bool isAParentEntity ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override void Store( ALDENOREventRegistration aldeNorEventRegistration ) {" );

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if( !IsReadOnlyClone ) {" );

      indentedSourceCodeContext.IncreaseTab();
      // Casts the registration parameter to EventRegistration once, so every store call below
      // receives the concrete type. A registration of another type throws InvalidCastException
      // when the generated method runs.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "var eventRegistration = ( EventRegistration ) aldeNorEventRegistration; " );
      // Storing directly through the repository involves no parent store and no Synchronize call.
      if ( isAParentEntity || entityDeclarationNode.ParentEntityQualifiedName == null || ( entityDeclarationNode.IsIndirectDerivedChild && !entityDeclarationNode.RequiresParentId ) ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Store{0}( this, eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
      }
      else {
        // Child list entities get a four-way chain. A known parent id means a direct repository
        // store. A missing parent throws. A clone merges itself into the parent's list. Otherwise
        // a clone is made and merged.
        if ( entityDeclarationNode is ChildEntityListDeclarationNode ) {
          var entityListDeclarationNode = ( ChildEntityListDeclarationNode )entityDeclarationNode;
          // A nonzero parent id means the owning row already exists, so the record is stored
          // directly without touching the parent object.
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 ) {{", entityDeclarationNode.NameOfParentId );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Store{0}( this, eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

          // With parent id 0 and the parent backing field null, there is nothing to attach to, so
          // the generated code throws. For example, parent Order and entity OrderLine give
          // "Relationship owner is missing. Order is required to persist a OrderLine record."
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else if ( {0} == 0 && _{1} == null ) {{", entityDeclarationNode.NameOfParentId, entityDeclarationNode.ParentEntityQualifiedName.Name.ToCamelCase() );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Relationship owner is missing. {0} is required to persist a {1} record.\" );", entityDeclarationNode.ParentEntityQualifiedName.Name, entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

          // When this object is itself a clone, it is merged straight into the parent's list and
          // the parent is stored, without creating another clone.
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else if ( IsAClone ) {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.{1}.Merge( {0}, this );", entityDeclarationNode.ParentEntityQualifiedName.Name, entityListDeclarationNode.ListVariableName );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.Store( eventRegistration );", entityDeclarationNode.ParentEntityQualifiedName.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} clone;", entityDeclarationNode.EntityQualifiedNameNode.Name );
          // The existing clone is refreshed with Update<Entity>() only when not processing
          // reversal events and a clone already exists. Otherwise a new clone is made with
          // CloneInstance.
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( !CloneManager.IsProcessingReversalEvents && HasBeenCloned ) {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "clone = Update{0}();", entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "clone = CloneInstance<{0}>();", entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.{1}.Merge( {0}, clone );", entityDeclarationNode.ParentEntityQualifiedName.Name, entityListDeclarationNode.ListVariableName );
        }
        else {
          // Finds the name of the parent's property that holds this child. It uses the child
          // declaration's own VariableName if it has one. Otherwise, for an indirect derived
          // child, it takes the name from the base declaration node looked up for the parent,
          // which can be null through "?.". If a derived child still has no name, it falls back to
          // GetChildVariableName.
          var variableName = String.Empty;
          if ( entityDeclarationNode is ChildEntityDeclarationNode ) {
            variableName = ( ( ChildEntityDeclarationNode )entityDeclarationNode ).VariableName;
          }
          else if ( entityDeclarationNode.IsIndirectDerivedChild ) {
            variableName = DerivedEntityDetail.GetBaseDeclarationNodeForChild( entityDeclarationNode.FullyQualifiedAscendantNames, entityDeclarationNode.ParentEntityQualifiedName.Name )?.VariableName;
          }
          if ( entityDeclarationNode.IsADerivedChild && variableName.IsEmpty() ) {
            variableName = DerivedEntityDetail.GetChildVariableName( entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.ParentEntityQualifiedName.Name );
          }

          // A clone assigns itself to the parent's property and stores the parent. Otherwise a
          // clone is created or updated as in the list case and assigned to the parent in place of
          // this object.
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( IsAClone ) {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.{1} = this;", entityDeclarationNode.ParentEntityQualifiedName.Name, variableName );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.Store( eventRegistration );", entityDeclarationNode.ParentEntityQualifiedName.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0} clone;", entityDeclarationNode.EntityQualifiedNameNode.Name );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( !CloneManager.IsProcessingReversalEvents && HasBeenCloned ) {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "clone = Update{0}();", entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );
          indentedSourceCodeContext.IncreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "clone = CloneInstance<{0}>();", entityDeclarationNode.EntityQualifiedNameNode.Name );
          indentedSourceCodeContext.DecreaseTab();
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.{1} = clone;", entityDeclarationNode.ParentEntityQualifiedName.Name, variableName );
        }
        // These two lines are shared by both child branches and are written inside their final
        // else block, which the brace below closes. On that path only, the parent is stored and
        // this object is then synchronized from the clone local declared earlier in the same
        // block.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "{0}.Store( eventRegistration );", entityDeclarationNode.ParentEntityQualifiedName.Name );
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "Synchronize{0}( clone );", entityDeclarationNode.EntityQualifiedNameNode.Name );
        indentedSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      // The first brace closes if( !IsReadOnlyClone ) and the second closes the method. The
      // direct-repository branch opened no else block, so it needs no extra brace.
      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// Uses the passed context directly rather than a copy. Every IncreaseTab is paired with a
    /// DecreaseTab, so the caller's indentation is unchanged on return. All three generated methods
    /// pass the group's Id to SecurityGroupRepository.
    /// </summary>
    private static void WriteUserAuthorizationMethods( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public bool UserHasViewAuthorization( string propertyId ) {" );
      sourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return SecurityGroupRepository.UserHasViewAuthorization( Id, propertyId );" );
      sourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public bool UserHasViewBehaviorAuthorization( string propertyId ) {" );
      sourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return SecurityGroupRepository.UserHasViewBehaviorAuthorization( Id, propertyId );" );
      sourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public bool UserHasViewElementAuthorization( string viewId, string viewElementId ) {" );

      sourceCodeContext.IncreaseTab();
      // The generated code caches each view's authorized element list on first use. Later calls
      // for the same viewId read _authorizedViewElements without querying the repository, so
      // changes made afterwards are not seen by that instance.
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( !_authorizedViewElements.ContainsKey( viewId ) ) {" );

      sourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "_authorizedViewElements.Add( viewId, SecurityGroupRepository.FindAuthorizedViewElements( Id, viewId ) );" );
      sourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return _authorizedViewElements[viewId].Contains( viewElementId );" );
      sourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Emits an internal foreign-key property of the node's CSharpDataType, excluded from XML and
    /// JSON serialization. The getter picks one of three sources. A setter is written only when the
    /// entity is not an indirect derived child, so for such entities the property is read-only.
    /// </summary>
    private static void WriteChangeTypeForeignKeyProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, ChangeTypeVariableDeclarationNode changeTypeVariableDeclarationNode, BaseEntityDeclarationNode entityDeclarationNode ) {
      var csharpDataType = changeTypeVariableDeclarationNode.CSharpDataType;

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal {0} {1} {{", csharpDataType, changeTypeVariableDeclarationNode.NewPropertyName );

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "get {" );
      indentedSourceCodeContext.IncreaseTab();
      // For a derived child entity reference, the key is the entity's own internal id.
      if ( changeTypeVariableDeclarationNode.IsADerivedChildEntityReference ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0};", entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
      }
      else if ( entityDeclarationNode.IsIndirectDerivedChild && changeTypeVariableDeclarationNode.IsAParentReferenceForDerivedChild ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return {0}.QueryAll().First( {1} => {1}.{2}Id == {3} ).GetPrimaryKeyIdValue();", changeTypeVariableDeclarationNode.VariableDataTypeQualifiedNameNode.ModelSpecificQualifiedName, changeTypeVariableDeclarationNode.VariableName.ToCamelCase(), entityDeclarationNode.PropertyNameOfChildEntity, entityDeclarationNode.NameOfIdProperty );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return base.{0};", changeTypeVariableDeclarationNode.PropertyName );
      }
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      if ( !entityDeclarationNode.IsIndirectDerivedChild ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "set {" );
        indentedSourceCodeContext.IncreaseTab();
        // For a derived child entity reference, the setter body stays empty, so assigned values
        // are discarded. Otherwise the value is passed to the base property.
        if ( !changeTypeVariableDeclarationNode.IsADerivedChildEntityReference ) {
          cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "base.{0} = value;", changeTypeVariableDeclarationNode.PropertyName );
        }
        indentedSourceCodeContext.DecreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Emits a public property that re-types a base change-type property. Scalars get a private
    /// backing field, a getter that loads history values on demand and then casts the base value,
    /// and a setter that writes to the base. Lists are exposed as List of the new item type, with
    /// the setter delegating to a Replace method.
    /// </summary>
    private static void WriteChangeTypeProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext,
                                                 ChangeTypeVariableDeclarationNode changeTypeVariableDeclarationNode,
                                                 string internalNameOfIdProperty ) {
      var compiledPropertyName = changeTypeVariableDeclarationNode.NewPropertyName.ToCamelCase();
      var csharpDataType = changeTypeVariableDeclarationNode.CSharpDataType;
      if ( !changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private {0} _{1};", csharpDataType, compiledPropertyName );
      }
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
      if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration ) {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName, changeTypeVariableDeclarationNode.NewPropertyName );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", csharpDataType, changeTypeVariableDeclarationNode.NewPropertyName );
      }

      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "get {" );

      indentedSourceCodeContext.IncreaseTab();
      if ( !changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration ) {
        // The history lookup runs only in history mode, only when queries are allowed, and only
        // while the backing field is null or not loaded. Once a value that reports HasBeenLoaded
        // is stored, later reads skip the repository.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( InHistoryMode && ( _{0} == null || !_{0}.HasBeenLoaded ) && RepositoryStatus.QueriesAllowed ) {{", compiledPropertyName );
        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );

        indentedSourceCodeContext.IncreaseTab();
        // The id passed to the history lookup is normally <NewPropertyName>Id. A child entity
        // reference uses the owning entity's internal id property instead.
        var localIdPropertyName = $"{changeTypeVariableDeclarationNode.NewPropertyName}Id";
        if ( changeTypeVariableDeclarationNode.IsAChildEntityReference ) {
          localIdPropertyName = internalNameOfIdProperty;
        }
        // Uses the execution end time of the event registration when LoadedTime is null. For
        // example, entity Account and property Owner give AccountHistory.FindOwnerHistory(
        // OwnerId, EventRegistration.ExecutionEndTime.GetValueOrDefault() ). A null end time
        // becomes its type's default value.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = {1}History.Find{2}History( {3}, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", compiledPropertyName, sourceCodeContext.CurrentEntityName, changeTypeVariableDeclarationNode.NewPropertyName, localIdPropertyName );
        // Writing the loaded value back to the base property makes later reads and the final cast
        // return the historical value.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "base.{0} = _{1};", changeTypeVariableDeclarationNode.PropertyName, compiledPropertyName );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "_{0} = {1}History.Find{2}History( {3}, LoadedTime.GetValueOrDefault() );", compiledPropertyName, sourceCodeContext.CurrentEntityName, changeTypeVariableDeclarationNode.NewPropertyName, localIdPropertyName );
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "base.{0} = _{1};", changeTypeVariableDeclarationNode.PropertyName, compiledPropertyName );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration ) {
        // The list getter casts every item and calls ToList, which builds a new list on each read.
        // Adding to the returned list therefore does not change the stored list. Changes must go
        // through the setter, which calls Replace<NewPropertyName><ItemTypeName>( value ).
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return base.{0}.Cast<{1}>().ToList();", changeTypeVariableDeclarationNode.PropertyName, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return ({0})base.{1};", csharpDataType, changeTypeVariableDeclarationNode.PropertyName );
      }
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "set {" );

      indentedSourceCodeContext.IncreaseTab();
      if ( changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "Replace{0}{1}( value );", changeTypeVariableDeclarationNode.NewPropertyName, changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name );
      }
      else {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "base.{0} = value;", changeTypeVariableDeclarationNode.PropertyName );
      }
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Emits enumeration support only for entities with a data values declaration.
    /// EnumerationSupportWriter receives the access modifier and all three map collections, so its
    /// output can refer to the same processes and enumeration maps written earlier.
    /// </summary>
    private static void WriteEnumerationSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, DataValuesDeclarationNode dataValuesDeclarationNode, string accessModifier, IEnumerable<ProcessMapNode> processMapNodes, IEnumerable<ProcessMapNode> baseProcessMapNodes, IEnumerable<EnumerationEntityMapNode> enumerationEntityMapNodes ) {
      if ( dataValuesDeclarationNode != null ) {
        cSharpOutput.WriteLine();
        cSharpOutput.Write( EnumerationSupportWriter.GenerateSource( sourceCodeContext, dataValuesDeclarationNode, accessModifier, processMapNodes, baseProcessMapNodes, enumerationEntityMapNodes ) );
      }
    }

    /// <summary>
    /// Delegates the XML region to XmlSupportWriter, preceded by a blank line. Lazy loading, clone
    /// and complex query support follow the same pattern. Deletion, reversal and history support
    /// write no leading blank line.
    /// </summary>
    private static void WriteXmlSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode != null ) {
        cSharpOutput.WriteLine();
        cSharpOutput.Write( XmlSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    private static void WriteLazyLoadingSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode != null ) {
        cSharpOutput.WriteLine();
        cSharpOutput.Write( LazyLoadingSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    /// <summary>
    /// DeleteionSupportWriter receives only the context, so the body node serves only as the null
    /// check here.
    /// </summary>
    private static void WriteDeletionSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode ) {
      if ( entityDeclarationBodyNode != null ) {
        cSharpOutput.Write( DeleteionSupportWriter.GenerateSource( sourceCodeContext ) );
      }
    }

    private static void WriteReversalSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode.EntityDeclarationBodyNode != null ) {
        cSharpOutput.Write( ReversalSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    private static void WriteHistorySupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode.EntityDeclarationBodyNode != null ) {
        cSharpOutput.Write( HistorySupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    /// <summary>
    /// Emits two implicit conversions. YesNoQuestion to bool gives false for null and otherwise
    /// Equals( true ), which is true only for the Yes value. So Yes converts to true and every
    /// other value to false. bool to YesNoQuestion maps true to Yes and false to No, so those two
    /// names must resolve inside the generated class.
    /// </summary>
    private static void WriteYesNoQuestionImplicitCastSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Implicit Conversion Support" );
      cSharpOutput.WriteLine();

      cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static implicit operator bool( YesNoQuestion yesNoQuestion ) {" );
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();
      indentedSourceCodeContext.IncreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( yesNoQuestion == null ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return false;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return yesNoQuestion.Equals( true );" );

      indentedSourceCodeContext.DecreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public static implicit operator YesNoQuestion( bool booleanValue ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( booleanValue ) {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return Yes;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return No;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
    }

    /// <summary>
    /// Emits both Equals overloads. The ALDENOREntity override accepts only instances of this generated
    /// type and returns false for any other type or for null. The typed overload checks reference
    /// identity first, then either Id or the parent id depending on the entity kind, and finally
    /// ObjectId.
    /// </summary>
    private static void WriteIEquatableImplementation( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, BaseEntityDeclarationNode entityDeclarationNode ) {
      // Returns with the indentation it started with, because every IncreaseTab below is matched
      // by a DecreaseTab before the #endregion.
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#region IEquatable Implementation" );
      cSharpOutput.WriteLine();

      // Equals( bool ) returns true only when booleanValue is true and this equals Yes. Equals(
      // false ) is therefore always false, whatever the value.
      if ( entityName == "YesNoQuestion" ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public bool Equals( bool booleanValue ) {" );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( booleanValue && Equals( Yes ) ) {" );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return true;" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return false;" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        cSharpOutput.WriteLine();
      }
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public override bool Equals( ALDENOREntity other ) {" );

      indentedSourceCodeContext.IncreaseTab();
      // The type test also covers null, since "null is T" is false, so the cast below never
      // receives null.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( other is {0} ) {{", entityName );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return Equals( ( {0} )other );", entityName );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "else {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return false;", entityName );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();

      // The typed parameter is named "other" plus the entity name, for example otherInvoice for
      // Invoice.
      var otherEntityName = String.Format( "other{0}", entityName );

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public bool Equals( {0} {1} ) {{", entityName, otherEntityName );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( this, {0} ) ) {{", otherEntityName );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return true;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      // Records whether a key guard block ("if ( key != 0 || other.key != 0 ) {") was opened. That
      // block's closing "return false;" and brace must be written only in that case, or the braces
      // of the generated method would not balance.
      var keyGuardOpened = true;
      // Id is the key for entities that need no parent id and are either not children or have a
      // child entity reference.
      if ( !entityDeclarationNode.RequiresParentId && ( !entityDeclarationNode.IsAChildEntity || DerivedEntityDetail.HasAChildEntityReference( entityDeclarationNode.EntityQualifiedNameNode.Name ) ) ) {
        // When either Id is nonzero, Id decides: equal Ids return true, and unequal Ids reach the
        // guard's "return false". For example, Ids 5 and 7 give false. Only when both Ids are 0,
        // as for unsaved entities, does the comparison fall through to ObjectId.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( Id != 0 || {0}.Id != 0 ) {{", otherEntityName );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( Id == {0}.Id ) {{", otherEntityName );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return true;" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      else if ( entityDeclarationNode.RequiresParentId || ( entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.IsADerivedEntity && !DerivedEntityDetail.HasAChildEntityReference( entityDeclarationNode.EntityQualifiedNameNode.Name ) ) ) {
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 || {1}.{0} != 0 ) {{", entityDeclarationNode.NameOfParentId, otherEntityName );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} == {1}.{0} ) {{", entityDeclarationNode.NameOfParentId, otherEntityName );

        indentedSourceCodeContext.IncreaseTab();
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return true;" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }
      else {
        // Entities matching neither rule compare by ObjectId alone.
        keyGuardOpened = false;
      }
      if ( keyGuardOpened ) {
        // Closes the key guard. Inside it, any key mismatch returns false without consulting
        // ObjectId.
        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return false;" );
        indentedSourceCodeContext.DecreaseTab();

        cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      }

      // The last comparison uses ObjectId, reached when both keys are 0 or no key rule applies.
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "if ( ObjectId == {0}.ObjectId ) {{", otherEntityName );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return true;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return false;" );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );

      cSharpOutput.WriteLine();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
      cSharpOutput.WriteLine();
    }

    /// <summary>
    /// GetTypeName returns the entity's model-specific qualified name as a string literal, fixed
    /// when the source is generated.
    /// </summary>
    private static void WriteGetTypeNameMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      var indentedSourceCodeContext = sourceCodeContext.CreateCopy();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "public override string GetTypeName() {" );

      indentedSourceCodeContext.IncreaseTab();
      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "return \"{0}\";", entityDeclarationNode.EntityQualifiedNameNode.ModelSpecificQualifiedName );
      indentedSourceCodeContext.DecreaseTab();

      cSharpOutput.WriteLine( "".PadLeft( indentedSourceCodeContext.CurrentIndentationAmount ) + "}" );
      cSharpOutput.WriteLine();
    }

    private static void WriteCloneSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode != null ) {
        cSharpOutput.WriteLine();
        cSharpOutput.Write( CloneSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    private static void WriteComplexQuerySupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      if ( entityDeclarationNode != null ) {
        cSharpOutput.WriteLine();
        cSharpOutput.Write( ComplexQuerySupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
      }
    }

    /// <summary>
    /// BatchSupportWriter receives only the entity's simple name. GenerateSource calls this only
    /// when RequiresBatchSupport is set, the same condition that makes the class derive from
    /// AsyncBaseEntity.
    /// </summary>
    private static void WriteBatchSupport( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
      cSharpOutput.Write( BatchSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name ) );
    }
  }
}
