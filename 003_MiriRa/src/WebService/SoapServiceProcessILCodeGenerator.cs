/*
 * Builds the intermediate text for a SOAP service process definition by driving a
 * SoapServiceProcessILTextWriter that writes into a StringBuilder. Generate writes three blocks in
 * sequence: the service-process block, then inputs, then outputs, each following the previous
 * block's end line rather than nesting inside it. Each block gets a callback that writes its body,
 * while the writer supplies the header, the indentation and the End keyword. The first block's
 * body holds uses statements for entity and data-transfer parameter types, followed by quoted
 * property assignments; the other two hold one mapping line per parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    /// <summary>
    /// Carries no logic of its own; the class is reached only through the
    /// ISoapServiceProcessCodeGenerator interface it implements.
    /// </summary>
    [UsedImplicitly]
    public class SoapServiceProcessILCodeGenerator : ISoapServiceProcessCodeGenerator
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Generate(ISoapServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The StringWriter appends straight into this builder, so after the three blocks
                // are written the builder holds the whole text.
                var builder = new StringBuilder();
                var textWriter = new SoapServiceProcessILTextWriter(new System.IO.StringWriter(builder), operatingContext);

                // The lambda runs inside the writer between the header line and the End line, with
                // the indent raised. For an external service named Billing.GetInvoice the block
                // opens with "SoapServiceProcess Billing.GetInvoice" and closes with
                // "EndSoapServiceProcess".
                textWriter.WriteServiceProcess(serviceProcessDefinition.Namespace.Name, serviceProcessDefinition.Name, serviceProcessDefinition.IsRenravelWebService,
                    () => GenerateReferences(serviceProcessDefinition, textWriter, operatingContext));

                // The order of these three calls is the order of the blocks in the output, so
                // moving a call reorders the generated text.
                textWriter.WriteInputs(serviceProcessDefinition.IsRenravelWebService, () => GenerateInputs(serviceProcessDefinition, textWriter));

                textWriter.WriteOutputs(serviceProcessDefinition.IsRenravelWebService, () => GenerateOutputs(serviceProcessDefinition, textWriter));

                return Convert.ToString(builder);
            }
            catch (Exception e)
            {
                // The definition is put into the message through its own string conversion; the
                // original exception is rethrown unchanged after logging.
                ExceptionLogger.LogException(e, "generating IL for the service process [" + serviceProcessDefinition + "]");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GenerateReferences(ISoapServiceProcessDefinition serviceProcessDefinition, SoapServiceProcessILTextWriter textWriter, IOperatingContext operatingContext)
        {
            // Collects the type definitions whose namespaces need uses statements; it is passed to
            // the writer as the sequence of namespace providers.
            var referenceTracker = new ReferenceTracker();

            foreach (var output in serviceProcessDefinition.OutputParameters)
            {
                // Only entity and data-transfer types are recorded; parameters of any other type
                // add no uses statement. Inputs below are filtered by the same rule.
                if (output.DataType.IsEntity() || output.DataType.IsDataTransfer())
                {
                    // The inner type definition is recorded rather than the parameter's data type
                    // itself.
                    referenceTracker.Add(output.DataType.InnerTypeDefinition);
                }
            }

            referenceTracker.AddRange(serviceProcessDefinition.InputParameters.Where(paramater => paramater.DataType.IsEntity() || paramater.DataType.IsDataTransfer()).Select(parameter => parameter.DataType.InnerTypeDefinition));

            // Uses statements are written before the property assignments, so they head the
            // service-process block body.
            textWriter.WriteUsesStatements(referenceTracker, operatingContext);

            // Each call writes one line such as ServiceAddressName = "value". The address name is
            // taken from the process reference's service address.
            textWriter.WritePropertyAssignment("ServiceAddressName", serviceProcessDefinition.ServiceAddressProcessReference.ServiceAddress.Name);
            textWriter.WritePropertyAssignment("ServiceNamespace", serviceProcessDefinition.ServiceNamespace);
            textWriter.WritePropertyAssignment("Method", serviceProcessDefinition.Method);
            textWriter.WritePropertyAssignment("Action", serviceProcessDefinition.Action);
            textWriter.WritePropertyAssignment("ReplyAction", serviceProcessDefinition.ReplyAction);
            textWriter.WritePropertyAssignment("Use", serviceProcessDefinition.OperationUse);
            textWriter.WritePropertyAssignment("Style", serviceProcessDefinition.OperationStyle);
            textWriter.WritePropertyAssignment("SoapVersion", serviceProcessDefinition.SoapVersion);
            // bool.ToString yields "True" or "False", so the line reads IsSecureConnection =
            // "True" or IsSecureConnection = "False".
            textWriter.WritePropertyAssignment("IsSecureConnection", serviceProcessDefinition.IsSecureConnection.ToString());
            textWriter.WritePropertyAssignment("ConfigurationName", serviceProcessDefinition.ConfigurationName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GenerateInputs(ISoapServiceProcessDefinition serviceProcessDefinition, SoapServiceProcessILTextWriter textWriter)
        {
            // When there are no inputs, nothing is written here, but the writer still emits the
            // Inputs header and End lines around this empty body.
            if (serviceProcessDefinition.InputParameters.IsNotEmpty())
            {
                foreach (var parameter in serviceProcessDefinition.InputParameters)
                {
                    textWriter.WriteParameterDefinition(parameter);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GenerateOutputs(ISoapServiceProcessDefinition serviceProcessDefinition, SoapServiceProcessILTextWriter textWriter)
        {
            // Like inputs, an empty output list still leaves an empty Outputs block in the text.
            if (serviceProcessDefinition.OutputParameters.IsNotEmpty())
            {
                foreach (var parameter in serviceProcessDefinition.OutputParameters)
                {
                    textWriter.WriteParameterDefinition(parameter);
                }
            }
        }

        #endregion
    }
}
