/*
 * Generates the C# source for a data transfer declaration that maps to an external type, and
 * writes it to a file under the build output path. OutputClass works out the file path, then
 * GenerateSource fills one StringWriter by calling the writer helpers in the order the sections
 * must appear: usings, namespace, alias, class header, maps, properties, constructors, conversion
 * methods, XML loading and closing braces. The helpers share indentation through one context copy,
 * so each helper that raises the tab for a block lowers it again before writing that block's
 * closing brace. The declaration's IsDerived flag picks the base class, the constructor chaining
 * and which conversion methods are written. IsPrimitiveType decides whether a list property is
 * copied whole or converted item by item.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer
{
    /// <summary>
    ///     Writer for an External Process DataTransfer built with the compiler.
    /// </summary>
    public class ExternalProcessDataTransferWriter : DataTransferBaseWriter
    {
        #region Methods

        /// <summary>
        /// Write the process C# file.
        /// </summary>
        /// <param name="sourceCodeContext">- The source code context.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        public static void OutputClass( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The path and the source text are both derived from the same declaration node.
            // Nothing goes to disk until the whole text has been built.
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, dataTransferDeclarationNodeBase );
            var generatedCode = GenerateSource( sourceCodeContext, dataTransferDeclarationNodeBase );
            // FileWriter receives the complete generated text in one call. If GenerateSource
            // throws, this line is never reached and no file is written.
            FileWriter.Write( outputFilePath, generatedCode );
        }

        /// <summary>
        ///     Populates the file path and names for the output file
        /// </summary>        
        /// <returns>The complete filepath for the data transfer file</returns>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // Segments are joined with literal backslashes rather than Path.Combine. For example,
            // OutputPath "out", library name "Core", owner "Billing" and name "Invoice" give
            // out\Library\Core\ExternalProcessReference\Billing\DataTransfer\Invoice.cs.
            var fullyOutputPath = $@"{sourceCodeContext.OutputPath}\Library";
            // The library folder depends on the build's IsImplementation flag, which
            // GetLibraryName receives; its result becomes the folder directly under Library.
            var buildDirectory = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

            fullyOutputPath = $@"{fullyOutputPath}\{buildDirectory}";
            fullyOutputPath = $@"{fullyOutputPath}\ExternalProcessReference";
            // The owner name adds one folder per owner, so data transfers of different owners that
            // share a simple name land in separate folders.
            fullyOutputPath = $@"{fullyOutputPath}\{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.OwnerName}";

            // Only the simple name forms the file name, so two declarations with the same library,
            // owner and name resolve to the same path.
            return $@"{fullyOutputPath}\DataTransfer\{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}.cs";
        }

        /// <summary>
        /// Generate the source code.
        /// </summary>
        /// <param name="sourceCodeContext">- The source code context.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        /// <returns>The generated source code.</returns>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // Every helper below appends to this one writer, so the order of the calls is exactly
            // the order of the sections in the generated file.
            var stringWriter = new StringWriter();
            // All indentation changes below go through the object CreateCopy returns rather than
            // through sourceCodeContext itself. Each IncreaseTab has a matching DecreaseTab
            // further down.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // Using directives are written first, at the starting indentation, before the
            // namespace block opens.
            WriteUsingSection( sourceCodeContextCopy, stringWriter );
            WriteNamespace( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );

            // One tab for the namespace contents, so the alias and the class header sit one level
            // inside the namespace brace.
            sourceCodeContextCopy.IncreaseTab();

            // The alias has to come before the class definition, because C# only allows using
            // directives in a namespace ahead of its member declarations.
            WriteInternalUsingStatement( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase.MapToName );
            // A blank line separates the alias from the class's documentation comment.
            stringWriter.WriteLine();

            // The class header line ends with an open brace, which is closed by the first
            // WriteCloseBracket call below.
            WriteClassDefinition( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );

            // A second tab for class members. Every member writer below starts at this level and
            // returns the indentation to it when it finishes.
            sourceCodeContextCopy.IncreaseTab();
            // The text from GenerateProcessMapsSource is written as it is, ahead of the
            // properties. It receives the same context copy, so it can indent at member level.
            stringWriter.Write( dataTransferDeclarationNodeBase.DataTransferBodyNode.GenerateProcessMapsSource( sourceCodeContextCopy ) );
       
            // Properties come first, then the three constructors, then the public Convert method,
            // which relies on the Convert<T> overloads written next.
            WriteClassProperties( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase.DataTransferBodyNode );
            WriteDefaultConstructor( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            WriteInitializationConstructor( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            WriteConvertConstructor( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            WriteConvertMethod( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            // Both branches leave the generated class with a protected Convert<T>() that Convert()
            // and derived classes call. The derived branch also adds the Convert<T>(T) overload,
            // which fills in this class's own members on an object the base class has already
            // built.
            if ( dataTransferDeclarationNodeBase.IsDerived )
            {
                WriteDerivedGenericConvertMethod( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
                WriteDerivedGenericConvertOverwriteMethod( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            }
            else
            {
                // A non-derived class builds the external object from scratch in a single object
                // initializer.
                WriteGenericConvertMethod( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );
            }

            // The XML loading region is written for every declaration, derived or not.
            WriteXmlSupport( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase );

            // This is a plain string comparison of fully qualified names, so only the declaration
            // whose name equals the identity token's qualified name gets the extra loading method.
            // Note that the helper takes the writer and the context in the opposite argument order
            // to the other helpers.
            if ( sourceCodeContext.IdentityToken.QualifiedName.FullyQualifiedName == dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.FullyQualifiedName )
                WriteLoadIdentityUserMethod( stringWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );

            // Back to namespace level, so the brace that closes the class lines up with the class
            // header.
            sourceCodeContextCopy.DecreaseTab();

            WriteCloseBracket( sourceCodeContextCopy, stringWriter );

            // Back to the starting level, so the last brace lines up with the namespace line.
            sourceCodeContextCopy.DecreaseTab();

            WriteCloseBracket( sourceCodeContextCopy, stringWriter );

            // The returned string is the whole file. It ends with the namespace's closing brace
            // and a line break.
            return stringWriter.ToString();
        }

        /// <summary>
        /// Write the using statements.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        private static void WriteUsingSection( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter )
        {            
            // Each directive is prefixed with CurrentIndentationAmount spaces, which PadLeft
            // produces from the empty string. This is the same prefixing used on every generated
            // line in this class.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using VelroLor.Core.Common.Model;" );            
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using VelroLor.Core.Utility;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System;" );            
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System.Collections.Generic;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System.Linq;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System.Xml;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System.Xml.Serialization;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using VelroLor.Core.CustomException;" );
            // These two directives name namespaces under the project's ProjectName. The generated
            // file compiles only if that project contains CustomException and Utility namespaces.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using {sourceCodeContextCopy.Project.ProjectName}.CustomException;" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using {sourceCodeContextCopy.Project.ProjectName}.Utility;" );
            // Preprocessor lines are written at column zero without padding. They pick the JSON
            // serialization namespace by target framework: NET472 imports Newtonsoft.Json, NET5_0
            // imports System.Text.Json.Serialization, and any other target imports neither.
            stringWriter.WriteLine( $"#if NET472" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using Newtonsoft.Json;" );
            stringWriter.WriteLine( $"#elif NET5_0" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using System.Text.Json.Serialization;" );
            stringWriter.WriteLine( $"#endif" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the namespace block.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteNamespace( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The namespace opens with a brace on the same line. The final WriteCloseBracket in
            // GenerateSource closes it, after the tab has been lowered back to this level.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}namespace {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.DataTransferSpecificNamespace} {{" );
        }

        /// <summary>
        /// Write the internal using statement.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="mapToName">- The map to name node.</param>
        private static void WriteInternalUsingStatement( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, QualifiedNameNode mapToName )
        {
            // For example, a MapToName with Name "Account" and FullyQualifiedName
            // "Partner.Model.Account" yields "using ExternalAccount = Partner.Model.Account;".
            // Every later mention of the mapped type uses the same External prefix, so this alias
            // and those references must stay in step.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}using External{mapToName.Name} = {mapToName.FullyQualifiedName};" );
        }

        /// <summary>
        /// Write the class definition.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteClassDefinition( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // These five lines become the generated class's XML documentation summary.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// An external reference data transfer object" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );

            // A derived class inherits from the simple name of its base type, which must therefore
            // resolve through the generated namespace or its usings. Every other class inherits
            // from ALDENORSerializer.
            if ( dataTransferDeclarationNodeBase.IsDerived )
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} : {dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name} {{" );
            else
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public class {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} : ALDENORSerializer {{" );
        }

        /// <summary>
        /// Write the class properties.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferBodyNode">- The data transfer body node.</param>
        private static void WriteClassProperties( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferBodyNode dataTransferBodyNode )
        {
            // Scalar properties are written before list properties, each group in the order of its
            // node collection. Type text passes through PerformKeywordReplacements, but property
            // names are used as written.
            foreach( var variableDeclarationNode in dataTransferBodyNode.VariableDeclarationNodes )
            {
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType )} {variableDeclarationNode.VariableName} {{ get; set; }}" );
            }

            foreach ( var genericListDeclarationNode in dataTransferBodyNode.GenericListDeclarationNodes )
            {
                // The list's element type comes from GenericListTypeNode.VariableType.Name. For
                // example, VariableName "Tags" gives "public List<E> Tags { get; set; }", where E
                // is that element name after keyword replacement.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public List<{SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )}> {genericListDeclarationNode.VariableName} {{ get; set; }}" );
            }

            // A single blank line separates the properties from the constructors that follow.
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the default constructor.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteDefaultConstructor( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Default Constructor" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // The parameterless constructor chains to this(false), so plain construction also runs
            // the member initialization in the bool constructor. XmlSerializer also needs a public
            // parameterless constructor on the type it deserializes.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}() : this( false ){{}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the initialization constructor.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteInitializationConstructor( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Initialization constructor" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // The generated doc comment documents the single bool parameter of the constructor
            // written next.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <param name=\"skipInitialization\"> A flag used to skip Initialization. </param>" );

            if ( dataTransferDeclarationNodeBase.IsDerived )
            {
                // A derived class passes the same flag on to its base, so inherited members follow
                // the same initialize-or-skip choice as this class's own members.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( bool skipInitialization ) : base( skipInitialization ) {{" );
            }
            else
            {
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( bool skipInitialization ) {{" );
            }

            sourceCodeContextCopy.IncreaseTab();

            // Nullable scalars are collected once, so the same list drives both the guard test and
            // the assignments inside it.
            var nullabletypes = dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes.Where( node => node.IsNullableType ).ToList();

            // The guard is written only when there is at least one nullable scalar or at least one
            // list; otherwise the constructor body stays empty. For example, a nullable "Age" plus
            // a list "Tags" gives an if( ! skipInitialization ) block holding one assignment for
            // each.
            if ( nullabletypes.Count > 0 || dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes.Count > 0 )
            {
                // When skipInitialization is true, the generated members are left unassigned.
                // RestoreFromXmlNode relies on this when it constructs a throwaway instance only
                // to get its type.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if( ! skipInitialization ) {{" );
                sourceCodeContextCopy.IncreaseTab();

                foreach ( var nullabletype in nullabletypes )
                {
                    // Each nullable-typed member gets a new instance from its parameterless
                    // constructor. The type text goes through the same keyword replacement as its
                    // property declaration.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{nullabletype.VariableName} = new {SyntaxReplacer.PerformKeywordReplacements( nullabletype.VariableType )}();" );
                }

                foreach ( var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes )
                {
                    // Each list member starts as a new, empty list of the same element type used
                    // in its property declaration.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = new List<{SyntaxReplacer.PerformKeywordReplacements( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )}>();" );
                }

                // The inner tab is lowered before the guard's closing brace so that brace lines up
                // with the if line.
                sourceCodeContextCopy.DecreaseTab();
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            }

            // Back to member level before the constructor's own closing brace.
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the convert constructor.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteConvertConstructor( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            // The generated summary uses a lower-case "external" prefix, matching the
            // constructor's parameter name.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// A constructor used to convert the external{dataTransferDeclarationNodeBase.MapToName.Name} to a {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <param name=\"external{dataTransferDeclarationNodeBase.MapToName.Name}\">An external{dataTransferDeclarationNodeBase.MapToName.Name} instance. </param>" );

            if ( dataTransferDeclarationNodeBase.IsDerived )
            {
                // A derived class hands the same external instance to its base constructor, which
                // fills the inherited members. The lines written below cover only this
                // declaration's own members.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( External{dataTransferDeclarationNodeBase.MapToName.Name} external{dataTransferDeclarationNodeBase.MapToName.Name} ) : base( external{dataTransferDeclarationNodeBase.MapToName.Name} ) {{" );
            }
            else
            {
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( External{dataTransferDeclarationNodeBase.MapToName.Name} external{dataTransferDeclarationNodeBase.MapToName.Name} ) {{" );
            }

            sourceCodeContextCopy.IncreaseTab();

            // Each scalar falls into exactly one of three cases, checked in order: nullable, then
            // reference, then everything else. A member marked both nullable and reference is
            // handled as nullable.
            foreach( var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                if ( variableDeclarationNode.IsNullableType )
                {
                    // Nullable members are rebuilt with an object initializer that sets one Raw
                    // property. For example, VariableType "Integer?", VariableName "Age",
                    // MapToVariableName "age" and mapped name "Person" give Age = new T {
                    // RawInteger = externalPerson.age }; where T is the replaced type text.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.VariableName} = new {SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType )} {{" );
                    sourceCodeContextCopy.IncreaseTab();
                    // The Raw property name is the type with every "?" removed. No semicolon is
                    // written because the assignment is the only entry in the object initializer
                    // that "};" closes.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Raw{variableDeclarationNode.VariableType.Replace( "?", "" )} = external{dataTransferDeclarationNodeBase.MapToName.Name}.{variableDeclarationNode.MapToVariableName}" );
                    sourceCodeContextCopy.DecreaseTab();
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
                }
                else if ( variableDeclarationNode.IsReferenceType )
                {
                    // Reference members keep a null from the external side as null. Otherwise they
                    // are built with a constructor that takes the external value, like the convert
                    // constructor this writer emits. Unlike the nullable case, the type text here
                    // is not keyword-replaced.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.VariableName} = external{dataTransferDeclarationNodeBase.MapToName.Name}.{variableDeclarationNode.MapToVariableName} == null ? null : new {variableDeclarationNode.VariableType}( external{dataTransferDeclarationNodeBase.MapToName.Name}.{variableDeclarationNode.MapToVariableName} );" );
                }
                else
                {
                    // Everything else is assigned as it is, so the external member's type must be
                    // assignable to the property's type.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.VariableName} = external{dataTransferDeclarationNodeBase.MapToName.Name}.{variableDeclarationNode.MapToVariableName};" );
                }
            }

            foreach( var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes )
            {
                // For a primitive element type, the external list is assigned directly. Both
                // objects then refer to the same list, so the element types on both sides must
                // match.
                if ( IsPrimitiveType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ) )
                {
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = external{dataTransferDeclarationNodeBase.MapToName.Name}.{genericListDeclarationNode.MapToVariableName};" );
                }
                else
                {
                    // Other element types keep a null list as null. Otherwise each item is built
                    // through the element type's constructor into a new list; an external list of
                    // three items gives a new list of three converted items.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = external{dataTransferDeclarationNodeBase.MapToName.Name}.{genericListDeclarationNode.MapToVariableName} == null ? null : external{dataTransferDeclarationNodeBase.MapToName.Name}.{genericListDeclarationNode.MapToVariableName}.Select( listItem => new {genericListDeclarationNode.GenericListTypeNode.VariableType.Name}( listItem ) ).ToList();" );
                }
            }

            // Back to member level before the constructor's closing brace and the blank line after
            // it.
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Determines whether the given type is primitive or not.
        /// </summary>
        /// <param name="propertyType">- The property type.</param>
        /// <returns>True if it is a primitive type; otherwise false.</returns>
        private static bool IsPrimitiveType( string propertyType )
        {
            // Matching is by whole name, ignoring a nullable "?" suffix, so a type such as
            // "DateRange" or "TextBlock" is converted item by item, while only these built-in
            // types have their lists copied by reference.
            var typeName = propertyType.TrimEnd( '?' );
            // The comparison is an exact, case-sensitive ordinal match. So "Decimal?" gives true
            // once the suffix is trimmed, while "decimal" or "Money" give false and their lists
            // are converted item by item.
            return typeName == "Text" ||
                   typeName == "Integer" ||
                   typeName == "Date" ||
                   typeName == "Decimal" ||
                   typeName == "YesNoQuestion";
        }

        /// <summary>
        /// Write the convert method.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteConvertMethod( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            // The generated summary names both the data transfer and the External alias type it
            // converts to.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Converts a {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} to an External{dataTransferDeclarationNodeBase.MapToName.Name}" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <returns> A new instance of External{dataTransferDeclarationNodeBase.MapToName.Name}. </returns>" );

            if ( dataTransferDeclarationNodeBase.IsDerived )
            {
                // The derived Convert() is marked new because it hides the base class's Convert(),
                // which returns the base's external type. It asks the base's Convert<T> for an
                // instance of this class's external type with the inherited members already set.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public new External{dataTransferDeclarationNodeBase.MapToName.Name} Convert() {{" );
                sourceCodeContextCopy.IncreaseTab();
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var external{dataTransferDeclarationNodeBase.MapToName.Name} = base.Convert<External{dataTransferDeclarationNodeBase.MapToName.Name}>();" );
                // With one argument, this call resolves to the Convert<T>(T) overload written by
                // WriteDerivedGenericConvertOverwriteMethod, which sets this class's own members
                // and returns the same object.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return Convert( external{dataTransferDeclarationNodeBase.MapToName.Name} );" );
            }
            else
            {
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public External{dataTransferDeclarationNodeBase.MapToName.Name} Convert() {{" );
                sourceCodeContextCopy.IncreaseTab();
                // A non-derived class simply calls its own generic method, with T set to the
                // External alias.
                stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return Convert<External{dataTransferDeclarationNodeBase.MapToName.Name}>();" );
            }

            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the generic convert method.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteGenericConvertMethod( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// A generic method to convert the given type to an external type." );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <typeparam name=\"T\"> The type to convert. </typeparam>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <returns> A new instance of the given type. </returns>" );
            // The method is protected so derived data transfers can reach it through
            // base.Convert<T>(). The new() constraint lets it construct T, and T is limited to the
            // external type or types derived from it.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}protected T Convert<T>() where T : External{dataTransferDeclarationNodeBase.MapToName.Name}, new() {{" );
            sourceCodeContextCopy.IncreaseTab();
            // Members are set in one object initializer. Each member line ends in a comma, and C#
            // accepts a trailing comma there, so the last member needs no special case.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return new T {{" );
            sourceCodeContextCopy.IncreaseTab();

            foreach ( var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                if ( variableDeclarationNode.IsReferenceType )
                {
                    // Reference members keep null as null and otherwise call the member's own
                    // Convert(). This needs the member's type to expose a Convert() whose result
                    // can be assigned to the external member.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = this.{variableDeclarationNode.VariableName} == null ? null : this.{variableDeclarationNode.VariableName}.Convert()," );
                }
                else
                {
                    // Other scalars, nullable ones included, are copied as they are into the
                    // external member of the mapped name.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{variableDeclarationNode.MapToVariableName} = this.{variableDeclarationNode.VariableName}," );
                }
            }

            foreach ( var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes )
            {
                if ( IsPrimitiveType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ) )
                {
                    // Primitive lists are handed over as the same list object, mirroring the
                    // direct assignment in the convert constructor.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{genericListDeclarationNode.MapToVariableName} = this.{genericListDeclarationNode.VariableName}," );
                }
                else
                {
                    // Other lists keep null as null. Otherwise they become a new list built by
                    // calling Convert() on each item.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{genericListDeclarationNode.MapToVariableName} = this.{genericListDeclarationNode.VariableName} == null ? null : this.{genericListDeclarationNode.VariableName}.Select( listItem => listItem.Convert() ).ToList()," );
                }
            }

            // The initializer closes with "};" one level out, then the method's brace one level
            // further out.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}};" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the derived class generic convert method.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteDerivedGenericConvertMethod( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// A generic method to convert the given type to an external type." );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <typeparam name=\"T\"> The type to convert. </typeparam>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <returns> A new instance of the given type. </returns>" );
            // Marked new to hide the base class's Convert<T>() of the same signature. It keeps the
            // new() constraint because it asks the base to construct T.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}protected new T Convert<T>() where T : External{dataTransferDeclarationNodeBase.MapToName.Name}, new() {{" );
            sourceCodeContextCopy.IncreaseTab();
            // The base builds the object and sets inherited members, and the next line adds this
            // class's members. For a chain C : B : A with A not derived, C's call reaches B's
            // Convert<T>, then A's, which constructs the object with A's members; then B's
            // Convert(T) and C's Convert(T) each set their own members.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var external{dataTransferDeclarationNodeBase.MapToName.Name} = base.Convert<T>();" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return Convert( external{dataTransferDeclarationNodeBase.MapToName.Name} );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        ///<summary>
        /// Write the derived class generic convert overwrite method
        /// </summary>
        /// <param name="sourceCodeContextCopy">The current source code context</param>
        /// <param name="stringWriter">The string writer</param>
        /// <param name="dataTransferDeclarationNodeBase">The base data transfer class</param>
        private static void WriteDerivedGenericConvertOverwriteMethod( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// A generic method to convert the given type to an external type." );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <typeparam name=\"T\"> The type to convert. </typeparam>" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <returns> A new instance of the given type. </returns>" );

            // The same variable name serves as the parameter and as the target of every
            // assignment, so it is built once here.
            var externalVariableName = $"external{dataTransferDeclarationNodeBase.MapToName.Name}";

            // This overload has no new() constraint because it never constructs anything: it sets
            // members on the object it is given. The new modifier hides a base overload of the
            // same shape.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}protected new T Convert<T>( T {externalVariableName} ) where T : External{dataTransferDeclarationNodeBase.MapToName.Name} {{" );
            sourceCodeContextCopy.IncreaseTab();

            foreach ( var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                if ( variableDeclarationNode.IsReferenceType )
                {
                    // These are the same mappings as in WriteGenericConvertMethod, written as
                    // separate assignment statements on the passed object rather than as
                    // initializer entries.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{externalVariableName}.{variableDeclarationNode.MapToVariableName} = this.{variableDeclarationNode.VariableName} == null ? null : this.{variableDeclarationNode.VariableName}.Convert();" );
                }
                else
                {
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{externalVariableName}.{variableDeclarationNode.MapToVariableName} = this.{variableDeclarationNode.VariableName};" );
                }
            }

            foreach ( var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes )
            {
                if ( IsPrimitiveType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ) )
                {
                    // Primitive lists are again shared by reference rather than copied.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{externalVariableName}.{genericListDeclarationNode.MapToVariableName} = this.{genericListDeclarationNode.VariableName};" );
                }
                else
                {
                    // Non-primitive lists keep null as null. Otherwise they are rebuilt by calling
                    // Convert() on each item, as in the non-derived conversion.
                    stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}{externalVariableName}.{genericListDeclarationNode.MapToVariableName} = this.{genericListDeclarationNode.VariableName} == null ? null : this.{genericListDeclarationNode.VariableName}.Select( listItem => listItem.Convert() ).ToList();" );
                }
            }

            // The method returns the same object it received, so the caller's Convert<T>() hands
            // on an object filled in by every level of the chain.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return {externalVariableName};" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the Xml Support methods.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        /// <param name="dataTransferDeclarationNodeBase">- The data transfer declaration node base.</param>
        private static void WriteXmlSupport( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            // The generated region markers group the four XML helpers in the output. Each helper's
            // opening line ends with a brace that is closed after the tab is lowered back.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}#region Xml Support" );
            stringWriter.WriteLine();

            #region Load From Xml Node

            // The generated LoadFromXmlNode returns null for a null node or a node with no
            // children. Otherwise it restores only the first child, so the node passed in is
            // expected to wrap the element; any later children are ignored.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public static {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} LoadFromXmlNode( XmlNode xmlNode ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( xmlNode == null || xmlNode.ChildNodes.Count == 0 ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return null;" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}else {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return CreateInstanceFromXmlNode( xmlNode.FirstChild );" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            #endregion

            #region Load List From Xml Node

            // The generated LoadListFromXmlNode returns an empty list rather than null for a null
            // node. It converts every child node in order.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public static List<{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}> LoadListFromXmlNode( XmlNode xmlNode ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var list = new List<{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}>();" );

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( xmlNode != null ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}foreach ( XmlNode childXmlNode in xmlNode.ChildNodes ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            // A child that restores to null is still added. For example, three children where one
            // has empty inner XML give a list of three with one null entry.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}var item = CreateInstanceFromXmlNode( childXmlNode );" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}list.Add( item );" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return list;" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            #endregion

            #region Create Instance From Xml Node

            // Both public loaders go through this one private method, which forwards to
            // RestoreFromXmlNode.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}private static {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} CreateInstanceFromXmlNode( XmlNode xmlNode ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return RestoreFromXmlNode( xmlNode );" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            #endregion

            #region Restore From Xml Node

            // The generated RestoreFromXmlNode returns null both for a null node and for a node
            // whose InnerXml is empty. So an empty element gives null rather than an object
            // holding default values.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}private static {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} RestoreFromXmlNode( XmlNode xmlNode ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( xmlNode == null ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return null;" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}else if ( string.IsNullOrEmpty( xmlNode.InnerXml ) ) {{" );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return null;" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}else {{" );
            sourceCodeContextCopy.IncreaseTab();

            // The throwaway instance is built with true so its members are not initialized; it
            // serves only to give XmlSerializer the runtime type. OuterXml is passed so the
            // element itself is included. DeserializeFromXml is not declared in the generated
            // class itself, so it must be reachable through its base.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return ( {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} )DeserializeFromXml( xmlNode.OuterXml, new XmlSerializer( new {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( true ).GetType() ) );" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            #endregion

            // This closes the generated region opened at the start of this method. The indentation
            // is back at member level by this point.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}#endregion" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Write the close bracket.
        /// </summary>
        /// <param name="sourceCodeContextCopy">- The source code context copy.</param>
        /// <param name="stringWriter">- The output string writer.</param>
        private static void WriteCloseBracket( SourceCodeContext sourceCodeContextCopy, StringWriter stringWriter )
        {
            // Writes one closing brace at the current indentation. Callers lower the tab first, so
            // the brace lines up with the line that opened its block.
            stringWriter.WriteLine( $"{"".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        #endregion
    }
}
