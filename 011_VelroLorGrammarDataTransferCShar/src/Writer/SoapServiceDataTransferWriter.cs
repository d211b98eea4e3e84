/*
 * Generates the C# source of one SOAP data-transfer class from a parsed declaration and writes it
 * to a file under the build output folder. OutputClass computes the target path and asks
 * GenerateSource for the text. GenerateSource fills a StringWriter by calling the writers in a
 * fixed order: usings, namespace, uses statements, class header, process maps, properties,
 * constructors, XML loading helpers, an optional identity-user method, and then two closing
 * braces. Indentation comes from a SourceCodeContext whose tab level each writer raises and lowers
 * in matched pairs. Certain declared types are emitted as an XmlIgnore domain property backed by
 * an External-prefixed property that the XML serializer reads and writes.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.DataTransfer.Node;
using VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer
{
    /// <summary>
    /// Every member is static, so the writer keeps no state between declarations and each call
    /// works only from its arguments.
    /// </summary>
    public class SoapServiceDataTransferWriter : DataTransferBaseWriter
    {
        /// <summary>
        /// Entry point for one declaration: the path and the source text are computed
        /// independently, and FileWriter.Write receives the complete text at once.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            string outputFilePath = PopulateOutputFilePath( sourceCodeContext, dataTransferDeclarationNodeBase );
            string source = GenerateSource( sourceCodeContext, dataTransferDeclarationNodeBase );
            FileWriter.Write( outputFilePath, source );
        }

        /// <summary>
        /// The generated parameterless constructor chains to the bool constructor with false, so an
        /// instance created with no arguments runs the Null-type initialization that
        /// WriteConstructor emits. XmlSerializer needs a public parameterless constructor to build
        /// instances.
        /// </summary>
        protected static void WriteDefaultConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default parameter-less constructor" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The doubled braces in the format string come out as single ones, so for a type named
            // Order this emits "public Order() : this( false ) {}".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() : this( false ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            stringWriter.WriteLine();
        }

        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The path is built one segment at a time with hard-coded backslashes. With OutputPath
            // C:\Out, library Core, owner Sales and name Order, the result is
            // C:\Out\Library\Core\SoapServiceReference\Sales\DataTransfer\Order.cs.
            string outputFilePath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
            // The library segment depends on the build's IsImplementation flag, so the same
            // declaration can land in a different folder for an implementation build.
            string libraryName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, libraryName );
            outputFilePath = string.Format( "{0}\\SoapServiceReference", outputFilePath );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.OwnerName );
            return string.Format( "{0}\\DataTransfer\\{1}.cs", outputFilePath, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // All generated text accumulates in this writer, and its contents become the method's
            // return value.
            StringWriter stringWriter = new StringWriter();

            // The writers below raise and lower the tab level on this copy, and the indentation of
            // each emitted line is read from it.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            //  Create Using Section
            WriteUsingSection( localSourceCodeContext, stringWriter );

            WriteNamespace( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
            // The tab is raised after the namespace line so the uses statements and the class
            // inside it are indented one level.
            localSourceCodeContext.IncreaseTab();

            // The body's uses statements go inside the namespace and before the class header, at
            // namespace-body indentation.
            stringWriter.Write( dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateUsesStatmentsSource( localSourceCodeContext ) );
            stringWriter.WriteLine();

            //  Create class definition and properties
            WriteClassDefinition( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
            // From here to the first DecreaseTab, every member is written at class-body
            // indentation.
            localSourceCodeContext.IncreaseTab();

            // The order of these calls sets the order of members in the generated class: process
            // maps, properties, the parameterless constructor, the parameterized constructor, then
            // the XML region.
            stringWriter.Write( dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateProcessMapsSource( localSourceCodeContext ) );
            WriteVariableDeclarations( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase.DataTransferBodyNode );
            WriteDefaultConstructor( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
            WriteConstructor( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );
            WriteXmlSupport( localSourceCodeContext, stringWriter, dataTransferDeclarationNodeBase );

            // The identity-user method is added only when the context's identity token names this
            // very type, matched by fully qualified name.
            if ( ( sourceCodeContext.IdentityToken.QualifiedName.FullyQualifiedName == dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.FullyQualifiedName ) )
                WriteLoadIdentityUserMethod( stringWriter, localSourceCodeContext, dataTransferDeclarationNodeBase );

            // Each close bracket is written after lowering the tab, so it lines up with the line
            // that opened it: first the class, then the namespace.
            localSourceCodeContext.DecreaseTab();
            WriteCloseBracket( localSourceCodeContext, stringWriter );

            localSourceCodeContext.DecreaseTab();
            WriteCloseBracket( localSourceCodeContext, stringWriter );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Called before the namespace is opened, so the using lines are written at the copy's
        /// starting indentation.
        /// </summary>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Xml;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            // The preprocessor lines carry no padding, so they start at column zero in the
            // generated file. They are evaluated when that file is compiled: NET472 gets
            // Newtonsoft.Json, NET5_0 gets System.Text.Json.Serialization, and any other target
            // gets neither.
            stringWriter.WriteLine( "#if NET472" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            stringWriter.WriteLine( "#elif NET5_0" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            stringWriter.WriteLine( "#endif" );
            // The project namespaces are formed from ProjectName, so a project named Shop yields
            // lines such as "using Shop.Model;".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName);
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
        }

        private static void WriteNamespace( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The escaped brace leaves the namespace block open; GenerateSource writes its closing
            // brace after the class is closed.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.DataTransferSpecificNamespace );
        }

        private static void WriteClassDefinition( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Data Transfer class for {0}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // With no target namespace, the XmlType attribute carries only TypeName. Otherwise the
            // TargetNamespace text is inserted without added quotes, so it must already be a valid
            // C# expression such as a quoted literal.
            if ( string.IsNullOrEmpty( dataTransferDeclarationNodeBase.DataTransferBodyNode.TargetNamespace ) )
            {
                // The XML type name comes from MapToName, not from the class name, so the
                // serialized name can differ from the C# class name.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlType( TypeName = \"{0}\" )]", dataTransferDeclarationNodeBase.MapToName.Name );
            }
            else
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlType( TypeName = \"{0}\", Namespace = {1} )]", dataTransferDeclarationNodeBase.MapToName.Name, dataTransferDeclarationNodeBase.DataTransferBodyNode.TargetNamespace );
            }

            // A class with no base type derives from ALDENORSerializer, which is assumed to
            // provide the DeserializeFromXml call that the generated restore method uses.
            if ( dataTransferDeclarationNodeBase.IsDerived )
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name, dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name );
            else
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0} : ALDENORSerializer {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
        }

        /// <summary>
        /// All scalar properties are written before all list properties, and one blank line
        /// separates the block from the constructors that follow.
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
        /// The five listed types get a split pair of properties, and every other type gets a single
        /// auto-property. For Active of type YesNoQuestion mapped to active, this writes an
        /// XmlIgnore Active property that forwards to a bool ExternalActive marked with element
        /// name active.
        /// </summary>
        private static void WriteVariableDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, VariableDeclarationNode variableDeclarationNode )
        {
            switch ( variableDeclarationNode.VariableType )
            {
                case "YesNoQuestion":
                case "YesNoQuestion?":
                case "Date?":
                case "Integer?":
                case "Decimal?":

                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore]" );
                    // The domain property has no storage of its own: it reads and writes the
                    // External property. The generated code compiles only if C# can convert
                    // implicitly in both directions between the declared type and the service
                    // type.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
                    // The tab is raised only for the accessor lines and lowered again before the
                    // closing brace, so the brace aligns with the property header.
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
                    // The element name comes from MapToVariableName, so the External prefix on the
                    // C# name never shows up in the XML.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlElement( ElementName = \"{0}\" )]", variableDeclarationNode.MapToVariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} External{1} {{ get; set; }}", GetServiceVariableType( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
                    break;

                // A single auto-property carries both the domain type, after keyword replacement,
                // and the element name, so no conversion layer is generated.
                default:
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlElement( ElementName = \"{0}\" )]", variableDeclarationNode.MapToVariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ), variableDeclarationNode.VariableName );
                    break;
            }
        }

        /// <summary>
        /// For list variables, only YesNoQuestion element types get the split pattern. Every other
        /// element type becomes one List auto-property, with XmlArray naming the wrapping element.
        /// </summary>
        private static void WriteGenericListDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GenericListDeclarationNode genericListDeclarationNode )
        {
            // The switch is on the name of the list's element type, not on the declared type of
            // the variable itself.
            switch ( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )
            {
                case "YesNoQuestion":
                case "YesNoQuestion?":
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore]" );
                    // The domain list is the one kept, so items added to or removed from it are
                    // the ones serialized.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
                    stringWriter.WriteLine();

                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// External{0} Auto-Property", genericListDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                    // XmlArray names the wrapping element of the list; the item element names
                    // follow the serializer's defaults for the element type. The service side is
                    // an array because the serializer hands a read array to the setter, where it
                    // would add the items of a list to the copy the getter returns.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlArray( ElementName = \"{0}\" )]", genericListDeclarationNode.MapToVariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}[] External{1} {{", GetServiceVariableType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
                    sourceCodeContext.IncreaseTab();
                    // The getter builds a new array on each read by casting every element. A list
                    // of two answers yields a two-element bool array, and a null list yields null
                    // instead of an empty array.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return {0} == null ? null : {0}.Select( yesNoQuesion => ( bool )yesNoQuesion ).ToArray(); }}", genericListDeclarationNode.VariableName );
                    // The setter replaces the domain list with a new list cast from the array, and
                    // a null array sets the domain list to null.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ {0} = value == null ? null : value.Select( boolean => ( YesNoQuestion ) boolean ).ToList(); }}", genericListDeclarationNode.VariableName );
                    sourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    break;

                default:
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", genericListDeclarationNode.VariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlArray( ElementName = \"{0}\" )]", genericListDeclarationNode.MapToVariableName );
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ), genericListDeclarationNode.VariableName );
                    break;
            }
        }

        /// <summary>
        /// Maps a declared type name to the type the service side uses. For example, Integer?
        /// becomes int?, Text? becomes string because string already accepts null, and Date becomes
        /// DateTime.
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
                case "Text":
                case "Text?":
                    return "string";
                case "Integer":
                    return "int";
                case "Decimal?":
                case "Decimal":
                    // Both Decimal forms are returned exactly as given, without the keyword
                    // replacement that the default case applies.
                    return variableType;

                default:
                    // Any name not listed above goes through the same keyword replacement that the
                    // domain properties use, so for those types both sides of a property share one
                    // type.
                    return SyntaxReplacer.PerformKeywordReplacements( variableType );
            }
        }

        /// <summary>
        /// Only scalar variables whose type, after keyword replacement, begins with Null get an
        /// initializer. A variable Start with replaced type NullWidget yields the line "Start = new
        /// NullWidget();". List variables are never initialized here.
        /// </summary>
        private static void WriteConstructor( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            StringWriter initializeNullVariables = new StringWriter();

            // The tab is raised twice because each assignment sits inside the constructor body and
            // inside its if block. It is lowered twice afterwards so the constructor header is
            // written at class-member level.
            localSourceCodeContext.IncreaseTab();
            localSourceCodeContext.IncreaseTab();
            foreach ( VariableDeclarationNode variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                string variableType = SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType );
                if ( variableType.StartsWith( "Null" ) )
                    initializeNullVariables.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}();", variableDeclarationNode.VariableName, variableType );
            }
            localSourceCodeContext.DecreaseTab();
            localSourceCodeContext.DecreaseTab();

            // The assignments are collected first so that an empty result can select the compact
            // constructor form below.
            string initializationString = initializeNullVariables.ToString();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized constructor" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // With nothing to initialize, the constructor body is empty. A derived class still
            // passes the flag to its base constructor, while a non-derived one relies on its base
            // class's parameterless constructor.
            if ( initializationString.IsEmpty() )
            {
                if ( dataTransferDeclarationNodeBase.IsDerived )
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}",
                                            dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
                else
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{}}", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            }
            else
            {
                if ( dataTransferDeclarationNodeBase.IsDerived )
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{",
                                            dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
                else
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );

                localSourceCodeContext.IncreaseTab();
                // The assignments run only when skipInitialization is false. RestoreFromXmlNode
                // constructs with true, so that instance skips them.
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( !skipInitialization ) {" );
                stringWriter.Write( initializationString );
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
                localSourceCodeContext.DecreaseTab();

                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits four static methods inside a region. LoadFromXmlNode and LoadListFromXmlNode both
        /// go through CreateInstanceFromXmlNode to RestoreFromXmlNode, which hands the node's outer
        /// XML to DeserializeFromXml.
        /// </summary>
        private static void WriteXmlSupport( SourceCodeContext sourceCodeContext, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#region Xml Support" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static {0} LoadFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            localSourceCodeContext.IncreaseTab();
            // The generated code returns null for a null node or one with no children. Otherwise
            // it uses only the first child and ignores any other children.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null || xmlNode.ChildNodes.Count == 0 ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return CreateInstanceFromXmlNode( xmlNode.FirstChild );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static List<{0}> LoadListFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var list = new List<{0}>();", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            // A null node produces an empty list, not null. Every child node is passed on, and any
            // child whose InnerXml is empty comes back from RestoreFromXmlNode as null and is
            // still added.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode != null ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "foreach ( XmlNode childXmlNode in xmlNode.ChildNodes ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var item = CreateInstanceFromXmlNode( childXmlNode );" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "list.Add( item );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );


            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return list;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private static {0} CreateInstanceFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            localSourceCodeContext.IncreaseTab();
            // This indirection simply forwards to RestoreFromXmlNode, so both public loaders share
            // a single deserialization path.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return RestoreFromXmlNode( xmlNode );" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private static {0} RestoreFromXmlNode( XmlNode xmlNode ) {{", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( xmlNode == null ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // An element with no content, such as <Order/>, yields null rather than an instance
            // with default values.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "else if ( string.IsNullOrEmpty( xmlNode.InnerXml ) ) {" );
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            localSourceCodeContext.IncreaseTab();
            // The instance built with true exists only to supply its Type to the XmlSerializer.
            // OuterXml includes the element itself, so its name must match the root name the
            // serializer expects for this type. The result is cast back to the class.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return ( {0} )DeserializeFromXml( xmlNode.OuterXml, new XmlSerializer( new {0}( true ).GetType() ) );", dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
        }

        /// <summary>
        /// Writes a brace at the current indentation, so callers lower the tab first to align it
        /// with the matching opening line.
        /// </summary>
        private static void WriteCloseBracket( SourceCodeContext sourceCodeContext, StringWriter stringWriter )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
