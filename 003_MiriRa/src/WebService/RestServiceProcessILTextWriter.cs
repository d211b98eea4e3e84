/*
 * Writes the text form of a REST service process through the ILTextWriter base, turning each
 * section into a start line, indented content and a matching End line. Callers pass Action
 * delegates that write a section's contents. Nesting comes from calling these methods inside one
 * another's delegates while the shared indent level rises and falls. The isRenravelWebService flag
 * picks the keyword prefix for the process, input and output blocks. Every public method logs a
 * failure with context through ExceptionLogger and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
    public class RestServiceProcessILTextWriter : ILTextWriter
    {
        #region Constructors

        public RestServiceProcessILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the REST service process.
        /// </summary>
        /// <param name="serviceNamespace">The service process namespace.</param>
        /// <param name="serviceProcessName">Name of the service process.</param>
        /// <param name="isRenravelWebService">if set to <c>true</c> [is Renravel Web Service].</param>
        /// <param name="contentWriter">The content writer.</param>
        public void WriteServiceProcess(string serviceNamespace, string serviceProcessName, bool isRenravelWebService, Action contentWriter)
        {
            try
            {
                var webServiceType = GetWebServiceType(isRenravelWebService);
                // With isRenravelWebService false and names "Sales" and "Orders", this writes
                // "RestServiceProcess Sales.Orders" and later "EndRestServiceProcess", so both
                // markers always share one prefix.
                WriteBlock(string.Format("{0} {1}.{2}", webServiceType, serviceNamespace, serviceProcessName), contentWriter, string.Format("End{0}", webServiceType));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process [{0}]", serviceProcessName);
                throw;
            }
        }

        /// <summary>
        /// Writes the process inputs.
        /// </summary>
        /// <param name="restParameterType">Type of the REST parameter (Parameter or Property).</param>
        /// <param name="isRenravelWebService">if set to <c>true</c> [is Renravel Web Service].</param>
        /// <param name="contentWriter">The content writer.</param>
        public void WriteInputs(string restParameterType, bool isRenravelWebService, Action contentWriter)
        {
            try
            {
                var webServiceType = GetWebServiceType(isRenravelWebService);
                WriteLine();
                // With isRenravelWebService true and restParameterType "Property", the lines are
                // "RenravelRestServiceProcessPropertyInputs" and
                // "EndRenravelRestServiceProcessPropertyInputs".
                WriteBlock(string.Format("{0}{1}Inputs", webServiceType, restParameterType), contentWriter, string.Format("End{0}{1}Inputs", webServiceType, restParameterType));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process inputs");
                throw;
            }
        }

        /// <summary>
        /// Writes the process outputs.
        /// </summary>
        /// <param name="isRenravelWebService">if set to <c>true</c> [is Renravel Web Service].</param>
        /// <param name="contentWriter">The content writer.</param>
        public void WriteOutputs(bool isRenravelWebService, Action contentWriter)
        {
            try
            {
                var webServiceType = GetWebServiceType(isRenravelWebService);
                WriteLine();
                WriteBlock(string.Format("{0}Outputs", webServiceType), contentWriter, string.Format("End{0}Outputs", webServiceType));
                // Unlike the inputs block, the outputs block is followed by an extra blank line as
                // well as preceded by one.
                WriteLine();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process outputs");
                throw;
            }
        }

        /// <summary>
        /// Writes the security block signature.
        /// </summary>
        public void WriteSecurityStartBlock()
        {
            try
            {
                WriteLine("RestSecurity");
                // Leaves the indent raised for the definitions that follow. WriteSecurityEndBlock
                // must be called afterwards to lower it again, or every later line stays one level
                // deeper.
                IncreaseIndent();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process security block");
                throw;
            }
        }

        /// <summary>
        /// Writes the end security block signature.
        /// </summary>
        public void WriteSecurityEndBlock()
        {
            try
            {
                // The blank line is written before DecreaseIndent, so it still belongs inside the
                // security block, and only the EndRestSecurity line returns to the outer indent.
                WriteLine();
                DecreaseIndent();
                WriteLine("EndRestSecurity");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process security block");
                throw;
            }
        }

        /// <summary>
        /// Unlike the other block writers, this one takes both marker lines verbatim from the
        /// caller, so their spelling and pairing are up to the caller.
        /// </summary>
        public void WriteSecurityDefinitionBlock(string startBlock, string endBlock, Action contentWriter)
        {
            try
            {
                WriteLine();
                WriteBlock(startBlock, contentWriter, endBlock);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service process security");
                throw;
            }
        }

        public void WriteApiKeySecurityDefinitions(List<IRestSecurityParameter> apiKeySecurityParameters)
        {
            try
            {
                foreach (var securityParameter in apiKeySecurityParameters)
                {
                    // The as cast yields null for a definition that is not an API-key one, and the
                    // next line then throws. That exception is logged and rethrown, so the list
                    // must contain only API-key definitions.
                    var apiKeyDef = securityParameter.RestSecurityDefinition as IApiKeySecurityDefinition;
                    // Location is written by its enum name, so a definition named Token with
                    // Location Unknown writes "ApiKey Token in Unknown". The parameter name and
                    // the key are not written.
                    WriteLine("ApiKey {0} in {1}", apiKeyDef.Name, apiKeyDef.Location);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service api key security parameters");
                throw;
            }

        }

        public void WriteBasicSecurityDefinitions(IEnumerable<IRestSecurityParameter> basicSecurityParameters)
        {
            try
            {
                foreach (var securityParameter in basicSecurityParameters)
                {
                    // Only the definition's name is written, as in "Basic Login"; the username and
                    // password never reach the output.
                    WriteLine("Basic {0}", securityParameter.RestSecurityDefinition.Name);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing service basic security parameters");
                throw;
            }
        }

        /// <summary>
        /// Writes the property assignment.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public void WritePropertyAssignment(string propertyName, string propertyValue)
        {
            try
            {
                // Wraps the value in double quotes, so propertyName Url and value x produce Url =
                // "x".
                WriteVerbatimLine(propertyName + " = \"" + propertyValue + "\"");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing assignment for property [{0}]", propertyName);
                throw;
            }
        }

        /// <summary>
        /// Writes the parameter definition.
        /// </summary>
        /// <param name="restServiceProcessParameter">The parameter to write.</param>
        public void WriteParameterDefinition(RestServiceProcessParameter restServiceProcessParameter)
        {
            try
            {
                // The inner type definition must implement INamespaceProvider; otherwise this cast
                // throws and the exception is logged with the parameter name.
                var parameterType = ((INamespaceProvider)restServiceProcessParameter.DataType.InnerTypeDefinition).Name;
                var contractDataType = restServiceProcessParameter.ContractType.IsEmpty()
                    ? parameterType
                    : restServiceProcessParameter.ContractType;

                // List is checked before nullable, so a list parameter never gets a trailing
                // question mark. Both type names are wrapped the same way so the two sides of
                // MapsTo stay parallel.
                if (restServiceProcessParameter.DataType.IsList())
                {
                    parameterType = string.Format("List<{0}>", parameterType);
                    contractDataType = string.Format("List<{0}>", contractDataType);
                }
                else if (restServiceProcessParameter.DataType.IsNullableWrapper())
                {
                    contractDataType += "?";
                    parameterType += "?";
                }

                // Suppose the inner type is named Int32 and is a nullable wrapper, with Name count
                // and empty ContractName and ContractType; this writes "Int32? count MapsTo Int32?
                // count". A list of Customer named items, with ContractType CustomerDto and
                // ContractName Items, writes "List<Customer> items MapsTo List<CustomerDto>
                // Items".
                var contractParameterName = restServiceProcessParameter.ContractName.IsEmpty()
                    ? restServiceProcessParameter.Name
                    : restServiceProcessParameter.ContractName;

                WriteLine("{0} {1} MapsTo {2} {3}", parameterType, restServiceProcessParameter.Name, contractDataType, contractParameterName);
            }
            catch (Exception ex)
            {
                // Guards against a null parameter so that logging cannot throw a second exception
                // that replaces the original.
                ExceptionLogger.LogException(ex, "writing parameter [{0}]", restServiceProcessParameter != null ? restServiceProcessParameter.Name : string.Empty);
                throw;
            }
        }

        /// <summary>
        /// Writes the uses statements.
        /// </summary>
        /// <param name="referenceTracker">The reference tracker.</param>
        /// <param name="operatingContext">The operating context.</param>
        public void WriteUsesStatements(IEnumerable<INamespaceProvider> referenceTracker, IOperatingContext operatingContext)
        {
            try
            {
                // CurrentIndent is passed so the generated uses statements line up with the
                // writer's present indentation level.
                Write(GenerateUsesStatements(referenceTracker, CurrentIndent, operatingContext));
                WriteLine();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing uses statements");
                throw;
            }
        }

        /// <summary>
        /// Writes an indented block between a start and an end line.
        /// </summary>
        /// <param name="startBlock">The opening line.</param>
        /// <param name="contentWriter">The content writer.</param>
        /// <param name="endBlock">The closing line.</param>
        private void WriteBlock(string startBlock, Action contentWriter, string endBlock)
        {
            // Order matters: start line, blank line, indent, content, unindent, blank line, end
            // line. This puts the content one level deeper than its markers, and the End line
            // returns to the start line's indent.
            WriteLine(startBlock);
            WriteLine();
            IncreaseIndent();
            contentWriter();
            DecreaseIndent();
            WriteLine();
            WriteLine(endBlock);
        }

        private string GetWebServiceType(bool isRenravelWebService)
        {
            // The returned keyword prefixes the process, input and output markers, including their
            // End lines.
            return isRenravelWebService ? "RenravelRestServiceProcess" : "RestServiceProcess";
        }

        #endregion
    }
}
