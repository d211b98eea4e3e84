/*
 * Generates the C# source text of a SOAP client for one service process and writes it to a file.
 * OutputClass builds the target path and calls WriteClassDefinition. That method appends to a
 * single StringWriter through helpers called in a fixed order: using directives, the namespace
 * opening, alias directives, the service interface, the client class, the inputs data contract,
 * the outputs data contract and the namespace closing brace. Each helper indents from its own
 * CreateCopy of the SourceCodeContext and pairs every IncreaseTab with a DecreaseTab.
 * GetServiceVariableType turns grammar type names into the property types that all generated
 * classes share.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// Holds no state; every member is static and receives the writer, the context and the nodes as
    /// parameters.
    /// </summary>
    public class RenravelSoapClientMethodWriter
    {
        /// <summary>
        /// Entry point for one SOAP service process: the path and the full source are computed
        /// before anything is written, so a failure while generating leaves no file behind.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            string fullOutputFilePath = PopulateOutputFilePath( sourceCodeContext, soapServiceProcessDeclarationNode );
            // The whole file is built in memory; FileWriter.Write below is the only output step.
            string source = WriteClassDefinition( sourceCodeContext, soapServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );

            FileWriter.Write( fullOutputFilePath, source );
        }

        /// <summary>
        /// Public and side-effect free on disk, so callers can obtain the generated text without
        /// writing a file. The returned string holds the usings at the context's starting
        /// indentation, followed by one namespace block.
        /// </summary>
        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            StringWriter stringWriter = new StringWriter();

            //      namespace {0}
            //      {
            //          
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            // The usings go before the namespace at the starting indentation; all tab changes
            // below are made on the copy, so the caller's context keeps its indentation.
            RenravelSoapClientMethodWriter.WriteUsingStatements( stringWriter, sourceCodeContextCopy );

            // The namespace comes from the qualified name's SOAP-reference namespace; "{{" is the
            // format escape that prints a single opening brace.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "namespace {0} {{", soapServiceProcessDeclarationNode.QualifiedNameNode.SoapServiceReferenceSpecificNamespace );
            // Everything written inside the namespace is indented one level deeper than the
            // namespace line.
            sourceCodeContextCopy.IncreaseTab();

            // Must be written first inside the namespace, because C# requires using directives and
            // aliases to come before any type declaration in the namespace block.
            RenravelSoapClientMethodWriter.WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode );
            // The interface, client, inputs and outputs classes follow in this order. Each call
            // writes a complete, balanced block, so swapping two of them only changes the layout
            // of the file.
            RenravelSoapClientMethodWriter.WriteServiceInterface( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode );
            RenravelSoapClientMethodWriter.WriteServiceClient( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );
            RenravelSoapClientMethodWriter.WriteServiceInputs( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode, serviceProcessInputsNode );
            RenravelSoapClientMethodWriter.WriteServiceOutputs( sourceCodeContextCopy, stringWriter, soapServiceProcessDeclarationNode, serviceProcessOutputsNode );

            // Undoes the tab from the namespace opening, so the closing brace lines up with the
            // "namespace" line.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
            
            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds the target path with hard-coded backslash separators. Example: OutputPath "Out",
        /// library "Shop", owner "Orders" and name "Submit" give
        /// "Out\Library\Shop\SoapServiceReference\Orders\Client\SubmitClient.cs". The library
        /// segment depends on Build.IsImplementation.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            return String.Format( "{0}\\Library\\{1}\\SoapServiceReference\\{2}\\Client\\{3}Client.cs",
                                    sourceCodeContext.OutputPath,
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation ),
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName,
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.Name );
        }
        
        /// <summary>
        /// Writes six fixed using directives and two that depend on the project. For example,
        /// ProjectName "Shop" yields "using Shop.Model;" and "using Shop.Process;". A blank line
        /// follows as a separator.
        /// </summary>
        private static void WriteUsingStatements( StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy )
        {
            //      using System;
            //      using System.Collections.Generic;
            //      using System.ServiceModel;
            //      using System.Linq;
            //      using System.Runtime.Serialization;
            //      using VelroLor.Core.Common.Model;
            //      using {0}.Model;
            //      using {0}.Process;
            //      
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            // Uses the WriteLine format overload, so only the project name is substituted into the
            // directive text.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Process;", sourceCodeContextCopy.Project.ProjectName );

            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the declaration's own uses statements, then an alias that makes
        /// "ValidationResultServiceModel" resolve to the project's service-model ValidationResult.
        /// The inputs and outputs classes depend on this alias, since GetServiceVariableType
        /// renames ValidationResult to ValidationResultServiceModel, and the outputs constructor
        /// creates a List of that type.
        /// </summary>
        private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            // Write rather than WriteLine: the generated uses text is copied as is, including
            // whatever line endings it already carries.
            stringWriter.Write( soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.GenerateSource( sourceCodeContext ) );

            // The alias target is built from ProjectName. With "Shop", the alias points to
            // Shop.Service.Model.ValidationResult.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                                    "using ValidationResultServiceModel = {0}.Service.Model.ValidationResult;", sourceCodeContext.Project.ProjectName );

            stringWriter.WriteLine();
        }
        
        /// <summary>
        /// Emits a partial interface named "I" plus the owner name, with one operation. Because it
        /// is partial, other declarations of the same interface can add more operations. With
        /// ServiceMethod "Submit", the operation reads "SubmitServiceOutputs Submit(
        /// SubmitServiceInputs inputs, bool isEvent );".
        /// </summary>
        private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            //      /// <summary>
            //      ///  
            //      /// {0} Service Interface
            //      ///  
            //      /// </summary>
            //      public partial interface I{0} {
            //          [OperationContract( Action = "{1}", ReplyAction = "{2}" )]
            //          {3}ServiceOutputs {3}( {3}ServiceInputs inputs, bool isEvent );
            //      }
            //
            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Interface", soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial interface I{0} {{", soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            sourceCodeContextCopy.IncreaseTab();

            // The escaped quotes put the body's ServiceAction and ServiceReplyAction into the
            // generated attribute as string literals.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[OperationContract( Action = \"{0}\", ReplyAction = \"{1}\" )]", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAction, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceReplyAction );
            // ServiceMethod fills both placeholders, so the operation name and the prefix of its
            // data-contract types are always the same.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}ServiceOutputs {1}( {0}ServiceInputs inputs, bool isEvent );", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the partial client class named after the owner, with two overloads of the service
        /// method. The first takes the process inputs and the second calls the channel.
        /// </summary>
        private static void WriteServiceClient( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {
            //      /// <summary>
            //      ///
            //      /// {0} Service Client
            //      /// 
            //      /// </summary>
            //      public partial class {0}Client {
            //          public {1}Outputs {2}( {1}Inputs inputs, bool isEvent ) {
            //              var serviceInputs = new {2}ServiceInputs( inputs );
            //              var serviceOutputs = {2}( serviceInputs, isEvent );
            //
            //              return {2}ServiceOutputs.Convert( serviceOutputs ?? new {2}ServiceOutputs() );
            //          }
            //
            //          public {2}ServiceOutputs {2}( {2}ServiceInputs inputs, bool isEvent ) {
            //              return base.Channel.{2}( inputs, isEvent );
            //          }
            //      }
            //

            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Client", soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial class {0}Client {{", soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            sourceCodeContextCopy.IncreaseTab();

            // The converting overload is written before the channel overload, and each one handles
            // its own indentation on the shared copy.
            CreateServiceMethod(stringWriter, sourceCodeContextCopy, soapServiceProcessDeclarationNode);
            WriteChannelMethod(stringWriter, sourceCodeContextCopy, soapServiceProcessDeclarationNode);

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "}" );

            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the public overload that callers of the process use. It wraps the process inputs
        /// in the service inputs type, sends them through the channel overload and converts the
        /// reply back. With ProcessSpecificName "SubmitOrder" and ServiceMethod "Submit", the
        /// signature is "public SubmitOrderOutputs Submit( SubmitOrderInputs inputs, bool isEvent
        /// )".
        /// </summary>
        private static void CreateServiceMethod(StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode)
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public {0}Outputs {1}( {0}Inputs inputs, bool isEvent ) {{",
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "var serviceInputs = new {0}ServiceInputs( inputs );",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            // The generated call passes a SubmitServiceInputs-style argument, so C# overload
            // resolution picks the channel overload, not this method itself.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "var serviceOutputs = {0}( serviceInputs, isEvent );",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine();
            // A null reply is replaced by a new, empty outputs object before Convert runs. Convert
            // therefore never sees null here, and the empty object still gets its Validations list
            // from the outputs constructor.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "return {0}ServiceOutputs.Convert( serviceOutputs ?? new {0}ServiceOutputs() );",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the overload whose signature matches the interface operation, forwarding the call
        /// to base.Channel. No blank line follows, because WriteServiceClient writes the class's
        /// closing brace next.
        /// </summary>
        private static void WriteChannelMethod(StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode)
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public {0}ServiceOutputs {1}( {0}ServiceInputs inputs, bool isEvent ) {{",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "return base.Channel.{0}( inputs, isEvent );",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                  "}" );
        }

        /// <summary>
        /// Emits the [DataContract] inputs class. It has a parameterless constructor, a constructor
        /// that copies from the process inputs through Initialize, one [DataMember] property per
        /// input variable, and Initialize itself. Properties are named by MapToVariableName and
        /// read from the process inputs by VariableName.
        /// </summary>
        private static void WriteServiceInputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, ServiceProcessInputsNode serviceProcessInputsNode )
        {
            //      /// <summary>
            //      ///
            //      /// Service Inputs
            //      /// 
            //      /// </summary>
            //      [DataContract]
            //      public class {0}ServiceInputs : ServiceProcessInputs {
            //          public {0}ServiceInputs() {}
            //          
            //          public {0}ServiceInputs( {1}Inputs inputs ) {
            //              Initialize( inputs );
            //          }
            //          
            //          {2}
            //          
            //          private void Initialize( {1}Inputs inputs ) {
            //              {3}
            //          }
            //      }
            //

            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract]" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public class {0}ServiceInputs : ServiceProcessInputs {{", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public {0}ServiceInputs() {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public {0}ServiceInputs( {1}Inputs inputs ) {{",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod, soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "Initialize( inputs );" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                    "}" );
            stringWriter.WriteLine();

            // The first pass over the input variables only declares the properties. The same nodes
            // are visited again in the same order below to write Initialize.
            foreach ( VariableDeclarationNode variableDeclarationNodes in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {

                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember]" );

                // FETCH VARIABLE TYPE
                string variableType = GetServiceVariableType( variableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                // A non-null ListDeclarationNode marks a list, and the property becomes List<T>,
                // where T comes from ListType through GetServiceVariableType.
                if ( variableDeclarationNodes.ListDeclarationNode != null )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                            "public List<{0}> {1} {{ get; set; }}", variableType, variableDeclarationNodes.MapToVariableName );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) +
                                            "public {0} {1} {{ get; set; }}", variableType, variableDeclarationNodes.MapToVariableName );
                }
            }
            stringWriter.WriteLine();

            // Initialize is private. It is only called from the generated constructor that takes
            // the process inputs.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "private void Initialize( {0}Inputs inputs ) {{",
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            // Each statement in the body assigns a service-side property from the same-named
            // process-side value, converting it according to the cases below.
            sourceCodeContextCopy.IncreaseTab();

            // NOTE: put all the initialization logic here
            foreach ( VariableDeclarationNode variableDeclarationNodes in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                // FETCH VARIABLE TYPE
                string variableType = GetServiceVariableType( variableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( variableDeclarationNodes.ListDeclarationNode != null )
                {
                    // This is tested on the raw ListType before the converted type is checked. It
                    // emits a per-element cast to bool, and a null source list stays null rather
                    // than failing inside Select.
                    if ( variableDeclarationNodes.ListType == "YesNoQuestion" )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                                "{0} = inputs.{1} == null ? null : inputs.{1}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();",
                                                variableDeclarationNodes.MapToVariableName, variableDeclarationNodes.VariableName );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                                "{0} = inputs.{1} == null ? null : inputs.{1}.Select( entity => new {2}( entity ) ).ToList();",
                                                variableDeclarationNodes.MapToVariableName, variableDeclarationNodes.VariableName, variableType );
                    }
                    else
                    {
                        // Any other list is assigned directly, with no per-element conversion and
                        // no null check.
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                                "{0} = inputs.{1};", variableDeclarationNodes.MapToVariableName, variableDeclarationNodes.VariableName );
                    }
                }
                else if ( variableType.EndsWith( "ServiceModel" ) && variableDeclarationNodes.VariableType != "YesNoQuestion" )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "{0} = inputs.{1} == null ? null : new {2}( inputs.{1} );",
                                            variableDeclarationNodes.MapToVariableName, variableDeclarationNodes.VariableName, variableType );
                }
                else
                {
                    // Covers every remaining scalar, such as primitives and the nullable keyword
                    // types, which are assigned without conversion.
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "{0} = inputs.{1};", variableDeclarationNodes.MapToVariableName, variableDeclarationNodes.VariableName );
                }
            }

            // The first DecreaseTab closes Initialize. The second one closes the class, so both
            // braces line up with their openers.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the [DataContract] outputs class. Its constructor sets Validations, and it has one
        /// [DataMember] property per output variable. A static Convert method builds the process
        /// outputs with an object initializer. Convert maps in the opposite direction from
        /// Initialize: it reads MapToVariableName from the service object and assigns VariableName
        /// on the process object.
        /// </summary>
        private static void WriteServiceOutputs( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, ServiceProcessOutputsNode serviceProcessOutputsNode )
        {

            //      /// <summary>
            //      ///
            //      /// Service Outputs
            //      /// 
            //      /// </summary>
            //      [DataContract]
            //      public class {0}ServiceOutputs : ServiceProcessOutputs {
            //          public {0}ServiceOutputs() {
            //              Validations = new List<ValidationResultServiceModel>();
            //          }
            //          
            //          {2}
            //          
            //          public static {1}Outputs Convert( {0}ServiceOutputs outputs ) {
            //              return new {1}Outputs {
            //                  {3}
            //              };
            //          }
            //      }
            //

            SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract]" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public class {0}ServiceOutputs : ServiceProcessOutputs {{",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) +
                                    "public {0}ServiceOutputs() {{",
                                    soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            // The ValidationResultServiceModel alias written in WriteInternalUsingSection makes
            // this type name resolve. Because it is set here, the empty fallback object created in
            // the client method also has a list.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "Validations = new List<ValidationResultServiceModel>();" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
            stringWriter.WriteLine();

            // Declares the output properties in the same way as the inputs class, with the same
            // list and type rules.
            foreach ( VariableDeclarationNode variableDeclarationNodes in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember]" );

                // FETCH VARIABLE TYPE
                string variableType = GetServiceVariableType( variableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( variableDeclarationNodes.ListDeclarationNode != null )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "public List<{0}> {1} {{ get; set; }}", variableType, variableDeclarationNodes.MapToVariableName );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "public {0} {1} {{ get; set; }}", variableType, variableDeclarationNodes.MapToVariableName );
                }
            }

            stringWriter.WriteLine();
            // With ProcessSpecificName "SubmitOrder" and ServiceMethod "Submit", this gives
            // "public static SubmitOrderOutputs Convert( SubmitServiceOutputs outputs )".
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "public static {0}Outputs Convert( {1}ServiceOutputs outputs ) {{",
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
            sourceCodeContextCopy.IncreaseTab();

            // The object initializer is opened here. The loop below writes its member assignments,
            // one per output variable.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "return new {0}Outputs {{",
                                    soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
            sourceCodeContextCopy.IncreaseTab();

            // Each assignment is first built as a string without punctuation, so the comma
            // decision at the end can treat all cases the same way.
            foreach ( VariableDeclarationNode variableDeclarationNodes in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                string assignmentString;

                // FETCH VARIABLE TYPE
                string variableType = GetServiceVariableType( variableDeclarationNodes, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( variableDeclarationNodes.ListDeclarationNode != null )
                {
                    if ( variableDeclarationNodes.ListType == "YesNoQuestion" )
                    {
                        // The reverse of the inputs cast: each bool is cast back to YesNoQuestion,
                        // and a null list stays null.
                        assignmentString = String.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( boolean => ( YesNoQuestion )boolean ).ToList()",
                                                            variableDeclarationNodes.VariableName, variableDeclarationNodes.MapToVariableName );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        // Passes the element type's static Convert as a method group to Select.
                        // For example, variableType "OrderServiceModel" gives "Orders =
                        // outputs.OrderItems == null ? null : outputs.OrderItems.Select(
                        // OrderServiceModel.Convert ).ToList()".
                        assignmentString = String.Format( "{0} = outputs.{1} == null ? null : outputs.{1}.Select( {2}.Convert ).ToList()",
                                                            variableDeclarationNodes.VariableName, variableDeclarationNodes.MapToVariableName, variableType );
                    }
                    else
                    {
                        assignmentString = String.Format( "{0} = outputs.{1}",
                                                            variableDeclarationNodes.VariableName, variableDeclarationNodes.MapToVariableName );
                    }
                }
                else if ( variableType.EndsWith( "ServiceModel" ) && variableDeclarationNodes.VariableType != "YesNoQuestion" )
                {
                    // Unlike the list case, no null check is emitted here: the value is passed
                    // directly to the service model's static Convert, whatever it is.
                    assignmentString = String.Format( "{0} = {2}.Convert( outputs.{1} )",
                                                        variableDeclarationNodes.VariableName, variableDeclarationNodes.MapToVariableName, variableType );
                }
                else
                {
                    assignmentString = String.Format( "{0} = outputs.{1}",
                                                        variableDeclarationNodes.VariableName, variableDeclarationNodes.MapToVariableName );
                }

                // Only the entry equal to Last() is written without a trailing comma. With no
                // output variables, the loop body never runs, so Last() is never called on an
                // empty sequence and the initializer stays empty.
                if ( variableDeclarationNodes == serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Last() )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "{0}", assignmentString );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                            "{0},", assignmentString );
                }
            }
            
            // Three closings follow in order: the initializer with "};", then Convert, then the
            // class. No blank line is written, because WriteClassDefinition closes the namespace
            // right after.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "};" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + 
                                    "}" );
        }

        /// <summary>
        /// Chooses the property type for one variable. It uses ListType for lists and VariableType
        /// for scalars. A name becomes "&lt;name&gt;ServiceModel" when an Entity uses statement's
        /// fully-qualified name ends with "." plus that name, or when the name is ValidationResult,
        /// but never for YesNoQuestion. Every other name goes through keyword replacement and then
        /// the primitive mapping.
        /// </summary>
        private static string GetServiceVariableType(VariableDeclarationNode variableDeclarationNode, List<UsesStatementNode> usesStatementNodes )
        {
            string variableType;

            if ( variableDeclarationNode.ListDeclarationNode != null )
            {
                // Check for an entity within the uses statement
                if (( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.ListType ) ) || variableDeclarationNode.ListType == "ValidationResult") &&
                    variableDeclarationNode.ListType != "YesNoQuestion" )
                {
                    // Example: an Entity uses statement for "Shop.Model.Customer" and ListType
                    // "Customer" give "CustomerServiceModel". The leading dot in the suffix test
                    // keeps "Shop.Model.VipCustomer" from matching "Customer".
                    variableType = String.Format( "{0}ServiceModel", variableDeclarationNode.ListType );
                }
                else
                {
                    // A non-entity element type is passed through SyntaxReplacer and then through
                    // the string overload below.
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                }
            }
            else
            {
                if (( usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "." + variableDeclarationNode.VariableType ) ) || variableDeclarationNode.VariableType == "ValidationResult") &&
                    variableDeclarationNode.VariableType != "YesNoQuestion" )
                {
                    // The scalar branch follows the same rule as the list branch. For example,
                    // VariableType "ValidationResult" gives "ValidationResultServiceModel", which
                    // the alias written in the namespace resolves.
                    variableType = String.Format( "{0}ServiceModel", variableDeclarationNode.VariableType );
                }
                else
                {
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
                }
            }

            return variableType;
        }

        /// <summary>
        /// This overload maps four grammar type names to C# types. Any other name is returned
        /// unchanged, so names that are already C# types pass through as they are.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch( variableType )
            {
                // YesNoQuestion becomes a plain bool. The Initialize and Convert code above adds
                // explicit casts for lists of this type.
                case "YesNoQuestion":
                    return "bool";

                case "NullableDate":
                    return "DateTime?";

                case "NullableDecimal":
                    return "Decimal?";

                case "NullableInteger":
                    return "int?";

                // Any name not listed, including names already changed by SyntaxReplacer, is
                // returned as it is.
                default:
                    return variableType;
            }
        }
    }
}
