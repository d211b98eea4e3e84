/*
 * Turns a gRPC service process definition into IL text that builds up in a StringBuilder. Generate
 * writes three sections through one text writer in a fixed order: the service process block, then
 * Inputs, then Outputs. Each section call is handed a local function, which calls a static helper
 * to fill that section's body. The service process body writes uses statements for the entity or
 * data-transfer types of the parameters, then three property assignments. The Inputs and Outputs
 * sections write one parameter definition line per parameter.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    [UsedImplicitly]
    public class GrpcServiceProcessILCodeGenerator : IGrpcServiceProcessCodeGenerator
    {
        /// <summary>
        /// Generate IL for a service process.
        /// </summary>
        /// <param name="serviceProcessDefinition">A service process.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The IL.</returns>
        public string Generate(IGrpcServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            var definition = serviceProcessDefinition;
            var context = operatingContext;
            // Declared outside the try so the local functions below can capture it; it is assigned
            // before any of them runs, because they are only invoked by the writer calls that
            // follow.
            GrpcServiceProcessILTextWriter writer;

            try
            {
                var ilToWrite = new StringBuilder();
                writer = new GrpcServiceProcessILTextWriter(new StringWriter(ilToWrite), context);

                // All sections append to the same builder, so this order is the order of the
                // output. Each call writes a start marker, indents, runs the callback, unindents
                // and writes an end marker; the prefix of each marker follows
                // IsRenravelWebService.
                writer.WriteServiceProcess(definition.Namespace.Name, definition.Name, definition.IsRenravelWebService, writeServiceProcessContent);
                writer.WriteInputs(definition.IsRenravelWebService, writeServiceProcessInputsContent);
                writer.WriteOutputs(definition.IsRenravelWebService, writeServiceProcessOutputsContent);

                return Convert.ToString(ilToWrite);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "generating IL for the service process [" + Convert.ToString(definition) + "]");
                // After logging with the definition's text, the original exception is rethrown
                // unchanged, so callers never get a partial IL string.
                throw;
            }

            void writeServiceProcessContent()
            {
                WriteServiceProcessContent(definition, writer, context);
            }

            void writeServiceProcessInputsContent()
            {
                WriteServiceProcessInputsContent(definition, writer);
            }

            void writeServiceProcessOutputsContent()
            {
                WriteServiceProcessOutputsContent(definition, writer);
            }
        }


        static void WriteServiceProcessContent(IGrpcServiceProcessDefinition serviceProcessDefinition, GrpcServiceProcessILTextWriter iLTextWriter, IOperatingContext operatingContext)
        {
            var definition = serviceProcessDefinition;
       
            var writer = iLTextWriter;

            // Collects the type definitions whose uses statements are written at the top of the
            // service process block.
            var referenceTracker = new ReferenceTracker();

            // Write uses statements for data transfer and or entity based service process outputs and inputs.

            foreach (var parameter in definition.OutputParameters)
                if (parameter.DataType.IsEntity() || parameter.DataType.IsDataTransfer())
                    referenceTracker.Add(parameter.DataType.InnerTypeDefinition);

            // Inputs go through the same filter as outputs, so only entity or data-transfer
            // parameter types add references.
            referenceTracker.AddRange(definition.InputParameters.Where(paramater =>
                    paramater.DataType.IsEntity() ||
                    paramater.DataType.IsDataTransfer())
                .Select(parameter => parameter.DataType.InnerTypeDefinition));


            // Uses statements are written before the property assignments, so they open the
            // indented block.
            writer.WriteUsesStatements(referenceTracker, operatingContext);

            

            // Write service proxy.
            writer.WritePropertyAssignment("ServiceNamespace", definition.ServiceNamespace);
            writer.WritePropertyAssignment("Method", definition.Method);

            writer.WritePropertyAssignment("GrpcServiceName", definition.GrpcServiceName);
        }

        static void WriteServiceProcessInputsContent(IGrpcServiceProcessDefinition serviceProcessDefinition, GrpcServiceProcessILTextWriter writer)
        {
            if (serviceProcessDefinition.InputParameters.IsNotEmpty())
            {
                // Each parameter becomes one line of the form "DataType Name MapsTo ContractType
                // ContractName". For example, a list parameter Orders of type Order with no
                // contract type or name gives "List<Order> Orders MapsTo List<Order> Orders".
                foreach (var parameter in serviceProcessDefinition.InputParameters)
                {
                    writer.WriteParameterDefinition(parameter);
                }
            }
        }

        static void WriteServiceProcessOutputsContent(IGrpcServiceProcessDefinition serviceProcessDefinition, GrpcServiceProcessILTextWriter writer)
        {
            if (serviceProcessDefinition.OutputParameters.IsNotEmpty())
            {
                foreach (var parameter in serviceProcessDefinition.OutputParameters)
                {
                    // Outputs are written in the order the definition lists them, in the same line
                    // format as the inputs.
                    writer.WriteParameterDefinition(parameter);
                }
            }
        }
    }
}
