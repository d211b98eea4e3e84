/*
 * Writes pieces of a generated C# model class to a TextWriter: using directives, the namespace
 * header, a default constructor, one property per declared variable, clone support and the closing
 * braces. Every method is protected and static, and each writes one section, so the caller decides
 * the order: usings, then namespace, then the class members, then the class and namespace closing
 * braces. Indentation comes from the shared SourceCodeContext. The methods that change its tab
 * level undo each change before they return. WriteClassClosingBrace indents through a copy, so it
 * leaves the caller's level as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    public class BaseModelWriter
    {
        /// <summary>
        /// Writes fixed framework and VelroLor usings, then an #if/#elif block that picks the JSON
        /// serialization namespace for the target framework, then usings that depend on the project
        /// and the entity. The tab increase and decrease around the conditional lines cancel out.
        /// </summary>
        protected static void WriteUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityNamespace, string entityName )
        {
            cSharpOutput.WriteLine( "using System;" );
            cSharpOutput.WriteLine( "using System.Collections.Generic;" );
            cSharpOutput.WriteLine( "using System.Data.SqlClient;" );
            cSharpOutput.WriteLine( "using System.Linq;" );
            cSharpOutput.WriteLine( "using System.Xml;" );
            cSharpOutput.WriteLine( "using System.Xml.Serialization;" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "using VelroLor.Core.Model;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Common.Model;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.CustomException;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Utility;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Repository;" );
            cSharpOutput.WriteLine( "using VelroLor.Data;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Event;" );
            cSharpOutput.WriteLine( "#if NET472" );
            sourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "using Newtonsoft.Json;" );
            sourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "#elif NET5_0" );
            sourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "using System.Text.Json.Serialization;" );
            sourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "#endif" );
            cSharpOutput.WriteLine();

            // Seeded with the two core namespaces so that no "{namespace}.Model" using is written
            // for them. It also removes duplicates: provided names in namespaces A, A and
            // VelroLor.Core give a single "using A.Model;".
            List<string> uniqueNamespaceReferences = new List<string> { "VelroLor.Core", "VelroLor.Core.Common" };

            foreach ( var item in sourceCodeContext.Project.RenravelProvidedQualifiedNames )
            {
                if ( !uniqueNamespaceReferences.Contains( item.Namespace ) )
                {
                    cSharpOutput.WriteLine( "using {0}.Model;", item.Namespace );
                    uniqueNamespaceReferences.Add( item.Namespace );
                }
            }

            // The project's own Model using is skipped when a provided name already brought in
            // that namespace, so the directive is never written twice.
            if ( !uniqueNamespaceReferences.Contains( sourceCodeContext.Project.ProjectName ) )
            {
                cSharpOutput.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            }

            // These three project namespaces are imported for every entity, with no duplicate
            // check.
            cSharpOutput.WriteLine( "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );

            // An entity declared outside the project namespace also needs its own Repository
            // namespace, which is written after a blank line.
            if ( sourceCodeContext.Project.ProjectName != entityNamespace )
            {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "using {0}.Repository;", entityNamespace );
            }

            // Only an entity named exactly "AsyncWorker" imports the project's Factory namespace.
            if ( entityName == "AsyncWorker" )
                cSharpOutput.WriteLine( "using {0}.Factory;", sourceCodeContext.Project.ProjectName );

            cSharpOutput.WriteLine();
        }

        protected static void WriteNamespace( TextWriter cSharpOutput, string entityNameSpace )
        {
            // Doubled braces are format escapes and print as a single "{".
            // WriteNamespaceClosingBrace writes the matching brace.
            cSharpOutput.WriteLine( "namespace {0}.Model {{", entityNameSpace );
        }

        protected static void WriteDefaultConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            // The generated parameterless constructor chains to an overload with false as its
            // argument, so the generated class needs a constructor that takes a bool.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() : this( false ) {{}}", entityName );
            cSharpOutput.WriteLine();
        }

        protected static void WriteClassProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, VariableDeclarationNode variableDeclarationNode, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // Child entity references, the ObjectId member and members typed ALDENORFile or
            // SecuredText never get a property from this method.
            if ( (variableDeclarationNode.IsAChildEntityReference == false) && (variableDeclarationNode.VariableName != "ObjectId") && (variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "ALDENORFile") && (variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name != "SecuredText") )
            {
                string cSharpDataType = variableDeclarationNode.CSharpDataType;

                // A variable with a NameOfParentId gets a plain auto-property named by that id
                // instead of PropertyName, and the method returns at once.
                if ( variableDeclarationNode.NameOfParentId.IsNotEmpty() )
                {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", cSharpDataType, variableDeclarationNode.NameOfParentId );
                    return;
                }
                else if ( cSharpDataType == "Sequence" )
                {
                    // The backing field is an underscore plus the ToCamelCase form of
                    // PropertyName. It stays null until the generated getter first runs.
                    string propertyName = variableDeclarationNode.PropertyName.ToCamelCase();

                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private Sequence _{0};", propertyName );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Sequence {0} {{", variableDeclarationNode.PropertyName );
                    // There are four tab increases and four matching decreases in this branch. If
                    // any of them is removed, every later line written with this context is
                    // indented wrongly.
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {" );
                    sourceCodeContext.IncreaseTab();
                    // The generated getter creates the Sequence lazily, keyed by the entity's
                    // fully qualified name. It saves RepositoryStatus.QueriesAllowed, allows
                    // queries while the Sequence is built, then restores the saved value.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( _{0} == null ) {{", propertyName );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesAllowed();" );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "_{0} = new Sequence( \"{1}\" );", propertyName, entityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return _{0};", propertyName );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {" );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", propertyName );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    cSharpOutput.WriteLine();
                    return;
                }
                else
                {
                    // Every other included type becomes an auto-property named PropertyName, with
                    // no blank line after it.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", cSharpDataType, variableDeclarationNode.PropertyName );
                }
            }
        }

        protected static void WriteNullableSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> cloneableDataTypeVariableDeclarationNodes )
        {
            // With an empty list nothing is written. Otherwise the PropertyCloneSupportWriter
            // source is appended as it is, using Write rather than WriteLine.
            if ( cloneableDataTypeVariableDeclarationNodes.Any() == true )
            {
                cSharpOutput.Write( PropertyCloneSupportWriter.GenerateSource( sourceCodeContext, cloneableDataTypeVariableDeclarationNodes ) );
            }
        }

        protected static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            // Indents through a one-tab-deeper copy, so the brace sits one level past the current
            // indentation and the caller's context keeps its level.
            SourceCodeContext tabbedSourceCodeContext = sourceCodeContext.CreateCopy();
            tabbedSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( tabbedSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        protected static void WriteNamespaceClosingBrace( TextWriter cSharpOutput )
        {
            // Written with no indentation, closing the namespace block opened by WriteNamespace.
            cSharpOutput.WriteLine( "}" );
        }
    }
}
