/*
 * Generates the C# source of a client for one gRPC service process declaration, either as a
 * returned string or written to a computed file path. WriteClassDefinition drives the output in a
 * fixed order: using lines, the namespace, the declaration's own uses section, a service
 * interface, a client class, a service-inputs data contract and a service-outputs data contract.
 * Output variables named "Validations" are dropped once, and that filtered list is passed to every
 * later step. In every step the first remaining output becomes the generated method's return value
 * and each further output becomes an out parameter, so the First and Skip(1) calls spread across
 * the helpers must stay in step. Type names are resolved by GetServiceVariableType, which turns
 * entity references into ServiceModel types and maps a few grammar type names to C# types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// Holds only static methods and keeps no state; each helper receives the writer and the
    /// indentation context it should use.
    /// </summary>
    public class GrpcClientMethodWriter
    {
        /// <summary>
        /// Produces one client file per call. The path comes from PopulateOutputFilePath and the
        /// text from WriteClassDefinition, and both are computed from the same declaration before
        /// FileWriter.Write is called.
        /// </summary>
        public static void OutputClass( SourceCodeContext             sourceCodeContext
                                      , GrpcServiceProcessDeclarationNode  grpcServiceProcessDeclarationNode
                                      , ServiceProcessInputsNode            serviceProcessInputsNode
                                      , ServiceProcessOutputsNode           serviceProcessOutputsNode
                                      )
        {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, grpcServiceProcessDeclarationNode );

            var classDefinition = WriteClassDefinition( sourceCodeContext, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, serviceProcessOutputsNode );

            FileWriter.Write( outputFilePath, classDefinition );
        }

        /// <summary>
        /// Builds the whole client source in memory and returns it, so it can be used without
        /// touching the file system. Every step appends to one StringWriter in the order the
        /// generated file needs: the using lines must come before the namespace, and each of the
        /// four type writers emits one complete top-level block inside that namespace.
        /// </summary>
        public static string WriteClassDefinition( SourceCodeContext            sourceCodeContext
                                                 , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                                 , ServiceProcessInputsNode           serviceProcessInputsNode
                                                 , ServiceProcessOutputsNode          serviceProcessOutputsNode
                                                 )
        {
            var stringWriter = new StringWriter();

            // Indentation changes in this method and the helpers it calls go through the object
            // returned by CreateCopy, not through the caller's sourceCodeContext.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            WriteUsingStatements( stringWriter, sourceCodeContextCopy );

            // "".PadLeft(n) yields n spaces, which is how every generated line is indented. The
            // doubled brace is string.Format's escape and emits a single "{" that opens the
            // namespace block, closed at the end of this method.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.GrpcServiceReferenceSpecificNamespace );
            // The tab added here is removed just before the closing namespace brace, so the uses
            // section and all four generated types sit one level inside the namespace.
            sourceCodeContextCopy.IncreaseTab();

            WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode );

            // Outputs whose VariableName is exactly "Validations" (an ordinal, case-sensitive
            // comparison) are left out of the interface, the client and the outputs contract.
            // Order matters: the first element becomes the return value and the rest become out
            // parameters. Example: outputs Total, Validations, Lines give the list [Total, Lines],
            // so Total is returned and Lines becomes an out parameter.
            var variableDeclarationNodes = serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes
                                                                    .Where( variableDeclarationNode => variableDeclarationNode.VariableName != "Validations" )
                                                                    .ToList();

            WriteServiceInterface( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, variableDeclarationNodes );

            WriteServiceClient( sourceCodeContextCopy, stringWriter, grpcServiceProcessDeclarationNode, serviceProcessInputsNode, variableDeclarationNodes );

            // The inputs contract is built from the declared inputs alone; outputs never appear in
            // it.
            WriteServiceInputs( sourceCodeContextCopy
                              , stringWriter
                              , grpcServiceProcessDeclarationNode
                              , serviceProcessInputsNode
                              );

            WriteServiceOutputs( sourceCodeContextCopy
                               , stringWriter
                               , grpcServiceProcessDeclarationNode
                               , variableDeclarationNodes
                               );

            sourceCodeContextCopy.DecreaseTab();
            // The DecreaseTab just before brings the indentation back to the namespace line's
            // level, so this closing brace lines up with it.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds the client file path by appending backslash-separated segments to the output
        /// path. Example: OutputPath "gen", library name "Sales", OwnerName "Orders" and Name
        /// "Create" give gen\Library\Sales\GrpcServiceReference\Orders\Client\CreateClient.cs.
        /// GetLibraryName receives the build's IsImplementation flag, so the library segment is
        /// whatever it returns for that flag.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext           sourceCodeContext
                                                    , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                                    )
        {
            // build the output file path
            var outputFilePath = string.Format(       "{0}\\Library"
                                              ,       sourceCodeContext.OutputPath
                                              );

            // get the library name
            var libraryName = grpcServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            
            outputFilePath = string.Format(       "{0}\\{1}"
                                          ,       outputFilePath 
                                          ,       libraryName 
                                          );

            outputFilePath = string.Format(       "{0}\\GrpcServiceReference"
                                          ,       outputFilePath 
                                          );

            // The folder under GrpcServiceReference is named after OwnerName, so processes that
            // share an owner are written into the same folder tree.
            outputFilePath = string.Format(       "{0}\\{1}"
                                          ,       outputFilePath
                                          ,       grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName
                                          );

            // The file name uses Name rather than OwnerName, so each process of one owner gets its
            // own Client file in that shared folder.
            return string.Format( "{0}\\Client\\{1}Client.cs"
                                , outputFilePath
                                , grpcServiceProcessDeclarationNode.QualifiedNameNode.Name
                                );
        }

        /// <summary>
        /// Writes the using lines that every generated file starts with. Most are fixed; the last
        /// two name the project's Model and Process namespaces, e.g. ProjectName "Shop" yields
        /// using Shop.Model; and using Shop.Process;. The bare WriteLine calls only separate groups
        /// in the output.
        /// </summary>
        private static void WriteUsingStatements( StringWriter        stringWriter
                                                , SourceCodeContext   sourceCodeContextCopy
                                                )
        {
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            // System.ServiceModel supplies the OperationContract attribute the interface uses, and
            // System.Runtime.Serialization supplies DataContract and DataMember used by the inputs
            // and outputs classes.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Linq;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            stringWriter.WriteLine(); 
            // ProtoBuf.WellKnownTypes supplies the Timestamp type that DateTime properties are
            // stored as in both data contracts.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ProtoBuf.WellKnownTypes;" );
            stringWriter.WriteLine(); 
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Model;"   , sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Process;" , sourceCodeContextCopy.Project.ProjectName );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes whatever text the declaration's uses section generates for itself, followed by a
        /// blank line. It runs after the namespace is opened, so GenerateSource receives the
        /// context with the namespace tab already applied.
        /// </summary>
        private static void WriteInternalUsingSection( SourceCodeContext sourceCodeContext
                                                     , StringWriter stringWriter
                                                     , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                                     )
        {
            stringWriter.Write( grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode
                                                                 .GenerateSource( sourceCodeContext ) 
                              );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits a partial interface I{OwnerName} with one [OperationContract] method. Its return
        /// type and parameter list come from PopulateReturnValue and PopulateParameterDeclarations
        /// with the same arguments WriteChannelMethod passes, so the interface member and the
        /// client's channel method get identical signatures. Example: owner Orders, method Submit,
        /// one entity input Order mapped as order and no outputs give "void Submit(
        /// OrderServiceModel order );" inside interface IOrders.
        /// </summary>
        private static void WriteServiceInterface( SourceCodeContext         sourceCodeContext
                                                 , StringWriter           stringWriter
                                                 , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                                 , ServiceProcessInputsNode          serviceProcessInputsNode
                                                 , List<VariableDeclarationNode>     outputVariableDeclarationNodes
                                                 )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Interface", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            
            // The interface is named after the owner, not the process; being partial, it can merge
            // with other I{OwnerName} declarations in the same namespace and assembly.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial interface I{0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            sourceCodeContextCopy.IncreaseTab();

            // The attribute is written on its own line directly above the method, so it applies to
            // that single member.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[OperationContract]" );

            var returnVariableDefinition = PopulateReturnValue( outputVariableDeclarationNodes
                                                              , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes
                                                              );

            var parameterDeclarations = PopulateParameterDeclarations( serviceProcessInputsNode
                                                                     , outputVariableDeclarationNodes
                                                                     , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes
                                                                     );

            // write the method declaration 
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} {1}( {2} );" 
                                  , returnVariableDefinition
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  , parameterDeclarations 
                                  );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the partial class {OwnerName}Client with two overloads named after ServiceMethod:
        /// one taking the whole {ProcessSpecificName}Inputs object, written by WriteServiceMethod,
        /// and one taking inputs and extra outputs as separate parameters, written by
        /// WriteChannelMethod. The first calls the second, so both must be written into the same
        /// class.
        /// </summary>
        private static void WriteServiceClient( SourceCodeContext               sourceCodeContext
                                              , StringWriter                    stringWriter
                                              , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                              , ServiceProcessInputsNode          serviceProcessInputsNode
                                              , List<VariableDeclarationNode>     outputVariableDeclarationNodes
                                              )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// {0} Service Client", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );

            // Like the interface, the client class is named after the owner, so processes sharing
            // an owner and namespace contribute members to one partial class.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public partial class {0}Client {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            sourceCodeContextCopy.IncreaseTab();

            WriteServiceMethod( stringWriter
                              , sourceCodeContextCopy
                              , grpcServiceProcessDeclarationNode
                              , serviceProcessInputsNode
                              , outputVariableDeclarationNodes
                              );

            WriteChannelMethod( stringWriter
                              , sourceCodeContextCopy
                              , grpcServiceProcessDeclarationNode
                              , serviceProcessInputsNode
                              , outputVariableDeclarationNodes
                              );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the expanded-parameter overload whose signature matches the interface member. Its
        /// body is split by conditional compilation: under NET5_0 it forwards to Service.{method}
        /// with the same arguments, returning the result unless the return type is void; under
        /// NET472 it makes no call.
        /// </summary>
        private static void WriteChannelMethod( StringWriter              stringWriter
                                              , SourceCodeContext         sourceCodeContextCopy
                                              , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                              , ServiceProcessInputsNode          serviceProcessInputsNode
                                              , List<VariableDeclarationNode>     outputVariableDeclarationNodes
                                              )
        {
            var returnVariableType = PopulateReturnValue( outputVariableDeclarationNodes
                                                        , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes
                                                        );

            var parameterDeclarations = PopulateParameterDeclarations( serviceProcessInputsNode
                                                                     , outputVariableDeclarationNodes
                                                                     , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes
                                                                     );

            // Arguments are the bare parameter names, inputs first and then "out name" for each
            // output after the first, in the same order as the declaration string just built.
            var parameterInvocations = PopulateParameters( serviceProcessInputsNode
                                                         , outputVariableDeclarationNodes
                                                         );

            // write the method signature
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1}( {2} ) {{"
                                  , returnVariableType
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  , parameterDeclarations 
                                  );
            // This tab puts the #if, #elif and #endif lines at method-body level; the calls inside
            // each branch get one level more.
            sourceCodeContextCopy.IncreaseTab();

            // write the net5 method invocation 
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "#if NET5_0" );
            sourceCodeContextCopy.IncreaseTab();
 
            // PopulateReturnValue yields the literal "void" when the filtered output list is
            // empty, so this test decides between a bare call and a returned call.
            if ( returnVariableType == "void" )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Service.{0}( {1} );" 
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      , parameterInvocations 
                                      );
            }
            else
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Service.{0}( {1} );" 
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      , parameterInvocations 
                                      );
            }

            sourceCodeContextCopy.DecreaseTab();
            // Under NET472 a non-void method only returns a default-constructed value of its
            // return type, e.g. "return new bool();", which evaluates to false; a void method gets
            // an empty branch.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "#elif NET472" );
            sourceCodeContextCopy.IncreaseTab();

            // write the .net framework method invocation 
            if ( returnVariableType != "void" )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return new {0}();" 
                                      , returnVariableType 
                                      );
            }

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "#endif" );

            // close the method definition
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes the overload that takes the {ProcessSpecificName}Inputs object. It wraps inputs
        /// in {ServiceMethod}ServiceInputs, whose constructor copies and converts each field, calls
        /// the expanded overload with serviceInputs.{name} arguments, gathers the results into
        /// {ServiceMethod}ServiceOutputs and turns them back into process outputs with that class's
        /// static Convert. Example: method Submit, input order and outputs [total, lines] produce
        /// "lines" declared first, then "var total = Submit( serviceInputs.order, out lines );".
        /// </summary>
        private static void WriteServiceMethod( StringWriter              stringWriter
                                              , SourceCodeContext         sourceCodeContextCopy
                                              , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                              , ServiceProcessInputsNode          serviceProcessInputsNode
                                              , List<VariableDeclarationNode>     outputVariableDeclarationNodes
                                              )
        {
            // Write Method Signature
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )
                                  + "public {0}Outputs {1}( {0}Inputs inputs ) {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            sourceCodeContextCopy.IncreaseTab();

            // Create service inputs
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceInputs = new {0}ServiceInputs( inputs );"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );

            // write the process method invocation
            string parameters = PopulateServiceInputParameters( serviceProcessInputsNode
                                                              , outputVariableDeclarationNodes
                                                              );

            if (outputVariableDeclarationNodes.Any())
            {
                // The first output is taken from the call's return value, so only the outputs
                // after it need locals declared beforehand for the out arguments.
                var outputVariableDeclarationNode = outputVariableDeclarationNodes.First();

                WriteOutVariableDeclarations( sourceCodeContextCopy
                                            , stringWriter
                                            , outputVariableDeclarationNodes
                                            , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes
                                            );

                // Locals are named by MapToVariableName, which is also the property name
                // WriteServiceOutputs gives each outputs member, so the object initializer below
                // can write "{0} = {0}" for every output.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var {0} = {1}( {2} );"
                                      , outputVariableDeclarationNode.MapToVariableName
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      , parameters
                                      );
            }
            else
            {
                // With no outputs the expanded overload returns void, so nothing is captured from
                // the call.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}( {1} );"
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      , parameters
                                      );
            }

            if ( outputVariableDeclarationNodes.Any() )
            {
                // The initializer lists every output, the first one included, each followed by a
                // comma; C# accepts a trailing comma after the last member initializer.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceOutputs = new {0}ServiceOutputs {{"
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      );
                sourceCodeContextCopy.IncreaseTab();
                foreach (var outputVariableDeclarationNode in outputVariableDeclarationNodes)
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = {0},"
                                          , outputVariableDeclarationNode.MapToVariableName
                                          );
                }
                sourceCodeContextCopy.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            }
            else
            {
                // With no outputs an empty outputs object is still created, so the Convert call
                // below has an argument in both cases.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var serviceOutputs = new {0}ServiceOutputs();"
                                      , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                      );
            }

            stringWriter.WriteLine();

            // Convert returns {ProcessSpecificName}Outputs, which is the return type written into
            // this overload's signature.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return {0}ServiceOutputs.Convert( serviceOutputs );"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Builds the parameter list text shared by the interface and the channel method: each
        /// input as "Type name", then each output after the first as "out Type name", with list
        /// variables wrapped in List&lt;&gt;. One counter spans both loops, so ", " appears only
        /// between entries even when there are no inputs. Example: entity input order and outputs
        /// [total, lines], where lines is a list of entity Line, give "OrderServiceModel order, out
        /// List&lt;LineServiceModel&gt; lines".
        /// </summary>
        private static string PopulateParameterDeclarations( ServiceProcessInputsNode        serviceProcessInputsNode
                                                           , List<VariableDeclarationNode>   outputVariableDeclarationNodes
                                                           , List<UsesStatementNode>         usesStatementNodes
                                                           )
        {
            var signatureStringWriter = new StringWriter();

            var count = 0;
            foreach ( var inputVariableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes )
            {
                // add comma separator
                if (count++ != 0)
                {
                    signatureStringWriter.Write( ", " );
                }
                var variableTypeName = GetServiceVariableType( variableDeclarationNode: inputVariableDeclarationNode
                                                             , usesStatementNodes: usesStatementNodes
                                                             );

                // For list variables GetServiceVariableType returns the element type, so the
                // List<> wrapper is added here.
                signatureStringWriter.Write( inputVariableDeclarationNode.ListDeclarationNode != null
                                           ? "List<{0}> {1}"
                                           : "{0} {1}"
                                           , variableTypeName
                                           , inputVariableDeclarationNode.MapToVariableName
                                           );
            }

            // Skip(1) drops the output already used as the return type by PopulateReturnValue; an
            // output list of zero or one element adds no out parameters.
            foreach ( var outputVariableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( count++ != 0 ) signatureStringWriter.Write( ", " );

                var variableTypeName = GetServiceVariableType( variableDeclarationNode: outputVariableDeclarationNode, usesStatementNodes );

                signatureStringWriter.Write( outputVariableDeclarationNode.ListDeclarationNode != null
                                           ? "out List<{0}> {1}"
                                           : "out {0} {1}"
                                           , variableTypeName
                                           , outputVariableDeclarationNode.MapToVariableName
                                           );
            }

            return signatureStringWriter.ToString();
        }

        /// <summary>
        /// Builds the argument list used inside WriteServiceMethod. Each input is read from the
        /// generated serviceInputs local as serviceInputs.{name}, and each output after the first
        /// is passed as "out {name}", naming the locals WriteOutVariableDeclarations declares. The
        /// order matches PopulateParameterDeclarations, so arguments line up with the expanded
        /// overload's parameters. Example: input order and outputs [total, lines] give
        /// "serviceInputs.order, out lines".
        /// </summary>
        private static string PopulateServiceInputParameters( ServiceProcessInputsNode       serviceProcessInputsNode
                                                            , List<VariableDeclarationNode>   outputVariableDeclarationNodes
                                                            )
        {
            var signatureStringWriter = new StringWriter();

            var count = 0;
            foreach (var inputVariableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                // add comma separator
                if (count++ != 0)
                {
                    signatureStringWriter.Write(", ");
                }

                signatureStringWriter.Write(  "serviceInputs.{0}" 
                                           ,  inputVariableDeclarationNode.MapToVariableName
                                           );
            }

            foreach ( var outputVariableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( count++ != 0 ) signatureStringWriter.Write( ", " );

                signatureStringWriter.Write( "out {0}", outputVariableDeclarationNode.MapToVariableName );
            }

            return signatureStringWriter.ToString();
        }

        /// <summary>
        /// Same argument order as PopulateServiceInputParameters but with bare parameter names,
        /// because the channel method forwards its own parameters unchanged. Example: input order
        /// and outputs [total, lines] give "order, out lines".
        /// </summary>
        private static string PopulateParameters( ServiceProcessInputsNode       serviceProcessInputsNode
                                                , List<VariableDeclarationNode>   outputVariableDeclarationNodes
                                                )
        {
            var signatureStringWriter = new StringWriter();

            var count = 0;
            foreach (var inputVariableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                // add comma separator
                if (count++ != 0)
                {
                    signatureStringWriter.Write(", ");
                }

                signatureStringWriter.Write(  inputVariableDeclarationNode.MapToVariableName );
            }

            foreach ( var outputVariableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                if ( count++ != 0 ) signatureStringWriter.Write( ", " );

                signatureStringWriter.Write( "out {0}", outputVariableDeclarationNode.MapToVariableName );
            }

            return signatureStringWriter.ToString();
        }
        
        /// <summary>
        /// Produces the return type text for the generated methods: "void" when there are no
        /// outputs, otherwise the first output's resolved type, wrapped in List&lt;&gt; when that
        /// output is a list. Example: a first output that is a list of entity Line gives
        /// "List&lt;LineServiceModel&gt;".
        /// </summary>
        private static string PopulateReturnValue( List<VariableDeclarationNode> outputVariableDeclarationNodes
                                                 , List<UsesStatementNode> usesStatementNodes
                                                 )
        {
            var returnValue = "void";

            if ( outputVariableDeclarationNodes.Any() )
            {
                var variableDeclarationNode = outputVariableDeclarationNodes.First();
                
                returnValue = GetServiceVariableType( variableDeclarationNode, usesStatementNodes );

                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    returnValue = string.Format("List<{0}>", returnValue);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Declares an uninitialised local for each output after the first, so the call that
        /// follows can pass them as out arguments. Types resolve exactly as in
        /// PopulateParameterDeclarations, so each local matches its out parameter.
        /// </summary>
        private static void WriteOutVariableDeclarations(SourceCodeContext      sourceCodeContext
                                                        , StringWriter         stringWriter
                                                        , List<VariableDeclarationNode> outputVariableDeclarationNodes
                                                        , List<UsesStatementNode> usesStatementNodes
                                                        )
        {
            // Nothing in this method changes indentation; every line is written at the level the
            // caller's context already holds.
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            foreach (var variableDeclarationNode in outputVariableDeclarationNodes.Skip( 1 ) )
            {
                var variableType = GetServiceVariableType( variableDeclarationNode, usesStatementNodes );

                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "List<{0}> {1};"
                                          , variableType
                                          , variableDeclarationNode.MapToVariableName
                                          );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} {1};"
                                          , variableType
                                          , variableDeclarationNode.MapToVariableName
                                          );
                }
            }
        }

        /// <summary>
        /// Emits the {ServiceMethod}ServiceInputs data contract deriving from ServiceProcessInputs:
        /// a parameterless constructor, a constructor from {ProcessSpecificName}Inputs that
        /// delegates to a private Initialize, one [DataMember] property per input, and Initialize
        /// itself. Properties are named by MapToVariableName while Initialize reads
        /// inputs.{VariableName}, so the two names can differ for a variable.
        /// </summary>
        private static void WriteServiceInputs( SourceCodeContext               sourceCodeContext
                                              , StringWriter                    stringWriter
                                              , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                              , ServiceProcessInputsNode          serviceProcessInputsNode
                                              )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Inputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            
            // Example: ServiceMethod "SubmitProcess" gives the contract name
            // "SubmitServiceInputs", while the class declared below keeps the full
            // "SubmitProcessServiceInputs". Replace is case-sensitive and removes every
            // occurrence.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract( Name = \"{0}\" )]", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod.Replace( "Process", string.Empty ) + "ServiceInputs" );
            
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceInputs : ServiceProcessInputs {{"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs() {{}}"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );

            stringWriter.WriteLine();

            // write the constructor
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceInputs( {1}Inputs inputs ) {{"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  , grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName 
                                  );
            sourceCodeContextCopy.IncreaseTab();

            // The object-based constructor only delegates, so all per-field copying lives in the
            // Initialize method written at the end of the class.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Initialize( inputs );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // write the properties
            var count = 1;
            foreach (var variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                // In the DateTime branches the next line written is the External property, so this
                // attribute applies to the Timestamp-typed member, and the DateTime property
                // written after it is a wrapper with no [DataMember] of its own.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember( Name = \"{0}\", Order = {1} )]"
                                      , variableDeclarationNode.MapToVariableName
                                      , count
                                      );

                var variableType = GetServiceVariableType( variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    // Contains("DateTime") matches both "DateTime" and the "DateTime?" the switch
                    // produces for NullableDate, and any other resolved name containing that text.
                    if ( variableType.Contains( "DateTime" ) )
                    {
                        // The list form stores List<Timestamp>; the DateTime list property
                        // converts element by element in each direction and passes null through as
                        // null.
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<Timestamp> External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName );

                        stringWriter.WriteLine();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", variableType, variableDeclarationNode.MapToVariableName );
                        sourceCodeContext.IncreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0} == null ? null : External{0}.Select( timestamp => ( DateTime ) timestamp ).ToList(); }}", variableDeclarationNode.MapToVariableName );
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value == null ? null : value.Select( datetime => ( Timestamp )datetime ).ToList(); }}", variableDeclarationNode.MapToVariableName );

                        sourceCodeContext.DecreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}"
                                              , variableType
                                              , variableDeclarationNode.MapToVariableName
                                              );
                    }
                }
                else
                {
                    if ( variableType.Contains( "DateTime" ) )
                    {
                        // For a single value the stored type is Timestamp or Timestamp?, following
                        // the resolved type's trailing "?", so DateTime? gives Timestamp?. Unlike
                        // the list form, the wrapper's get and set assign across without an
                        // explicit cast.
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Timestamp{1} External{0} {{ get; set; }}", variableDeclarationNode.MapToVariableName, variableType.EndsWith( "?" ) ? "?" : string.Empty );

                        stringWriter.WriteLine();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", variableType, variableDeclarationNode.MapToVariableName );
                        sourceCodeContext.IncreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", variableDeclarationNode.MapToVariableName );
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value; }}", variableDeclarationNode.MapToVariableName );

                        sourceCodeContext.DecreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}"
                                              , variableType
                                              , variableDeclarationNode.MapToVariableName
                                              );
                    }
                }
                count += 1;
            }

            stringWriter.WriteLine();
            // Initialize assigns each property {MapToVariableName} from inputs.{VariableName} and
            // picks a conversion by type: lists of YesNoQuestion are cast element-wise to bool,
            // entity types are wrapped by their ServiceModel constructor, and everything else is
            // assigned directly. In the converting branches a null source stays null.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "private void Initialize( {0}Inputs inputs ) {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName);
            sourceCodeContextCopy.IncreaseTab();

            foreach (var variableDeclarationNode in serviceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                var variableType = GetServiceVariableType(variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes);

                if (variableDeclarationNode.ListDeclarationNode != null)
                {
                    // This tests the grammar's ListType rather than the resolved name, which for a
                    // YesNoQuestion list already reads bool.
                    if ( variableDeclarationNode.ListType == "YesNoQuestion" )
                    {
                        stringWriter.WriteLine(  "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( yesNoQuestion => ( bool )yesNoQuestion ).ToList();" 
                                              , variableDeclarationNode.MapToVariableName, variableDeclarationNode.VariableName 
                                              );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        // Example: a list of entity Line declared as Lines and mapped as lines
                        // writes "lines = inputs.Lines == null ? null : inputs.Lines.Select(
                        // entity => new LineServiceModel( entity ) ).ToList();".
                        stringWriter.WriteLine(  "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : inputs.{1}.Select( entity => new {2}( entity ) ).ToList();" 
                                              , variableDeclarationNode.MapToVariableName 
                                              , variableDeclarationNode.VariableName 
                                              , variableType
                                              );
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1};" 
                                              , variableDeclarationNode.MapToVariableName
                                              , variableDeclarationNode.VariableName
                                              );
                    }
                }
                else
                {
                    // The YesNoQuestion test repeats the exclusion GetServiceVariableType applies;
                    // a ServiceModel suffix comes from its entity branch or from a resolved name
                    // that already ends that way.
                    if (variableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1} == null ? null : new {2}( inputs.{1} );" 
                                              , variableDeclarationNode.MapToVariableName 
                                              , variableDeclarationNode.VariableName 
                                              , variableType
                                              );
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0} = inputs.{1};"
                                              , variableDeclarationNode.MapToVariableName
                                              , variableDeclarationNode.VariableName
                                              );
                    }
                }
            }

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            // This DecreaseTab returns to the class's own level, so the closing brace below
            // matches the class declaration line.
            sourceCodeContextCopy.DecreaseTab();
            
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits {ServiceMethod}ServiceOutputs deriving from ServiceProcessOutputs: one
        /// [DataMember] property per filtered output, then a static Convert that builds
        /// {ProcessSpecificName}Outputs. It mirrors WriteServiceInputs in the opposite direction:
        /// Convert assigns {VariableName} from outputs.{MapToVariableName}, and the DateTime
        /// setters mark values as UTC before storing them.
        /// </summary>
        private static void WriteServiceOutputs( SourceCodeContext sourceCodeContext
                                               , StringWriter stringWriter
                                               , GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
                                               , List<VariableDeclarationNode> outputVariableDeclarationNodes
                                               )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Service Outputs" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );

            // The contract name is built from the method name with every "Process" substring
            // removed, plus the "ServiceOutputs" suffix.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataContract( Name = \"{0}\" )]", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod.Replace( "Process", string.Empty ) + "ServiceOutputs"  );

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class {0}ServiceOutputs : ServiceProcessOutputs {{"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0}ServiceOutputs() {{}}"
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            stringWriter.WriteLine();

            // Orders start at 1 and follow the filtered output list, so the "Validations" output
            // removed earlier leaves no gap in the numbering.
            var count = 1;
            foreach (var outputVariableDeclarationNode in outputVariableDeclarationNodes)
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[DataMember( Name = \"{0}\", Order = {1} )]"
                                      , outputVariableDeclarationNode.MapToVariableName
                                      , count
                                      );

                var variableType = GetServiceVariableType( outputVariableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( outputVariableDeclarationNode.ListDeclarationNode != null )
                {
                    if ( variableType.Contains( "DateTime" ) )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<Timestamp> External{0} {{ get; set; }}", outputVariableDeclarationNode.MapToVariableName );

                        stringWriter.WriteLine();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", variableType, outputVariableDeclarationNode.MapToVariableName );
                        sourceCodeContext.IncreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0} == null ? null : External{0}.Select( timestamp => ( DateTime ) timestamp ).ToList(); }}", outputVariableDeclarationNode.MapToVariableName );
                        // SpecifyKind relabels each DateTime as Utc without shifting its clock
                        // value before the cast to Timestamp; for example, 10:00 with Kind Local
                        // is stored as 10:00 UTC.
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {{ External{0} = value == null ? null : value.Select( datetime => ( Timestamp ) DateTime.SpecifyKind( datetime, DateTimeKind.Utc ) ).ToList(); }}", outputVariableDeclarationNode.MapToVariableName );

                        sourceCodeContext.DecreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public List<{0}> {1} {{ get; set; }}"
                                              , variableType
                                              , outputVariableDeclarationNode.MapToVariableName
                                              );
                    }
                }
                else
                {
                    if ( variableType.Contains( "DateTime" ) )
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Timestamp{1} External{0} {{ get; set; }}", outputVariableDeclarationNode.MapToVariableName, variableType.EndsWith( "?" ) ? "?" : string.Empty );

                        stringWriter.WriteLine();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", variableType, outputVariableDeclarationNode.MapToVariableName );
                        sourceCodeContext.IncreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return External{0}; }}", outputVariableDeclarationNode.MapToVariableName );
                        // For DateTime? the setter keeps null and relabels a present value as UTC;
                        // for plain DateTime it always relabels. Both store into the External
                        // member directly.
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ( variableType.EndsWith( "?" ) ? "set {{ External{0} = value.HasValue ? DateTime.SpecifyKind( value.Value, DateTimeKind.Utc ) : value; }}" : "set {{ External{0} = DateTime.SpecifyKind( value, DateTimeKind.Utc ); }}" ), outputVariableDeclarationNode.MapToVariableName );

                        sourceCodeContext.DecreaseTab();

                        stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                        stringWriter.WriteLine();
                    }
                    else
                    {
                        stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}"
                                              , variableType
                                              , outputVariableDeclarationNode.MapToVariableName
                                              );
                    }
                }

                count += 1;
            }

            stringWriter.WriteLine();
            // Convert returns the process's own Outputs type; the client overload written by
            // WriteServiceMethod calls it as its last step.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static {0}Outputs Convert( {1}ServiceOutputs outputs ) {{"
                                  , grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName 
                                  , grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod
                                  );
            sourceCodeContextCopy.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return new {0}Outputs {{"
                                  , grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName 
                                  );
            sourceCodeContextCopy.IncreaseTab();

            // write the mappings
            foreach ( var variableDeclarationNode in outputVariableDeclarationNodes )
            {
                // result is built without a trailing comma; the separator is added only when the
                // line is written, below.
                string result;

                var variableType = GetServiceVariableType( variableDeclarationNode, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes );

                if ( variableDeclarationNode.ListDeclarationNode != null )
                {
                    if ( variableDeclarationNode.ListType == "YesNoQuestion" )
                    {
                        // Reverses the inputs conversion: booleans are cast back to YesNoQuestion
                        // element by element, with null kept as null.
                        result =   string.Format(  "{0} = outputs.{1} == null ? null : outputs.{1}.Select( boolean => ( YesNoQuestion )boolean ).ToList()" 
                                                ,  variableDeclarationNode.VariableName 
                                                ,  variableDeclarationNode.MapToVariableName
                                                );
                    }
                    else if ( variableType.EndsWith( "ServiceModel" ) )
                    {
                        // Entity lists use the ServiceModel type's static Convert as a method
                        // group. Example: a list output Lines mapped as lines writes "Lines =
                        // outputs.lines == null ? null : outputs.lines.Select(
                        // LineServiceModel.Convert ).ToList()".
                        result = string.Format(  "{0} = outputs.{1} == null ? null : outputs.{1}.Select( {2}.Convert ).ToList()" 
                                               , variableDeclarationNode.VariableName
                                               , variableDeclarationNode.MapToVariableName
                                               , variableType
                                               );
                    }
                    else
                    {
                        result = string.Format(  "{0} = outputs.{1}" 
                                               ,  variableDeclarationNode.VariableName 
                                               ,  variableDeclarationNode.MapToVariableName
                                               );
                    }
                }
                else
                {
                    if ( variableType.EndsWith( "ServiceModel" ) && variableDeclarationNode.VariableType != "YesNoQuestion" )
                    {
                        // Example: an entity output Order mapped as order writes "Order =
                        // OrderServiceModel.Convert( outputs.order )".
                        result = string.Format(  "{0} = {2}.Convert( outputs.{1} )"
                                               ,  variableDeclarationNode.VariableName 
                                               ,  variableDeclarationNode.MapToVariableName 
                                               ,  variableType
                                               );
                    }
                    else
                    {
                        result = string.Format(  "{0} = outputs.{1}" 
                                               ,  variableDeclarationNode.VariableName 
                                               ,  variableDeclarationNode.MapToVariableName
                                               );
                    }
                }

                // The last entry gets no comma; Last() is only reached inside the loop, so an
                // empty output list never calls it.
                if ( variableDeclarationNode == outputVariableDeclarationNodes.Last() )
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + result );
                }
                else
                {
                    stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0},", result );
                }
            }

            // The three closings end, in order, the object initializer, the Convert method and the
            // outputs class.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); 
        }

        /// <summary>
        /// Resolves the C# type name for one variable; for lists it resolves the element type and
        /// callers add List&lt;&gt;. A type counts as an entity when some uses statement of type
        /// "Entity" has a fully qualified name ending in "." plus that name and the name is not
        /// YesNoQuestion; entities become {Type}ServiceModel. Any other name goes through
        /// SyntaxReplacer.PerformKeywordReplacements and then the string overload's switch.
        /// </summary>
        private static string GetServiceVariableType( VariableDeclarationNode variableDeclarationNode
                                                    , List<UsesStatementNode> usesStatementNodes
                                                    )
        {
            string variableType;

            if ( variableDeclarationNode.ListDeclarationNode  != null )
            {
                // is the variable internal to this service process
                if  (       usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "."   + variableDeclarationNode.ListType ) ) 
                        &&  variableDeclarationNode.ListType != "YesNoQuestion"
                    ) 
                {
                    variableType = string.Format( "{0}ServiceModel", variableDeclarationNode.ListType );
                }
                else
                {
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.ListType ) );
                }
            }
            else
            {
                if  (       usesStatementNodes.Exists( usesStatementNode => usesStatementNode.UsesStatementType == "Entity" && usesStatementNode.QualifiedNameNode.FullyQualifiedName.EndsWith( "."   + variableDeclarationNode.VariableType ) ) 
                        &&  variableDeclarationNode.VariableType != "YesNoQuestion"
                    ) 
                {
                    variableType = string.Format( "{0}ServiceModel", variableDeclarationNode.VariableType );
                }
                else
                {
                    variableType = GetServiceVariableType( SyntaxReplacer.PerformKeywordReplacements( variableDeclarationNode.VariableType ) );
                }
            }

            return variableType;
        }

        /// <summary>
        /// Maps the four grammar names listed to C# types, e.g. NullableInteger gives int? and
        /// YesNoQuestion gives bool; any other name is returned unchanged.
        /// </summary>
        private static string GetServiceVariableType( string variableType )
        {
            switch ( variableType )
            {
                case "YesNoQuestion"  : return "bool";
                case "NullableDate"   : return "DateTime?";
                case "NullableDecimal": return "Decimal?";
                case "NullableInteger": return "int?";

                default: return variableType;
            }
        }
    }
}
