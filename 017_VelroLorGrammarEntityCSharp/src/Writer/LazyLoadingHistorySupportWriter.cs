/*
 * Emits C# source text for a "Lazy Loading Support" region that is placed inside a generated
 * entity class. GenerateSource collects the text in a StringWriter and hands it to
 * WriteLazyLoadingSupport. That method writes the opening region marker first and the closing
 * marker last. Between them it writes a history backing field and a lazily loaded history property
 * for derived entities, then one property for each ALDENORFile and SecuredText declaration in the
 * entity body. Every emitted line is prefixed with spaces equal to the context's current
 * indentation, and the nested writers change tabs only on the object returned by CreateCopy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class LazyLoadingHistorySupportWriter
    {
        /// <summary>
        /// Returns the whole region as one string, or just the two region markers with blank lines
        /// when the entity is not derived and declares no file or secured-text variables.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var source = new StringWriter();

            WriteLazyLoadingSupport( source, sourceCodeContext, entityDeclarationNode );

            return source.ToString();
        }

        /// <summary>
        /// The steps run in a fixed order, so the region markers bracket everything else and the
        /// base-entity field comes before the property that reads it.
        /// </summary>
        private static void WriteLazyLoadingSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            WriteOpenRegion( cSharpOutput, sourceCodeContext );

            if( entityDeclarationNode.IsADerivedEntity ) {
                WriteInternalMemberForBaseEntity( cSharpOutput, sourceCodeContext, entityDeclarationNode );
                WritePropertyForBaseEntity( cSharpOutput, sourceCodeContext, entityDeclarationNode );
            }
            WriteALDENORFileProperties( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes );
            WriteSecuredTextProperties( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes );

            WriteCloseRegion( cSharpOutput, sourceCodeContext );
        }

        private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            // "".PadLeft(n) produces n spaces, so an indentation of 8 puts eight spaces before
            // "#region".
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Lazy Loading Support" );
            cSharpOutput.WriteLine();
        }


        private static void WriteInternalMemberForBaseEntity( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {

            // The method writes nothing when the entity is not derived, even if it is called
            // without the caller's own check.
            if( entityDeclarationNode.IsADerivedEntity ) {
                // For a base entity named Person, the field's type is PersonHistory and its name
                // is an underscore followed by the camel-cased type name.
                var baseEntityHistoryName = entityDeclarationNode.BaseEntityQualifiedName.Name + "History";
                var baseEntityMemberName = "_" + baseEntityHistoryName.ToCamelCase();

                // WriteLine with arguments uses composite formatting, so {0} and {1} are replaced
                // by the type and field names.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private {0} {1};", baseEntityHistoryName, baseEntityMemberName );
                cSharpOutput.WriteLine();
            }
        }

        private static void WritePropertyForBaseEntity( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // Tab changes below are applied to this copy, and the lines that write the #region and
            // #endregion markers use the passed-in context's indentation.
            var scc = sourceCodeContext.CreateCopy();

            var baseEntityName = entityDeclarationNode.BaseEntityQualifiedName.Name;
            var baseEntityMemberName = "_" + entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase() + "History";

            // The emitted attributes keep the lazily loaded property out of XML and JSON
            // serialization.
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // Doubled braces are format escapes for a literal "{". For base entity Person this
            // emits "public PersonHistory PersonHistory {".
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public {0}History {0}History {{", baseEntityName);
            scc.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "get {");
            scc.IncreaseTab();
            // The generated getter loads only when Id is non-zero, the backing field is still null
            // and RepositoryStatus.QueriesAllowed is true. A loaded value stays in the field, so
            // later reads skip the load. With Id 0 the getter returns whatever the field holds.
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if( Id != 0 && {0} == null && RepositoryStatus.QueriesAllowed ) {{", baseEntityMemberName );
            scc.IncreaseTab();
            // The load passes the entity's own Id and Version, so the history object that is
            // fetched is tied to this entity's current version.
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0} = {1}History.LoadVersion( Id, Version );", baseEntityMemberName, baseEntityName );
            scc.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "return {0};", baseEntityMemberName );
            scc.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
            // Each IncreaseTab is paired with a DecreaseTab, so every closing brace lines up with
            // the line that opened its block. After this call the copy is back at its starting
            // level.
            scc.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteALDENORFileProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> aldeNorFileVariableDeclarationNodes )
        {
            // One copy serves every iteration. This works because each property's increases and
            // decreases balance, so every property starts at the same indentation.
            var scc = sourceCodeContext.CreateCopy();

            // An empty list emits nothing. Each entry produces a private field named with an
            // underscore plus the camel-cased variable name, and a public property that uses the
            // variable name unchanged.
            foreach( var aldenorFileVariableDeclarationNode in aldeNorFileVariableDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "private ALDENORFile {0};", "_" + aldenorFileVariableDeclarationNode.VariableName.ToCamelCase() );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public ALDENORFile {0} {{", aldenorFileVariableDeclarationNode.VariableName );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "get {" );
                scc.IncreaseTab();
                // The emitted getter has no loading logic and returns the backing field as it is,
                // which stays null until the setter first runs.
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "return {0};", "_" + aldenorFileVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "set {" );
                scc.IncreaseTab();
                // A null assignment to a file property is replaced by an empty ALDENORFile, so
                // after any set the generated getter never returns null for that property.
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0} = new ALDENORFile();", "_" + aldenorFileVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else {" );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0} = value;", "_" + aldenorFileVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine();
            }
        }
        private static void WriteSecuredTextProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> securedTextDeclarationNodes )
        {
            // This follows the same layout as the file properties, with SecuredText as the field
            // and property type.
            var scc = sourceCodeContext.CreateCopy();

            foreach( var securedTextVariableDeclarationNode in securedTextDeclarationNodes ) {
                // For a variable named Secret this emits a private SecuredText field whose name is
                // an underscore followed by the camel-cased variable name.
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "private SecuredText {0};", "_" + securedTextVariableDeclarationNode.VariableName.ToCamelCase() );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public SecuredText {0} {{", securedTextVariableDeclarationNode.VariableName );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "get {" );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "return {0};", "_" + securedTextVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "set {" );
                scc.IncreaseTab();
                // Unlike the file setter, a null assignment here leaves the backing field null, so
                // the getter can return null after a set.
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if( ReferenceEquals( value, null ) ) {" );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0} = null;", "_" + securedTextVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else {" );
                scc.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "{0} = value;", "_" + securedTextVariableDeclarationNode.VariableName.ToCamelCase() );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
                scc.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
            }
        }

        private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            // This uses the same unmodified context as WriteOpenRegion, so #endregion gets the
            // same indentation as #region.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            cSharpOutput.WriteLine();
        }
    }
}
