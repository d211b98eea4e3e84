/*
 * Generates a C# service model class source file for one data transfer declaration node and writes
 * it to disk. OutputServiceModelClassFile first builds the target path, then GenerateSource writes
 * the text into a StringWriter by calling the Write helpers in a fixed order: usings, namespace,
 * an alias for the counterpart type, the class header, constructors, auto-properties, an
 * Initialize method and a static Convert method. Indentation comes from a SourceCodeContext whose
 * tab level the helpers raise and lower in matching pairs around each nested block. Scalar and
 * list members go through parallel switch statements. A fixed set of grammar primitive type names
 * is assigned or cast directly, and any other type name is treated as another generated class
 * reached through its constructor or Convert.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer
{
    /// <summary>
    /// Every member is static, so all output state lives in the StringWriter and the context
    /// objects passed between the helpers.
    /// </summary>
    public class ServiceModelWriter
    {
        /// <summary>
        /// The path and the full source text are both computed before anything is written, so
        /// FileWriter.Write receives the finished content in a single call.
        /// </summary>
        public static void OutputServiceModelClassFile( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, dataTransferDeclarationNodeBase );
            var sourceFileContent = GenerateSource( sourceCodeContext, dataTransferDeclarationNodeBase );

            FileWriter.Write( outputFilePath, sourceFileContent );
        }

        /// <summary>
        /// Builds the path with hard-coded backslash separators. For example, OutputPath "out",
        /// library name "Core" and node name "Order" give out\Library\Core\Service\Model\Order.cs.
        /// The library segment depends on the build's IsImplementation flag, which is passed to
        /// GetLibraryName.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var proposedOutputFilePath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = dataTransferDeclarationNodeBase
                .DataTransferQualifiedNameNode
                .GetLibraryName( sourceCodeContext.Build.IsImplementation );

            return $"{proposedOutputFilePath}\\{libraryName}\\Service\\Model" +
                $"\\{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}.cs";
        }

        /// <summary>
        /// Tab changes here are made on the object returned by CreateCopy, not on the context
        /// passed in. WriteNamespace and WriteClassDeclaration each open a brace, and the two
        /// IncreaseTab calls match them. Each DecreaseTab comes before a WriteClosingBrace, so
        /// every closing brace lines up with the line that opened it. Any new nested block added
        /// here needs the same pairing.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var serviceClassWriter = new StringWriter();
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // Usings are written before any IncreaseTab, so they sit at the context's starting
            // indentation.
            WriteUsingSection( serviceClassWriter, sourceCodeContextCopy );
            WriteNamespace( serviceClassWriter, dataTransferDeclarationNodeBase );

            // One level for the namespace contents: the alias using and the class header.
            sourceCodeContextCopy.IncreaseTab();

            WriteInternalUsingSection( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );
            WriteClassDeclaration( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );

            // A second level for the class members.
            sourceCodeContextCopy.IncreaseTab();

            // The members appear in the output in the order of these calls. The first three
            // helpers end with a blank line, which separates the sections.
            WriteClassConstructor( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );
            WriteDataMembers( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );
            WriteInitializerMethod( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );
            WriteConvertMethod( serviceClassWriter, sourceCodeContextCopy, dataTransferDeclarationNodeBase );

            // Back to namespace level for the class's closing brace.
            sourceCodeContextCopy.DecreaseTab();

            WriteClosingBrace( serviceClassWriter, sourceCodeContextCopy );

            // Back to the starting level for the namespace's closing brace.
            sourceCodeContextCopy.DecreaseTab();

            WriteClosingBrace( serviceClassWriter, sourceCodeContextCopy );

            return serviceClassWriter.ToString();
        }

        /// <summary>
        /// string.Empty.PadLeft(n) yields n spaces, so a CurrentIndentationAmount of 4 puts four
        /// spaces before the line. The same pattern produces all indentation in this class. Besides
        /// the fixed System namespaces, the project's own Service.Model namespace is imported,
        /// built from Project.ProjectName.
        /// </summary>
        private static void WriteUsingSection( StringWriter stringWriter, SourceCodeContext sourceCodeContext )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System;" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Collections.Generic;" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Linq;" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.Runtime.Serialization;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}using {sourceCodeContext.Project.ProjectName}.Service.Model;" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Uses the composite-format overload of WriteLine. {0} is replaced by the namespace, and
        /// the doubled brace is an escape that writes a single opening brace. Unlike the other
        /// lines, no indentation prefix is written here.
        /// </summary>
        private static void WriteNamespace( StringWriter stringWriter, DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( "namespace {0} {{",
                dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.ServiceModelSpecificNamespace );
        }

        /// <summary>
        /// Declares an alias inside the namespace for the counterpart type, named as the project
        /// name followed by the node name. For example, project "Acme" and node "Order" give the
        /// alias AcmeOrder. The constructor parameter, the Initialize parameter and the Convert
        /// return type all use this alias, so it must be written before the class.
        /// </summary>
        private static void WriteInternalUsingSection( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext,
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}" +
                $"using {sourceCodeContext.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} = " +
                $"{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.DataTransferSpecificQualifiedName};" );

            stringWriter.WriteLine();
        }

        /// <summary>
        /// The header's opening brace is left open; GenerateSource closes it with WriteClosingBrace
        /// after the members. For a derived node the class inherits from the base type's simple
        /// Name, which the derived Initialize and Convert then call into.
        /// </summary>
        private static void WriteClassDeclaration( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} Data Contract" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            if (dataTransferDeclarationNodeBase.IsDerived)
            {
                stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public class {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} : " +
                    $"{dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name} {{" );
            }
            else
            {
                stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public class {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} {{" );
            }

            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes two constructors: an empty parameterless one, and one taking the aliased
        /// counterpart type that copies its values through Initialize. Indentation changes go to a
        /// copy made from CreateCopy, so the tab level on the passed context is not raised for the
        /// helpers that follow.
        /// </summary>
        private static void WriteClassConstructor( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine(
                $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Default Parameterless Constructor" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // In these interpolated strings a doubled brace writes a single brace, so this line
            // ends in an empty {} body.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}public " +
                $"{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}() {{}}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Parameterized Constructor" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            // ToCamelCase turns the node name into the parameter name. WriteInitializerMethod and
            // WriteConvertMethod repeat the same conversion, so the generated identifiers agree.
            var dataTransferLowerCamelCaseName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name.ToCamelCase();
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}" +
                $"public {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}( " +
                $"{sourceCodeContext.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} " +
                $"{dataTransferLowerCamelCaseName} ) {{" );

            // The body sits one level deeper than the signature, and the Initialize call one level
            // deeper again inside the if.
            sourceCodeContextCopy.IncreaseTab();

            // In the generated constructor a null argument skips Initialize, leaving every
            // property at its default value.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( {dataTransferLowerCamelCaseName} != null ) {{" );

            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}Initialize( {dataTransferLowerCamelCaseName} );" );

            sourceCodeContextCopy.DecreaseTab();

            // Each DecreaseTab comes before its closing brace, so the brace lines up with the line
            // that opened the block.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );

            stringWriter.WriteLine();
        }

        /// <summary>
        /// All scalar properties are written before all list properties, and WriteInitializerMethod
        /// and WriteConvertMethod walk the two collections in the same order. An empty body yields
        /// no properties, only the trailing blank line.
        /// </summary>
        private static void WriteDataMembers( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            foreach ( var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes )
            {
                WriteVariableDeclaration( sourceCodeContext, stringWriter, variableDeclarationNode );
            }

            foreach ( var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes )
            {
                WriteGenericListDeclaration( sourceCodeContext, stringWriter, genericListDeclarationNode );
            }

            stringWriter.WriteLine();
        }

        /// <summary>
        /// For example, a variable Count of grammar type Integer? becomes public int? Count { get;
        /// set; } once its type passes through GetVariableType.
        /// </summary>
        private static void WriteVariableDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, VariableDeclarationNode variableDeclarationNode )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {variableDeclarationNode.VariableName} Auto-Property" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );

            var variableType = GetVariableType( variableDeclarationNode.VariableType );

            // The accessor block is a plain string, not an interpolated one, so its braces are
            // written as they stand without doubling.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public {variableType} {variableDeclarationNode.VariableName} " +
                "{ get; set; }" );
        }

        /// <summary>
        /// The element type is mapped through GetVariableType and wrapped in List&lt;&gt;. For
        /// example, a list of YesNoQuestion becomes a List&lt;bool&gt; property.
        /// </summary>
        private static void WriteGenericListDeclaration( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GenericListDeclarationNode genericListDeclarationNode )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {genericListDeclarationNode.VariableName} Auto-Property" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );

            // Lists carry their element type as a node whose Name is used here, while scalars
            // carry the type name directly as a string.
            var variableType = GetVariableType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name );

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}public List<{variableType}> {genericListDeclarationNode.VariableName} " +
                "{ get; set; }" );
        }

        /// <summary>
        /// Writes a protected Initialize that copies each member from the aliased counterpart
        /// object; the generated parameterized constructor calls it. Being protected lets a derived
        /// generated class reach it through base.Initialize.
        /// </summary>
        private static void WriteInitializerMethod( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // Parameter name of the generated Initialize, also used as the source prefix in every
            // member assignment.
            var dataTransferLowerCamelCaseName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name.ToCamelCase();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Initialize {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}" +
                $"protected void Initialize( {sourceCodeContextCopy.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} {dataTransferLowerCamelCaseName} ) {{" );

            sourceCodeContextCopy.IncreaseTab();

            // For a derived node the base class's Initialize runs first, so inherited members are
            // filled before this class's own. This relies on the base class exposing an Initialize
            // that accepts this argument, as the classes written by this method do.
            if (dataTransferDeclarationNodeBase.IsDerived)
            {
                stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}base.Initialize( {dataTransferLowerCamelCaseName} );" );
            }

            foreach(var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes ) 
            {
                WriteVariableInitializer( sourceCodeContextCopy, stringWriter, dataTransferLowerCamelCaseName, variableDeclarationNode );
            }

            // The list helper raises and lowers the tab on the context it receives. Here that is
            // the local copy, and its changes are balanced, so later lines keep this level.
            foreach(var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes ) 
            {
                WriteGenericListInitializer( sourceCodeContextCopy, stringWriter, dataTransferLowerCamelCaseName, genericListDeclarationNode );
            }

            // Restores the signature level so the method's closing brace lines up with its
            // declaration.
            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Primitive grammar types are assigned straight across. Any other type name is taken as
        /// another generated class and built through that class's parameterized constructor,
        /// guarded by a null test. For example, member Home with parameter order gives Home =
        /// order.Home == null ? null : new T( order.Home ); where T is the result of
        /// GetVariableType.
        /// </summary>
        private static void WriteVariableInitializer( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string dataTransferName, VariableDeclarationNode variableDeclarationNode )
        {
            switch( variableDeclarationNode.VariableType ) 
            {
                case "Date":
                case "Date?":
                case "Decimal":
                case "Decimal?":
                case "Integer":
                case "Integer?":
                case "YesNoQuestion":
                case "YesNoQuestion?":
                case "Text":
                case "Text?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}{variableDeclarationNode.VariableName} = {dataTransferName}.{variableDeclarationNode.VariableName};" );
                    break;

                default:
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}" +
                        $"{variableDeclarationNode.VariableName} = {dataTransferName}.{variableDeclarationNode.VariableName} == null ? " +
                        $"null : new {GetVariableType( variableDeclarationNode.VariableType )}( {dataTransferName}.{variableDeclarationNode.VariableName} );" );
                    break;
            }
        }

        /// <summary>
        /// Lists of primitive types other than YesNoQuestion are assigned directly. The other lists
        /// are wrapped in a null test and projected with Select into a new list. Each YesNoQuestion
        /// element is cast explicitly to bool, matching the List&lt;bool&gt; property, and each
        /// element of any other type is passed to that type's constructor. When the source list is
        /// null the property keeps its default.
        /// </summary>
        private static void WriteGenericListInitializer( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string dataTransferName, GenericListDeclarationNode genericListDeclarationNode )
        {
            // Switches on the element type's name, not on the list member's own type.
            switch( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ) 
            {
                case "Date":
                case "Date?":
                case "Decimal":
                case "Decimal?":
                case "Integer":
                case "Integer?":
                case "Text":
                case "Text?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = {dataTransferName}.{genericListDeclarationNode.VariableName};" );
                    break;

                case "YesNoQuestion":
                case "YesNoQuestion?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( {dataTransferName}.{genericListDeclarationNode.VariableName} != null ) {{" );
                    // The tab change is made on the caller's context. The DecreaseTab below
                    // restores it before the closing brace, so the caller's next line is not
                    // shifted.
                    sourceCodeContext.IncreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = {dataTransferName}.{genericListDeclarationNode.VariableName}" +
                        ".Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();" );

                    sourceCodeContext.DecreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
                    break;

                default:
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( {dataTransferName}.{genericListDeclarationNode.VariableName} != null ) {{" );
                    sourceCodeContext.IncreaseTab();

                    // For element type T this writes Select( entity => new T( entity ) ).ToList(),
                    // where entity is only the lambda parameter in the generated code.
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}{genericListDeclarationNode.VariableName} = " +
                        $"{dataTransferName}.{genericListDeclarationNode.VariableName}.Select( entity => new {GetVariableType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )}( entity ) ).ToList();" );
                    sourceCodeContext.DecreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
                    break;
            }
        }

        /// <summary>
        /// Writes the reverse mapping: a public static Convert that takes an instance of this class
        /// and returns an object of the aliased counterpart type, or null for a null argument.
        /// </summary>
        private static void WriteConvertMethod( StringWriter stringWriter, 
            SourceCodeContext sourceCodeContext, 
            DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// Convert from Service Entity {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}/// </summary>" );
            var dataTransferLowerCamelCaseName = dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name.ToCamelCase();
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}" +
                $"public static {sourceCodeContextCopy.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} " +
                $"Convert( {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} {dataTransferLowerCamelCaseName} ) " +
                "{" );

            sourceCodeContextCopy.IncreaseTab();

            // This null guard lets callers, including the nested-member conversions written below,
            // pass null without a check of their own.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}if ( {dataTransferLowerCamelCaseName} == null ) {{" );

            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return null;" );

            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
            stringWriter.WriteLine();

            // A derived class does not create its own object. It takes the result of the base
            // type's Convert, which fills the inherited members, casts it to this class's alias
            // type, and then sets only its own members. For node Order, project Acme and base
            // Entity this writes var rehydratedOrder = ( AcmeOrder )Entity.Convert( order );. A
            // non-derived class instead creates the counterpart with its parameterless
            // constructor.
            if ( dataTransferDeclarationNodeBase.IsDerived ) 
            {
                stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}" +
                    $"var rehydrated{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} = ( " +
                    $"{sourceCodeContextCopy.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} ){dataTransferDeclarationNodeBase.BaseTypeQualifiedNameNode.Name}.Convert( {dataTransferLowerCamelCaseName} );" );
            }
            else 
            {
                stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}" +
                    $"var rehydrated{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} = " +
                    $"new {sourceCodeContextCopy.Project.ProjectName}{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}();" );
            }

            foreach(var variableDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.VariableDeclarationNodes ) 
            {
                // The node's Name builds the local variable rehydrated followed by that name,
                // while the camelCase name refers to the parameter.
                WriteVariableConvert( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name, dataTransferLowerCamelCaseName, variableDeclarationNode );
            }

            foreach(var genericListDeclarationNode in dataTransferDeclarationNodeBase.DataTransferBodyNode.GenericListDeclarationNodes ) 
            {
                WriteGenericListConvert( sourceCodeContextCopy, stringWriter, dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name, dataTransferLowerCamelCaseName, genericListDeclarationNode );
            }

            // A blank line separates the member assignments from the return statement. No blank
            // line follows the method's closing brace, so the class's closing brace comes right
            // after it.
            stringWriter.WriteLine();
            // Returns the object that was created or obtained from the base Convert above, with
            // this class's members now set.
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}return rehydrated{dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name};" );

            sourceCodeContextCopy.DecreaseTab();

            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Primitive members are copied as they are. Any other type is converted through the member
        /// type's static Convert. A Convert written by WriteConvertMethod already returns null for
        /// null, so no guard is written here, unlike the ternary in WriteVariableInitializer.
        /// </summary>
        private static void WriteVariableConvert( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string dataTransferName, string camelCaseDataTransferName, VariableDeclarationNode variableDeclarationNode )
        {
            switch( variableDeclarationNode.VariableType ) 
            {
                case "Date":
                case "Date?":
                case "Decimal":
                case "Decimal?":
                case "Integer":
                case "Integer?":
                case "YesNoQuestion":
                case "YesNoQuestion?":
                case "Text":
                case "Text?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}rehydrated{dataTransferName}.{variableDeclarationNode.VariableName} = {camelCaseDataTransferName}.{variableDeclarationNode.VariableName};" );
                    break;

                default:
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}" +
                        $"rehydrated{dataTransferName}.{variableDeclarationNode.VariableName} = " +
                        $"{GetVariableType( variableDeclarationNode.VariableType )}" +
                        $".Convert( {camelCaseDataTransferName}.{variableDeclarationNode.VariableName} );" );
                    break;
            }
        }

        /// <summary>
        /// Mirrors WriteGenericListInitializer in the other direction. Bool elements are cast back
        /// to YesNoQuestion, and elements of other types go through the element type's Convert,
        /// passed to Select as a method group. When the source list is null the target property is
        /// not assigned.
        /// </summary>
        private static void WriteGenericListConvert( SourceCodeContext sourceCodeContext, StringWriter stringWriter, string dataTransferName, string camelCaseDataTransferName, GenericListDeclarationNode genericListDeclarationNode )
        {
            switch( genericListDeclarationNode.GenericListTypeNode.VariableType.Name ) 
            {
                case "Date":
                case "Date?":
                case "Decimal":
                case "Decimal?":
                case "Integer":
                case "Integer?":
                case "Text":
                case "Text?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}rehydrated{dataTransferName}.{genericListDeclarationNode.VariableName} = {camelCaseDataTransferName}.{genericListDeclarationNode.VariableName};" );
                    break;

                case "YesNoQuestion":
                case "YesNoQuestion?":
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( {camelCaseDataTransferName}.{genericListDeclarationNode.VariableName} != null ) {{" );
                    sourceCodeContext.IncreaseTab();

                    // The YesNoQuestion type is written with its full namespace because
                    // WriteUsingSection does not import that namespace.
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}rehydrated{dataTransferName}.{genericListDeclarationNode.VariableName} = " +
                        $"{camelCaseDataTransferName}.{genericListDeclarationNode.VariableName}.Select( boolean => ( VelroLor.Core.Common.Model.YesNoQuestion )boolean ).ToList();" );
                    
                    sourceCodeContext.DecreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
                    break;

                default:
                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}if ( {camelCaseDataTransferName}.{genericListDeclarationNode.VariableName} != null ) {{" );
                    sourceCodeContext.IncreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}" +
                        $"rehydrated{dataTransferName}.{genericListDeclarationNode.VariableName} = " +
                        $"{camelCaseDataTransferName}.{genericListDeclarationNode.VariableName}" +
                        $".Select( {GetVariableType( genericListDeclarationNode.GenericListTypeNode.VariableType.Name )}.Convert ).ToList();" );

                    sourceCodeContext.DecreaseTab();

                    stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
                    break;
            }
        }

        /// <summary>
        /// Callers lower the tab before calling, so the brace appears at the level of the line that
        /// opened the block.
        /// </summary>
        private static void WriteClosingBrace( StringWriter stringWriter, SourceCodeContext sourceCodeContext )
        {
            stringWriter.WriteLine( $"{string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Maps grammar type names to C# type names. Both YesNoQuestion and YesNoQuestion? map to
        /// bool, while the nullable Date, Decimal and Integer forms keep their question mark: Date?
        /// becomes DateTime? and Integer? becomes int?. Every other name, including the
        /// non-nullable primitives, Text and the names of other generated classes, goes to
        /// SyntaxReplacer.PerformKeywordReplacements, and its result is used as it stands.
        /// </summary>
        private static string GetVariableType( string variableType )
        {
            switch ( variableType )
            {
                case "YesNoQuestion":
                case "YesNoQuestion?":
                    return "bool";

                case "Date?":
                    return "DateTime?";

                case "Decimal?":
                    return "Decimal?";

                case "Integer?":
                    return "int?";

                default:
                    return SyntaxReplacer.PerformKeywordReplacements( variableType );
            }
        }
    }
}
