using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
    /// <summary>
    ///     Regenerates IL code for WebService processes from their definitions.
    /// </summary>
    [UsedImplicitly]
    public class RestServiceProcessCodeGenerator : IRestServiceProcessCodeGenerator
    {
        /// <summary>
        ///     Regenerates Intermediate Language (IL) for the given service process definition, overriding the supplied operating context.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to generate the code for.</param>
        /// <param name="operatingContext">Details of the context in which the definition was opened. </param>
        /// <returns>Generated IL as a string.</returns>
        public string Generate(IRestServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                var writer = new RestServiceProcessILTextWriter(
                    new StringWriter(sb),
                    operatingContext);

                // The uses statements and endpoint settings are written inside the process header
                // through this callback, so they must be emitted before any inputs or outputs.
                writer.WriteServiceProcess(
                    serviceProcessDefinition.Namespace.Name,
                    serviceProcessDefinition.Name,
                    serviceProcessDefinition.IsRenravelWebService,
                    () => WriteUsesStatements(serviceProcessDefinition, writer, operatingContext));

                // The five input groups are always written in this order: Content, Form, Path,
                // Query, Header. A parameter whose type has several flags set appears in each
                // matching group.
                writer.WriteInputs(Convert.ToString(RestProcessParameterType.Content), serviceProcessDefinition.IsRenravelWebService, () => WriteRestParameters(serviceProcessDefinition,  RestProcessParameterType.Content, writer));
                writer.WriteInputs(Convert.ToString(RestProcessParameterType.Form), serviceProcessDefinition.IsRenravelWebService, () => WriteRestParameters(serviceProcessDefinition, RestProcessParameterType.Form, writer));
                writer.WriteInputs(Convert.ToString(RestProcessParameterType.Path), serviceProcessDefinition.IsRenravelWebService, () => WriteRestParameters(serviceProcessDefinition, RestProcessParameterType.Path, writer));
                writer.WriteInputs(Convert.ToString(RestProcessParameterType.Query), serviceProcessDefinition.IsRenravelWebService, () => WriteRestParameters(serviceProcessDefinition, RestProcessParameterType.Query, writer));
                writer.WriteInputs(Convert.ToString(RestProcessParameterType.Header), serviceProcessDefinition.IsRenravelWebService, () => WriteRestParameters(serviceProcessDefinition, RestProcessParameterType.Header, writer));

                writer.WriteOutputs(serviceProcessDefinition.IsRenravelWebService, () => WriteOutputs(serviceProcessDefinition, writer));

                // Security is written last, after outputs; it only appears for processes that are
                // not Renravel web services.
                WriteSecurityDefinitions(serviceProcessDefinition, writer);

                // The StringBuilder gathers everything the writer emitted through its
                // StringWriter.
                return Convert.ToString(sb);
            }
            catch (Exception exception)
            {
                // The message is built before logging, so the definition's text is fixed at the
                // time of failure; the exception is rethrown unchanged.
                ExceptionLogger.LogException(exception, $"generating IL for the REST service process [{serviceProcessDefinition}]");
                throw;
            }
        }

        /// <summary>
        ///     Writes the 'uses' statements for the given service process definition if there are any.
        /// </summary>
        /// <param name="serviceProcessDefinition">Process to write the 'uses' statements for.</param>
        /// <param name="writer">Writer to write to.</param>
        /// <param name="operatingContext">Operating context.</param>
        private static void WriteUsesStatements(IRestServiceProcessDefinition serviceProcessDefinition, RestServiceProcessILTextWriter writer, IOperatingContext operatingContext)
        {
            ReferenceTracker references = new ReferenceTracker();

            foreach (RestServiceProcessParameter parameter in serviceProcessDefinition.ValidOutputs)
            {
                // Only entity and data-transfer types need a uses statement; the inner type is
                // tracked, so a collection of an entity references that entity.
                if (parameter.DataType.IsEntity() || parameter.DataType.IsDataTransfer())
                {
                    references.Add(parameter.DataType.InnerTypeDefinition);
                }
            }

            // Inputs and outputs share one tracker so that a type used on both sides is gathered
            // once per definition.
            references.AddRange(serviceProcessDefinition.ValidInputs.Where(parameter => parameter.DataType.IsEntity() || parameter.DataType.IsDataTransfer()).Select(parameter => parameter.DataType.InnerTypeDefinition));

            writer.WriteUsesStatements(references, operatingContext);

            // MethodName is written from OperationId, not from the MethodName property checked
            // during validation.
            writer.WritePropertyAssignment(nameof(IRestServiceProcessDefinition.MethodName), serviceProcessDefinition.OperationId);
            writer.WritePropertyAssignment(nameof(IRestServiceProcessDefinition.Path), serviceProcessDefinition.Path);
            writer.WritePropertyAssignment(nameof(IRestServiceProcessDefinition.HttpMethod), serviceProcessDefinition.HttpMethod);
            // This reads through ServiceAddressProcessReference and ServiceAddress without null
            // checks, so a definition lacking either throws here and is logged by Generate.
            writer.WritePropertyAssignment("BaseUrlConfiguration", serviceProcessDefinition.ServiceAddressProcessReference.ServiceAddress.Name);
        }

        /// <summary>
        ///     Writes the <paramref name="serviceProcessDefinition"/>'s input parameters.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to write the inputs for.</param>
        /// <param name="parameterType">The type of rest parameter to write</param>
        /// <param name="writer">Writer to write to.</param>
        private static void WriteRestParameters(IRestServiceProcessDefinition serviceProcessDefinition, RestProcessParameterType parameterType, RestServiceProcessILTextWriter writer)
        {
            // HasFlag matches when all bits of parameterType are set, so a parameter flagged as
            // both Path and Query is written under both sections.
            foreach (RestServiceProcessParameter parameter in serviceProcessDefinition.ValidInputs.Where(parameter =>
                parameter.ParameterType.HasFlag(parameterType)))
            {
                writer.WriteParameterDefinition(parameter);
            }
        }

        /// <summary>
        ///     Writes the <paramref name="serviceProcessDefinition"/> output parameters.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to write the outputs for.</param>
        /// <param name="writer">Writer to write to.</param>
        private static void WriteOutputs(IRestServiceProcessDefinition serviceProcessDefinition, RestServiceProcessILTextWriter writer)
        {
            foreach (RestServiceProcessParameter parameter in serviceProcessDefinition.ValidOutputs)
            {
                writer.WriteParameterDefinition(parameter);
            }
        }

        /// <summary>
        ///     Writes the <paramref name="serviceProcessDefinition"/> security definitions.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to write the outputs for.</param>
        /// <param name="writer">Writer to write to.</param>
        private static void WriteSecurityDefinitions(IRestServiceProcessDefinition serviceProcessDefinition, RestServiceProcessILTextWriter writer)
        {
            // Renravel web services get no security block at all, not even an empty start and end
            // pair.
            if (!serviceProcessDefinition.IsRenravelWebService)
            {
                writer.WriteSecurityStartBlock();
                // ApiKey is written before Basic; each definition block is emitted even when its
                // callback finds no matching parameters.
                writer.WriteSecurityDefinitionBlock("ApiKeySecurity", "EndApiKeySecurity", () => WriteApiKeySecurityDefinitions(serviceProcessDefinition, writer));
                writer.WriteSecurityDefinitionBlock("BasicSecurity", "EndBasicSecurity", () => WriteBasicSecurityDefinitions(serviceProcessDefinition, writer));
                writer.WriteSecurityEndBlock();
            }
        }

        /// <summary>
        ///     Writes the <paramref name="serviceProcessDefinition"/> basic security definitions.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to write the outputs for.</param>
        /// <param name="writer">Writer to write to.</param>
        private static void WriteBasicSecurityDefinitions(IRestServiceProcessDefinition serviceProcessDefinition, RestServiceProcessILTextWriter writer)
        {
            // The filtered sequence stays lazy, so the filter runs again when the writer
            // enumerates it after the emptiness check.
            IEnumerable<IRestSecurityParameter> basicParameters = serviceProcessDefinition.RestSecurityParameters.Where(securityParameter => securityParameter.RestSecurityDefinition.RestSecurityType == RestSecurityType.Basic);

            if (basicParameters.IsNotEmpty())
            {
                writer.WriteBasicSecurityDefinitions(basicParameters);
            }
        }

        /// <summary>
        ///     Writes the <paramref name="serviceProcessDefinition"/> api key security definitions.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to write the outputs for.</param>
        /// <param name="writer">Writer to write to.</param>
        private static void WriteApiKeySecurityDefinitions(IRestServiceProcessDefinition serviceProcessDefinition, RestServiceProcessILTextWriter writer)
        {
            // Materialised to a list so the emptiness check and the writer see the same parameters
            // without filtering twice.
            List<IRestSecurityParameter> apiKeyParameters = serviceProcessDefinition.RestSecurityParameters.Where(securityParameter => securityParameter.RestSecurityDefinition.RestSecurityType == RestSecurityType.ApiKey).ToList();

            if (apiKeyParameters.IsNotEmpty())
            {
                writer.WriteApiKeySecurityDefinitions(apiKeyParameters);
            }
        }
    }
}
