/*
 * Generates the C# source of a gRPC client file for one service process declaration and writes it
 * under the build output folder. WriteClassDefinition builds the whole text in one StringWriter by
 * calling the section writers in a fixed order: outer using lines, a namespace, alias usings, a
 * service interface, a partial client class, then the inputs and outputs data-contract classes.
 * The inputs and outputs writers both turn each declared variable into a serialized member, using
 * GetServiceVariableType to map grammar type names to service-side type names. Indentation comes
 * from a SourceCodeContext whose tab level is raised and lowered in matched pairs around each
 * nested brace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    public class RenravelGrpcClientMethodWriter
    {
        /// <summary>
        /// Entry point for one declaration. It first computes the target path, then renders the
        /// full file text, and only then hands both to FileWriter.Write, so a failure while
        /// rendering happens before anything is written.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode)
        {
            var outputPath = PopulateOutputFilePath( sourceCodeContext, grpcServiceProcessDeclarationNode );
            var classDefinition = WriteClassDefinition( sourceCodeContext, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );
            FileWriter.Write( outputPath, classDefinition );
        }

        /// <summary>
        /// Renders the complete file as a string without touching disk, so the text can be produced
        /// on its own. Everything after the outer using lines is wrapped in a namespace block whose
        /// closing brace is written last. The sections are emitted in a fixed order, and the
        /// client's wrapper method refers to the inputs and outputs classes written after it.
        /// </summary>
        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            var stringWriter = new StringWriter();
            // All tab changes in this method go through the CreateCopy result. The single
            // IncreaseTab after the namespace line is matched by the DecreaseTab before the
            // closing brace, so both braces line up at the starting indentation.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            WriteUsingStatements( stringWriter, sourceCodeContextCopy );
            // The doubled brace is string.Format's escape for a literal "{", so the emitted line
            // ends with an opening brace that the final WriteLine at the end of this method
            // closes.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.GrpcServiceReferenceSpecificNamespace );
            sourceCodeContextCopy.IncreaseTab();

            // The alias usings are written inside the namespace block, after the opening brace, so
            // they come after the outer using lines and before the first type.
            WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );
            WriteServiceInterface( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode );
            WriteServiceClient( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );
            WriteServiceInputs( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessInputsNode );
            WriteServiceOutputs( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessOutputsNode );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds the output path by appending segments with backslash separators. For example,
        /// with OutputPath "out", library name "Lib", OwnerName "Orders" and Name "Place", the
        /// result is out\Library\Lib\GrpcServiceReference\Orders\Client\PlaceClient.cs. The library
        /// segment depends on whether the build is an implementation build.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode )
        {
            var libraryPath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
            // GetLibraryName receives the build's IsImplementation flag, so the same declaration
            // can land in a different library folder depending on the kind of build.
            var libraryName = grpcServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            libraryPath = string.Format( "{0}\\{1}", libraryPath, libraryName );
            libraryPath = string.Format( "{0}\\GrpcServiceReference", libraryPath );
            libraryPath = string.Format( "{0}\\{1}", libraryPath, grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            return string.Format( "{0}\\Client\\{1}Client.cs", libraryPath, grpcServiceProcessDeclarationNode.QualifiedNameNode.Name );
        }

        /// <summary>
        /// Writes the fixed using lines at the top of the generated file, before the namespace
        /// opens. Blank lines split them into groups: system namespaces, the core model,
        /// protobuf-net, and the project's own namespaces.
        /// </summary>
        private static void WriteUsingStatements( StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            // System.ServiceModel supplies the OperationContract attribute placed on the generated
            // interface method. System.Runtime.Serialization supplies the DataContract and
            // DataMember attributes used on the inputs and outputs classes.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ProtoBuf;" );
            // ProtoBuf.WellKnownTypes provides the Timestamp type used for the External backing
            // properties that the inputs and outputs writers emit for DateTime members.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ProtoBuf.WellKnownTypes;" );
            stringWriter.WriteLine();
            // The project name is substituted into both lines, so each generated file imports that
            // project's Model and Process namespaces.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Process;", sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the declaration's own uses statements, followed by type aliases that point at the
        /// project's Service.Model namespace. Most of the aliases are conditional on the declared
        /// variable types. The ValidationResult alias at the end is unconditional.
        /// </summary>
        private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            // GenerateSource renders the uses statements declared in the process body. Its text is
            // written as-is, with no extra indentation or newline added here.
            stringWriter.Write( grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.GenerateSource( sourceCodeContext ) );

            // The test compares the exact type string "Currency?", checking inputs first and then
            // outputs. A variable typed "Currency?" triggers only this NullableCurrency alias and
            // not the plain Currency alias below, because the comparisons are exact equality.
            if( serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency?" ) || serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency?" ) )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using NullableCurrency = {0}.Service.Model.NullableCurrency;", sourceCodeContext.Project.ProjectName );
            }

            // This fires only when some variable's type is exactly "Currency". When the inputs and
            // outputs use both Currency and "Currency?", both aliases are written.
            if( serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" ) || serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists( variableDeclaration => variableDeclaration.VariableType == "Currency" ) )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Currency = {0}.Service.Model.Currency;", sourceCodeContext.Project.ProjectName );
            }

            // Like the currency aliases, the Test, ALDENORFile and SecuredText aliases are written
            // only when some input or output uses that exact type name. This avoids aliases that
            // point at types the file never touches.
            if (serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "Test") || serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "Test"))
            {
                stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Test = {0}.Service.Model.Test;", sourceCodeContext.Project.ProjectName);
            }

            if (serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "ALDENORFile") || serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "ALDENORFile"))
            {
                stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ALDENORFile = {0}.Service.Model.ALDENORFile;", sourceCodeContext.Project.ProjectName);
            }

            if (serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "SecuredText") || serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Exists(variableDeclaration => variableDeclaration.VariableType == "SecuredText"))
            {
                stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using SecuredText = {0}.Service.Model.SecuredText;", sourceCodeContext.Project.ProjectName);
            }

            // This alias is written for every file because the outputs constructor emitted later
            // always initializes Validations with a List of ValidationResultServiceModel.
            // GetServiceVariableType also maps ValidationResult variables to that same name.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ValidationResultServiceModel = {0}.Service.Model.ValidationResult;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
        }

        private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Interface", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName);
            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // The doubled brace becomes a literal "{". IncreaseTab below indents the operation one
            // level inside it, and DecreaseTab restores the level before the closing brace.
            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial interface I{0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName);
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine("".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[OperationContract]" );
            // ServiceMethod is used twice: as the prefix of both type names and as the method
            // name. For ServiceMethod "PlaceOrderProcess", this line emits
            // "PlaceOrderProcessServiceOutputs PlaceOrderProcess( PlaceOrderProcessServiceInputs
            // inputs );".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}ServiceOutputs {1}( {0}ServiceInputs inputs );", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the partial client class named from the owner name. The class body holds two
        /// methods: the public wrapper, written first, and the channel method it calls, written
        /// second.
        /// </summary>
        private static void WriteServiceClient( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Client", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial class {0}Client {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            sourceCodeContextCopy.IncreaseTab();

            CreateServiceMethod(stringWriter, sourceCodeContextCopy, grpcServiceProcessDeclarationNode);
            WriteChannelMethod( stringWriter, sourceCodeContextCopy, grpcServiceProcessDeclarationNode );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the public wrapper that accepts the process-level Inputs type. In the generated
        /// code, the wrapper stamps IsServiceEvent onto the inputs, wraps them in the service
        /// inputs class, calls the channel method, and converts the reply back to the process-level
        /// Outputs type.
        /// </summary>
        private static void CreateServiceMethod(StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode)
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}Outputs {1}( {0}Inputs inputs, bool isServiceEvent ) {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            // The flag must be set before the ServiceInputs constructor runs, because that
            // constructor's Initialize copies inputs.IsServiceEvent into IsEvent.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "inputs.IsServiceEvent = isServiceEvent;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceInputs = new {0}ServiceInputs( inputs );", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod);
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceOutputs = {0}( serviceInputs );", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod);
            stringWriter.WriteLine();

            // When the channel call returns null, a freshly constructed ServiceOutputs is
            // converted in its place. That gives the caller an Outputs object instead of null,
            // built from an instance whose constructor has already set Validations to an empty
            // list.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return {0}ServiceOutputs.Convert( serviceOutputs ?? new {0}ServiceOutputs() );", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod);

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the method with the same signature as the interface operation. It forwards the
        /// service inputs unchanged to a call through a member named Service, which none of the
        /// methods in this writer emit.
        /// </summary>
        private static void WriteChannelMethod( StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceOutputs {1}( {0}ServiceInputs inputs ) {{", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Service.{0}( inputs );", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod);

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Emits the ServiceInputs data contract: a parameterless constructor, a constructor that
        /// copies from the process Inputs, the IsEvent member, one member per declared input, and a
        /// private Initialize method. Initialize maps each input's VariableName onto its
        /// MapToVariableName member.
        /// </summary>
        private static void WriteServiceInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // Replace removes every occurrence of "Process" from ServiceMethod, not just a
            // trailing one. So "PlaceOrderProcess" gives the contract name
            // "PlaceOrderServiceInputs", while the class name written next keeps the full
            // "PlaceOrderProcessServiceInputs".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract( Name = \"{0}\" )]", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod.Replace( "Process", string.Empty ) + "ServiceInputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceInputs : ServiceProcessInputs {{", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            // The parameterless constructor leaves every member at its default. The second
            // constructor fills the members from a process Inputs object through Initialize.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs() {{}}", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs( {1}Inputs inputs ) {{", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Initialize( inputs );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // IsEvent always takes data member order 1, so the numbering for declared inputs
            // starts at 2.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember( Name = \"IsEvent\", Order = 1 )]" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public bool IsEvent { get; set; }" );

            // Each declared input takes the next order number, in declaration order. A member
            // mapped to the name "Validations" is written with Order 1 instead of the counter
            // value, but the counter still advances after it in this loop.
            var order = 2;
            foreach( var variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                stringWriter.WriteLine();
                var serviceVariableType = GetServiceVariableType( variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                // Contains matches both "Decimal" and "Decimal?", the latter coming from
                // NullableDecimal through the type switch. Only those members get the extra
                // protobuf-net CompatibilityLevel attribute alongside DataMember.
                if (serviceVariableType.Contains("Decimal"))
                {
                    stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[DataMember( Name = \"{0}\", Order = {1} ), CompatibilityLevel( CompatibilityLevel.Level240 )]", variableDeclarationNode.MapToVariableName, variableDeclarationNode.MapToVariableName.Equals( "Validations" ) ? 1 : order);
                }
                else stringWriter.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "[DataMember( Name = \"{0}\", Order = {1} )]", variableDeclarationNode.MapToVariableName, variableDeclarationNode.MapToVariableName.Equals( "Validations" ) ? 1 : order);

                // List inputs whose element type maps to DateTime are exposed in two parts. An
                // External List of Timestamp property directly follows the DataMember attribute,
                // so that property is the member that gets serialized. A List of DateTime property
                // then converts to and from it on every get and set.
                if( variableDeclarationNode.ListDeclarationNode != null )
                {
                    if (serviceVariableType.Contains("DateTime"))
                    {
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<Timestamp> External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName );
                        stringWriter.WriteLine();

                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", serviceVariableType, variableDeclarationNode.MapToVariableName );
                        sourceCodeContext.IncreaseTab();
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0} == null ? null : External{0}.Select( timestamp => ( DateTime ) timestamp ).ToList(); }}", variableDeclarationNode.MapToVariableName );
                        // Each DateTime's kind is relabelled as Utc with SpecifyKind before it is
                        // cast to Timestamp. SpecifyKind changes only the kind flag, not the clock
                        // value. A null list stays null in both directions.
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value == null ? null : value.Select( datetime => ( Timestamp ) DateTime.SpecifyKind( datetime, DateTimeKind.Utc ) ).ToList(); }}", variableDeclarationNode.MapToVariableName );
                        sourceCodeContext.DecreaseTab();
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
                    }
                }
                else if (serviceVariableType.Contains("DateTime"))
                {
                    // A single DateTime member gets the same split into two properties. The
                    // backing type is "Timestamp?" when the mapped type ends in "?". For example,
                    // NullableDate maps to "DateTime?", so the backing property becomes
                    // "Timestamp? External" plus the member name.
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Timestamp{1} External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName, serviceVariableType.EndsWith( "?" ) ? "?" : string.Empty);
                    stringWriter.WriteLine();

                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", serviceVariableType, variableDeclarationNode.MapToVariableName);
                    sourceCodeContext.IncreaseTab();
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", variableDeclarationNode.MapToVariableName);
                    // The setter text is chosen by nullability. For "DateTime?", the value is
                    // relabelled as Utc only when HasValue is true, otherwise null is stored. For
                    // a plain DateTime, SpecifyKind is always applied.
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ( serviceVariableType.EndsWith( "?" ) ? "set {{ External{0} = value.HasValue ? DateTime.SpecifyKind( value.Value, DateTimeKind.Utc ) : value; }}" : "set {{ External{0} = DateTime.SpecifyKind( value, DateTimeKind.Utc ); }}" ), variableDeclarationNode.MapToVariableName );
                    sourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    stringWriter.WriteLine();
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
                }

                // The counter advances after every declared input, whichever branch wrote its
                // member.
                order++;
            }

            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "private void Initialize( {0}Inputs inputs ) {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();

            // The generated Initialize copies the event flag first. It then assigns each input
            // from the process Inputs property named by VariableName to the service member named
            // by MapToVariableName.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "IsEvent = inputs.IsServiceEvent;" );
            foreach (var variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                var serviceVariableType = GetServiceVariableType( variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                if( variableDeclarationNode.ListDeclarationNode != null )
                {
                    // The element-type check here uses the declared ListType, not the mapped
                    // service type. A YesNoQuestion list is cast element by element to bool,
                    // matching the List of bool member declared for it above.
                    if ( variableDeclarationNode.ListType == "YesNoQuestion" )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
                    }
                    else if ( serviceVariableType.EndsWith( "ServiceModel" ) || _serviceModelVariables.Contains( serviceVariableType ) )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( entity => new {2}( entity ) ).ToList();", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName, serviceVariableType );
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1};", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
                    }
                }
                else if( ( serviceVariableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" ) || _serviceModelVariables.Contains( serviceVariableType ) )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : new {2}( inputs.{1} );", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName, serviceVariableType );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1};", variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName );
                }
            }

            // Two DecreaseTab calls close, in order, the Initialize body and then the class body.
            // Each brace is written at the level it was opened at.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the ServiceOutputs data contract: a constructor that sets Validations to an empty
        /// list, one member per declared output, and a static Convert method. Convert maps each
        /// output back from MapToVariableName to VariableName on a new process-level Outputs
        /// object.
        /// </summary>
        private static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            // The contract name is formed the same way as for the inputs: every "Process" is
            // removed from ServiceMethod before "ServiceOutputs" is appended.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract( Name = \"{0}\" )]", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod.Replace( "Process", string.Empty ) + "ServiceOutputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceOutputs : ServiceProcessOutputs {{", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceOutputs() {{", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Validations = new List<ValidationResultServiceModel>();" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Order numbering starts at 2 here as well. A member mapped to "Validations" is
            // written with Order 1 and does not advance the counter. For outputs declared as A,
            // Validations, B, the orders are A=2, Validations=1, B=3.
            var order = 2;
            foreach (var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                var serviceVariableType = GetServiceVariableType(variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes);

                if (serviceVariableType.Contains("Decimal"))
                {
                    stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "[DataMember( Name = \"{0}\", Order = {1} ), CompatibilityLevel( CompatibilityLevel.Level240 )]", variableDeclarationNode.MapToVariableName, variableDeclarationNode.MapToVariableName.Equals("Validations") ? 1 : order);
                }
                else stringWriter.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "[DataMember( Name = \"{0}\", Order = {1} )]", variableDeclarationNode.MapToVariableName, variableDeclarationNode.MapToVariableName.Equals("Validations") ? 1 : order);

                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    if (serviceVariableType.Contains("DateTime"))
                    {
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<Timestamp> External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName);
                        stringWriter.WriteLine();

                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", serviceVariableType, variableDeclarationNode.MapToVariableName);
                        sourceCodeContext.IncreaseTab();
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0} == null ? null : External{0}.Select( timestamp => ( DateTime ) timestamp ).ToList(); }}", variableDeclarationNode.MapToVariableName );
                        // Unlike the inputs setter, this setter casts each DateTime straight to
                        // Timestamp without first relabelling its kind as Utc.
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value == null ? null : value.Select( datetime => ( Timestamp )datetime ).ToList(); }}", variableDeclarationNode.MapToVariableName);
                        sourceCodeContext.DecreaseTab();
                        stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
                    }
                }
                else if (serviceVariableType.Contains("DateTime"))
                {
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Timestamp{1} External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName, serviceVariableType.EndsWith( "?" ) ? "?" : string.Empty);
                    stringWriter.WriteLine();

                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", serviceVariableType, variableDeclarationNode.MapToVariableName);
                    sourceCodeContext.IncreaseTab();
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", variableDeclarationNode.MapToVariableName);
                    // The single-DateTime output setter stores the value directly, with no
                    // SpecifyKind call and no HasValue check for the nullable case.
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value; }}", variableDeclarationNode.MapToVariableName );
                    sourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine("".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                    stringWriter.WriteLine();
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", serviceVariableType, variableDeclarationNode.MapToVariableName );
                }

                if(!variableDeclarationNode.MapToVariableName.Equals("Validations"))
                    order++;
                stringWriter.WriteLine();
            }

            // Emits the static Convert method that builds the process Outputs from a
            // ServiceOutputs. The generated wrapper method passes it a non-null instance, either
            // the channel reply or a new empty ServiceOutputs.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static {0}Outputs Convert( {1}ServiceOutputs outputs ) {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return new {0}Outputs {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();

            // Each output becomes one member assignment inside an object initializer. The
            // conversions mirror the inputs' Initialize in reverse: bool back to YesNoQuestion,
            // each service model through its static Convert, and anything else copied directly.
            foreach( var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                var serviceVariableType = GetServiceVariableType( variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );
                string convertedOutputsValue;

                if( variableDeclarationNode.ListDeclarationNode != null )
                {
                    if ( variableDeclarationNode.ListType == "YesNoQuestion" )
                    {
                        convertedOutputsValue = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( boolean => ( YesNoQuestion )boolean ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                    }
                    else if( serviceVariableType.EndsWith( "ServiceModel" ) || _serviceModelVariables.Contains( serviceVariableType ) )
                    {
                        // The service type's Convert is passed as a method group to Select. Each
                        // element therefore goes through that type's static Convert, and a null
                        // list stays null.
                        convertedOutputsValue = string.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( {2}.Convert ).ToList()", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, serviceVariableType );
                    }
                    else
                    {
                        convertedOutputsValue = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                    }
                }
                else if( ( serviceVariableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" ) || _serviceModelVariables.Contains( serviceVariableType ) )
                {
                    // A single service-model output is passed through its type's Convert. Whatever
                    // that method returns for a null argument is what the Outputs member receives.
                    convertedOutputsValue = string.Format( "{0} = {2}.Convert( outputs.{1} )", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName, serviceVariableType );
                }
                else
                {
                    convertedOutputsValue = string.Format( "{0} = outputs.{1}", variableDeclarationNode.VariableName, variableDeclarationNode.MapToVariableName );
                }

                // Object-initializer entries need commas between them but none after the last one.
                // The last entry is found by reference comparison with the list's Last(). When
                // there are no outputs, the loop body never runs, Last() is never called, and the
                // initializer is empty.
                if( variableDeclarationNode == serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Last() )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}", convertedOutputsValue );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0},", convertedOutputsValue );
                }
            }

            // The three DecreaseTab calls close, in order, the object initializer (with "};"), the
            // Convert method, and the class. This returns the indentation to the level this method
            // started at.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Chooses the service-side type name for a variable, using the element type for lists and
        /// the variable type otherwise. A name gets the "ServiceModel" suffix when a uses statement
        /// of type "Entity" has a fully qualified name ending in "." plus that name, or when the
        /// name is ValidationResult, unless it is YesNoQuestion.
        /// </summary>
        private static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> usesStatementNodes )
        {
            string serviceVariableType;

            if( variableDeclarationNode.ListDeclarationNode != null )
            {
                // The match on "." plus the name means a uses statement for "Sales.Model.Customer"
                // marks the list element type "Customer" as an entity, giving
                // "CustomerServiceModel". A name that only shares a trailing substring, such as
                // "OrderCustomer", does not match, because the dot must come directly before the
                // name.
                if ( ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.ListType ) ) || variableDeclarationNode.ListType == "ValidationResult" ) && variableDeclarationNode.ListType != "YesNoQuestion" )
                {
                    serviceVariableType = string.Format( "{0}ServiceModel", variableDeclarationNode.ListType );
                }
                else
                {
                    // Anything that is not an entity goes through the keyword replacement first.
                    // The replaced name is then passed to the string overload below, which maps a
                    // few grammar type names to C# types.
                    serviceVariableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                }
            }
            else if( ( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.VariableType ) ) || variableDeclarationNode.VariableType == "ValidationResult" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
            {
                serviceVariableType = string.Format( "{0}ServiceModel", variableDeclarationNode.VariableType );
            }
            else
            {
                serviceVariableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
            }

            return serviceVariableType;
        }

        /// <summary>
        /// Maps four exact names to C# types and returns every other name unchanged. For example,
        /// "NullableInteger" becomes "int?" and "Currency" stays "Currency". Matching is by exact
        /// string, so case and any added characters must match.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch( variableType )
            {
                case "YesNoQuestion":
                    return "bool";

                case "NullableDate":
                    return "DateTime?";

                case "NullableDecimal":
                    return "Decimal?";

                case "NullableInteger":
                    return "int?";
            }

            return variableType;
        }

        /// <summary>
        /// Exact type names that the inputs and outputs writers treat like service models even
        /// without the "ServiceModel" suffix. Those writers build these values through constructors
        /// and convert them back through a static Convert. A name with a trailing "?" does not
        /// match, because lookup is by exact string.
        /// </summary>
        private static string[] _serviceModelVariables = new[] { "Sequence", "NullableCurrency", "Currency", "Test", "TestAssertion", "ALDENORFile", "SecuredText" };
    }
}
