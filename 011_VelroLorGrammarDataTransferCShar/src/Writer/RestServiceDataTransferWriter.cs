/*
 * Generates the C# source for one REST service data transfer class from a parsed declaration node
 * and saves it as a .cs file under the output path. OutputClass works out the destination path,
 * builds the whole text in a StringWriter through GenerateSource, and passes both to FileWriter.
 * GenerateSource calls the Write helpers in a fixed order: using directives, namespace, class
 * header, properties, constructors, XML loading helpers, then closing braces. The helpers share
 * one SourceCodeContext and one writer, and prefix each line with spaces from the context's
 * indentation amount, so the tab increases and decreases around the calls decide how the output
 * nests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer
{
    #region Class: RestServiceDataTransferWriter

    /// <summary>
    /// Holds only static members, so callers use OutputClass directly and never create an instance;
    /// the protected WriteDefaultConstructor can also be called from derived writers.
    /// </summary>
    public class RestServiceDataTransferWriter : DataTransferBaseWriter
    {
        #region public methods
            
        /// <summary>
        /// Entry point for one declaration: the path is computed before the source is generated,
        /// and nothing is written to disk until the full text has been built in memory.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            string outputFilePath  = PopulateOutputFilePath( sourceCodeContext, dataTransferDeclarationNodeBase );
            string source          = GenerateSource( sourceCodeContext, dataTransferDeclarationNodeBase );
            // FileWriter receives the finished text in a single call.
            FileWriter.Write( outputFilePath, source );
        }
            
        #endregion

        #region protected methods
            
        /// <summary>
        /// Emits a parameterless constructor that chains to the parameterized constructor written
        /// by WriteConstructor, passing false for skipInitialization. As a result, default
        /// construction of the generated class always runs its initialization block, if one exists.
        /// </summary>
        protected static void WriteDefaultConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The doubled braces in the format string produce a literal empty body; for a class
            // named Customer the line reads public Customer() : this( false ) {}.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() : this( false ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            stringWriter.WriteLine();    
        }
            
        #endregion

        #region private methods

        /// <summary>
        /// PopulateOutputFilePath will populate the file path of the file being generated
        /// </summary>
        /// <param name="sourceCodeContext">        SourceCodeContext being generated</param>
        /// <returns>string - file path of the file being generated</returns>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The path is built with hard-coded backslash separators. For example, OutputPath
            // C:\Out, library Lib, owner Acct and name Customer give
            // C:\Out\Library\Lib\RestServiceReference\Acct\DataTransfer\Customer.cs.
            string outputFilePath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath);
            // The library segment depends on the build's IsImplementation flag, so the same
            // declaration can land in a different folder depending on the build.
            string libraryName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath        = string.Format( "{0}\\{1}", outputFilePath, libraryName );
            outputFilePath        = string.Format( "{0}\\RestServiceReference", outputFilePath );
            outputFilePath        = string.Format( "{0}\\{1}", outputFilePath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.OwnerName );
            // The file name is the unqualified class name plus .cs, so two declarations with the
            // same owner and name map to the same file.
            outputFilePath        = string.Format( "{0}\\DataTransfer\\{1}.cs", outputFilePath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name ); 
            return outputFilePath;
        }

        /// <summary>
        /// GenerateSource will generate the source of the data transfer class
        /// </summary>
        /// <param name="sourceCodeContext">   SourceCodeContext being generated</param>
        /// <returns>string - source code of the data transfer class</returns>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // All generated text accumulates in this writer and is returned as one string at the
            // end.
            StringWriter    stringWriter    = new StringWriter();
            // Works on a copy of the context so that the two IncreaseTab calls below do not change
            // the indentation of the caller's context.
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();            
            // The using directives are written at the starting indentation, before the namespace
            // opens.
            WriteUsingSection( sourceCodeContextCopy, stringWriter );
            WriteNamespace( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            // Everything after the namespace line is indented one level inside it, including the
            // declaration's own uses statements.
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.Write(dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateUsesStatmentsSource( sourceCodeContextCopy ));
            stringWriter.WriteLine();
            WriteClassDefinition( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            // The second increase puts the process maps, properties, constructors and XML helpers
            // at class-member depth.
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.Write(dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateProcessMapsSource( sourceCodeContextCopy ));
            WriteVariableDeclarations( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase.DataTransferBodyNode );
            // Must stay paired with WriteConstructor: the default constructor written here calls
            // the parameterized constructor that WriteConstructor produces.
            WriteDefaultConstructor( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            WriteConstructor( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            WriteXmlSupport( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );

            // The identity loader method is generated only for the declaration whose fully
            // qualified name exactly matches the identity token's name, using an ordinal,
            // case-sensitive string comparison.
            if( sourceCodeContext.IdentityToken.QualifiedName.FullyQualifiedName == dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.FullyQualifiedName )
            {
                WriteLoadIdentityUserMethod( stringWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );
            }

            // Closing order matters: each decrease steps back one level before its brace, so the
            // first brace closes the class and the second closes the namespace.
            sourceCodeContextCopy.DecreaseTab();
            WriteCloseBracket( sourceCodeContextCopy, stringWriter );
            sourceCodeContextCopy.DecreaseTab();
            WriteCloseBracket( sourceCodeContextCopy, stringWriter );
            return stringWriter.ToString();
        }

        /// <summary>
        /// WriteUsingSection will write the using section
        /// </summary>
        /// <param name="sourceCodeContext"> SourceCodeContext being generated</param>
        /// <param name="stringWriter">       StringWriter to write using section to</param>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
        {
            // Each directive is padded to the current indentation, which is the starting level of
            // the copied context.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Xml;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Xml.Serialization;" );                        
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Text.Json.Serialization;" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.CustomException;" );
            // The last four directives are derived from the project name, so the generated file
            // references the RestServiceReference, CustomException, Model and Utility namespaces
            // of the project being built.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.RestServiceReference;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
            // A blank line separates the using block from the namespace declaration.
            stringWriter.WriteLine();
        }

        /// <summary>
        /// WriteNamespace will write the namespace declaration
        /// </summary>
        /// <param name="sourceCodeContext"> SourceCodeContext to write to</param>
        /// <param name="stringWriter">       StringWriter to write namespace to</param>
        private static void WriteNamespace(SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase)
        {
            // The doubled brace writes a literal opening brace; it stays open until the final
            // WriteCloseBracket in GenerateSource.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "namespace {0} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.DataTransferSpecificNamespace );
        }

        /// <summary>
        /// WriteClassDefinition will write the class definition
        /// </summary>
        /// <param name="sourceCodeContext">    SourceCodeContext to write class definition for</param>
        /// <param name="stringWriter">      StringWriter to write class definition to</param>
        private static void WriteClassDefinition( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Data Transfer class for {0}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The header's opening brace stays open until the first WriteCloseBracket in
            // GenerateSource.
            if (dataTransferDeclarationNodeBase.IsDerived)
            {
                // A derived class inherits from its declared base type. Only root classes derive
                // from ALDENORSerializer, which the generated RestoreFromXmlNode relies on for
                // DeserializeFromXml.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public class {0} : {1} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name, dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name);
            }
            else
            {
                // A root class names its serializer base directly, and it needs no base-class name
                // from the declaration.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public class {0} : ALDENORSerializer {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name);
            }
        }

        /// <summary>
        /// Write VariableDeclarations will write the variable declarations
        /// </summary>
        /// <param name="sourceCodeContext">        SourceCodeContext to write variable declaration for</param>
        /// <param name="stringWriter">          StringWriter to write variable declaration to</param>
        /// <param name="dataTransferBodyNode"> DataTransferBodyNode that contains declarations which need to be written</param>
        private static void WriteVariableDeclarations( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferBodyNode dataTransferBodyNode )
        {
            // Scalar properties are written first and list properties after them, so in the
            // generated class all list properties follow all scalar ones.
            foreach( VariableDeclarationNode variableDeclarationNode in dataTransferBodyNode.VariableDeclarationNodes )
            {
                WriteVariableDeclaration( sourceCodeContext, stringWriter, variableDeclarationNode );                                
            }
            // WriteGenericListDeclaration adds no blank line after each property, so consecutive
            // list properties appear without spacing between them.
            foreach( GenericListDeclarationNode genericListDeclarationNode in dataTransferBodyNode.GenericListDeclarationNodes )
            {
                WriteGenericListDeclaration( sourceCodeContext, stringWriter, genericListDeclarationNode );                
            }
            // This single blank line separates the property block from the constructors that
            // follow.
            stringWriter.WriteLine();
        }

        /// <summary>
        /// WriteVariableDeclaration will write a variable declaration
        /// </summary>
        /// <param name="sourceCodeContext">  SourceCodeContext to write declaration for</param>
        /// <param name="stringWriter">    StringWriter to write declaration to</param>
        /// <param name="variableDeclarationNode">VariableDeclarationNode that is to be written</param>
        private static void WriteVariableDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, VariableDeclarationNode variableDeclarationNode )
        {
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", variableDeclarationNode.VariableName ); 
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The JSON name comes from the mapped variable name, not the C# property name, so
            // serialized keys follow the mapping source even when the property is renamed.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonPropertyName( \"{0}\" )]", variableDeclarationNode.MapToVariableName );
            // Any converter attribute must go between JsonPropertyName and the property line so
            // that it applies to the same property.
            WriteConverter(sourceCodeContext, stringWriter, variableDeclarationNode.VariableType, variableDeclarationNode.MapToVariableType.Name);
            // The declaration is built before keyword replacement, and the replaced text is what
            // gets written. The doubled braces produce the literal { get; set; } accessor block.
            string declaration = string.Format( "public {0} {1} {{ get; set; }}", variableDeclarationNode.VariableType, variableDeclarationNode.VariableName );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + SyntaxReplacer.PerformKeywordReplacements( declaration ) );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// WriteGenericListDeclaration will write a generic list declaration
        /// </summary>
        /// <param name="sourceCodeContext">       SourceCodeContext to write declaration for</param>
        /// <param name="stringWriter">         StringWriter to write declaration to</param>
        private static void WriteGenericListDeclaration(SourceCodeContext sourceCodeContext, StringWriter stringWriter, GenericListDeclarationNode genericListDeclarationNode)
        {
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName ); 
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // Same pattern as the scalar case, except that the element type names from the list's
            // type nodes are used both for the converter check and for the List<> element type.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonPropertyName( \"{0}\" )]", genericListDeclarationNode.MapToVariableName );
            WriteConverter(sourceCodeContext, stringWriter, genericListDeclarationNode.GenericListTypeNode.VariableType.Name, genericListDeclarationNode.MapToGenericListTypeNode.VariableType.Name);
            // For element type Order and variable Orders, the text before replacement is public
            // List<Order> Orders { get; set; }.
            string declaration = string.Format( "public List<{0}> {1} {{ get; set; }}", genericListDeclarationNode.GenericListTypeNode.VariableType.Name, genericListDeclarationNode.VariableName );
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + SyntaxReplacer.PerformKeywordReplacements( declaration ) );         
        }

        /// <summary>
        /// WriteConverter will write a conversion if necessary for large currency values 
        /// </summary>
        /// <param name="sourceCodeContext">       SourceCodeContext to write declaration for</param>
        /// <param name="stringWriter">         StringWriter to write declaration to</param>
        /// <param name="variableType">type of the variable in the library</param>
        /// <param name="mapToVariableType">type of the variable in the database</param>        
        private static void WriteConverter(SourceCodeContext sourceCodeContext, StringWriter stringWriter, string variableType, string mapToVariableType)
        {
            // Adds a converter only when the library type is Currency and the mapped type is
            // neither Currency nor Currency?. Traced: Currency mapped to decimal writes
            // CurrencyJsonConverter, while Currency mapped to Currency? writes nothing.
            if (variableType == "Currency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?")
            {
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonConverter( typeof( CurrencyJsonConverter ) )]");
            }
            
            // The nullable case follows the same rule: NullableCurrency mapped to decimal? writes
            // NullableCurrencyJsonConverter. A variableType cannot equal both strings, so at most
            // one attribute is written, and any other type gets none.
            if (variableType == "NullableCurrency" && mapToVariableType != "Currency" && mapToVariableType != "Currency?")
            {
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[JsonConverter( typeof( NullableCurrencyJsonConverter ) )]");
            }
        }

        /// <summary>
        /// WriteConstructor will write the constructor for the class to a stream.
        /// </summary>
        /// <param name="stringWriter">        StringWriter to write constructor to</param>
        private static void WriteConstructor(SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase)
        {
            // The initializer lines are collected in a separate writer before the constructor
            // header is written, because the kind of constructor depends on whether any
            // initializers exist.
            SourceCodeContext childSourceCodeContext = sourceCodeContext.CreateCopy();
            StringWriter initializeVariablesWriter = new StringWriter();
            // The initializers are indented two levels deeper than the class members: one level
            // for the constructor body and one for the if block inside it.
            childSourceCodeContext.IncreaseTab();
            childSourceCodeContext.IncreaseTab();
            // Only scalar variable declarations are checked; list properties are never initialized
            // here.
            foreach( VariableDeclarationNode variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                var variableType = SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableType);
                // The check runs on the type after keyword replacement, so only types whose
                // replaced name starts with Null receive an instance. For example, type
                // NullableCurrency and name Amount produce Amount = new NullableCurrency();.
                if (variableType.StartsWith("Null"))
                {
                    initializeVariablesWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableName, variableType );
                }
            }
            // Returning to member depth before writing the header keeps the summary and the
            // constructor line aligned with the other members.
            childSourceCodeContext.DecreaseTab();
            childSourceCodeContext.DecreaseTab();
            var variablesIntialization = initializeVariablesWriter.ToString();

            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized constructor" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );


            // With no initializers, an empty-bodied constructor is written and the
            // skipInitialization flag is ignored, apart from being forwarded to the base class by
            // a derived class.
            if( variablesIntialization.IsEmpty() )
            {
                if (dataTransferDeclarationNodeBase.IsDerived)
                {
                    // A derived class forwards skipInitialization to its base, so a base class can
                    // honor the same flag for its own initialization.
                    stringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name);
                }
                else
                {
                    stringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "public {0}( bool skipInitialization ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name);
                }
            }
            else
            {
                if (dataTransferDeclarationNodeBase.IsDerived)
                {
                    stringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name);
                }
                else
                {
                    stringWriter.WriteLine("".PadLeft(childSourceCodeContext.CurrentIndentationAmount) + "public {0}( bool skipInitialization ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name);
                }
                // One extra level for the if line. The collected initializer text already carries
                // its own deeper indentation, so it is written unchanged.
                childSourceCodeContext.IncreaseTab();
                // The generated body allocates the Null-prefixed members only when
                // skipInitialization is false, which is the case the default constructor uses.
                stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "if( !skipInitialization ) {" );
                stringWriter.Write( variablesIntialization );
                stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
                // Stepping back before the last brace aligns the constructor's closing brace with
                // its header.
                childSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
            stringWriter.WriteLine();
        }

        /// <summary>
        /// WriteXmlSupport write the Xml support methods
        /// </summary>
        /// <param name="sourceCodeContext"> SourceCodeContext to write support methods for</param>
        /// <param name="stringWriter">       StringWriter to write support methods to</param>
        private static void WriteXmlSupport(SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase)        
        {
            // A private copy of the context lets this method step its indentation in and out
            // freely. Every increase below is matched by a decrease, so the copy ends at the level
            // it started.
            SourceCodeContext childSourceCodeContext = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "#region Xml Support" );
            stringWriter.WriteLine();

            // The generated LoadFromXmlNode returns null for a null node or one with no children.
            // Otherwise it reads only the first child, so any further children are ignored.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null || xmlNode.ChildNodes.Count == 0 ) {" );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( xmlNode.FirstChild );" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // The generated LoadListFromXmlNode returns an empty list for a null node, not null,
            // and adds one entry per child node.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> LoadListFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "var list = new List<{0}>();", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode != null ) {" );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "foreach ( XmlNode childXmlNode in xmlNode.ChildNodes ) {" );
            childSourceCodeContext.IncreaseTab();
            // Children with empty inner XML make RestoreFromXmlNode return null, and those nulls
            // are still added, so the list can contain null entries.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "var item = CreateInstanceFromXmlNode( childXmlNode );" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "list.Add( item );" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return list;" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // The generated CreateInstanceFromXmlNode only forwards to RestoreFromXmlNode; both
            // loaders go through it.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "private static {0} CreateInstanceFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return RestoreFromXmlNode( xmlNode );" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "private static {0} RestoreFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            childSourceCodeContext.IncreaseTab();
            // The generated RestoreFromXmlNode returns null for a null node and for a node with
            // empty inner XML. Only a node with content reaches deserialization.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null ) {" );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "else if ( string.IsNullOrEmpty( xmlNode.InnerXml ) ) {" );
            childSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            childSourceCodeContext.IncreaseTab();
            // The serializer's type comes from an instance built with skipInitialization true, so
            // the Null-prefixed members are not allocated just to get the type. For Customer the
            // line reads return ( Customer )DeserializeFromXml( xmlNode.OuterXml, new
            // XmlSerializer( new Customer( true ).GetType() ) );.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "return ( {0} )DeserializeFromXml( xmlNode.OuterXml, new XmlSerializer( new {0}( true ).GetType() ) );", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            childSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // The region closes at the same indentation where it opened, because all the increases
            // above have been reversed.
            stringWriter.WriteLine( "".PadLeft( childSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
        }

        /// <summary>
        /// WriteCloseBracket will write the closing brace
        /// </summary>
        /// <param name="sourceCodeContext"> SourceCodeContext to write to</param>
        /// <param name="stringWriter">       StringWriter to write closing brace to</param>
        private static void WriteCloseBracket(SourceCodeContext sourceCodeContext, StringWriter stringWriter)
        {
            // The brace is placed at the caller's current indentation, so callers must decrease
            // the tab before calling this to align it with the line that opened the block.
            stringWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}" );
        }
            
        #endregion
    }

    #endregion
}
