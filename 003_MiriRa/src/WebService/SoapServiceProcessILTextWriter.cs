/*
 * Writes the pieces of a SOAP service process definition as line-based text on top of
 * ILTextWriter. The three block methods share WriteContent, which writes a header and a blank
 * line, raises the indent, runs a caller-supplied callback for the body, lowers the indent, then
 * writes a blank line and the End keyword. The header keyword depends on whether the service is
 * internal. WritePropertyAssignment, WriteParameterDefinition and WriteUsesStatements each write
 * single lines, so when called from inside a callback they land within the open block. Each public
 * method logs a failure with its context and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
    /// <summary>
    /// Writes the intermediate text for a SOAP service process. Internal web services get a
    /// Renravel-prefixed keyword on every block, such as RenravelSoapServiceProcessInputs and
    /// EndRenravelSoapServiceProcessInputs.
    /// </summary>
    public class SoapServiceProcessILTextWriter : ILTextWriter
    {
        #region Constructors and Destructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SoapServiceProcessILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext)
        {
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteServiceProcess(string serviceNamespace, string serviceProcessName, bool isInternalWebService, Action contentWriter)
        {
            try
            {
                var keyword = GetServiceProcessKeyword(isInternalWebService);

                // For an external service with namespace Billing and name GetInvoice this writes
                // "SoapServiceProcess Billing.GetInvoice" and later "EndSoapServiceProcess".
                WriteContent(string.Format("{0} {1}.{2}", keyword, serviceNamespace, serviceProcessName), contentWriter, string.Format("End{0}", keyword));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing service process [{0}]", serviceProcessName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteInputs(bool isInternalWebService, Action contentWriter)
        {
            try
            {
                // The leading blank line separates this block from the End line of the block
                // written before it.
                WriteLine();
                var keyword = GetServiceProcessKeyword(isInternalWebService);

                // For an external service this writes "SoapServiceProcessInputs" and
                // "EndSoapServiceProcessInputs".
                WriteContent(string.Format("{0}Inputs", keyword), contentWriter, string.Format("End{0}Inputs", keyword));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing service process inputs");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteOutputs(bool isInternalWebService, Action contentWriter)
        {
            try
            {
                WriteLine();
                var keyword = GetServiceProcessKeyword(isInternalWebService);

                WriteContent(string.Format("{0}Outputs", keyword), contentWriter, string.Format("End{0}Outputs", keyword));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing service process outputs");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WritePropertyAssignment(string propertyName, string propertyValue)
        {
            try
            {
                // The value is inserted as given between quotes. For ("Method", "GetInvoice") the
                // line is Method = "GetInvoice", and a null value concatenates as empty, giving
                // Method = "".
                WriteLine(propertyName + " = \"" + propertyValue + "\"");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing assignment for property [{0}]", propertyName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteParameterDefinition(SoapServiceProcessParameter serviceProcessParameter)
        {
            try
            {
                var dataTypeName = serviceProcessParameter.DataType.InnerTypeDefinition.Name;
                // When no contract type is set, the contract side reuses the data type name.
                var contractTypeName = serviceProcessParameter.ContractType.IsEmpty() ? dataTypeName : serviceProcessParameter.ContractType;

                // Lists are checked first. Because the branches are exclusive, a list type is
                // wrapped in List<> and never also suffixed with "?".
                if (serviceProcessParameter.DataType.IsList())
                {
                    dataTypeName = string.Format("List<{0}>", dataTypeName);
                    contractTypeName = string.Format("List<{0}>", contractTypeName);
                }
                else if (serviceProcessParameter.DataType.IsNullableWrapper())
                {
                    dataTypeName += "?";
                    contractTypeName += "?";
                }

                // The contract name likewise falls back to the parameter's own name.
                var contractName = serviceProcessParameter.ContractName.IsEmpty() ? serviceProcessParameter.Name : serviceProcessParameter.ContractName;

                // For a list of Invoice named invoices, with an empty ContractType and
                // ContractName "Items", the line is "List<Invoice> invoices MapsTo List<Invoice>
                // Items".
                WriteLine("{0} {1} MapsTo {2} {3}", dataTypeName, serviceProcessParameter.Name, contractTypeName, contractName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing definition for parameter [{0}]", serviceProcessParameter.Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteUsesStatements(IEnumerable<INamespaceProvider> referenceTracker, IOperatingContext operatingContext)
        {
            try
            {
                // The statements are built at the current indent. The WriteLine that follows
                // separates them from whatever the caller writes next.
                Write(GenerateUsesStatements(referenceTracker, CurrentIndent, operatingContext));

                WriteLine();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing uses statements");
                throw;
            }
        }

        /// <summary>
        /// There is no catch here, so an exception from the callback reaches the calling public
        /// method, which logs it before any enclosing caller logs it again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteContent(string content, Action contentWriter, string endContent)
        {
            WriteLine(content);
            WriteLine();

            IncreaseIndent();

            // There is no finally, so if the callback throws, DecreaseIndent is skipped and the
            // End line is never written before the exception propagates.
            contentWriter();

            DecreaseIndent();

            WriteLine();
            WriteLine(endContent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetServiceProcessKeyword(bool isInternalWebService)
        {
            // The only difference between internal and external text is this prefix on every block
            // keyword.
            return isInternalWebService ? "RenravelSoapServiceProcess" : "SoapServiceProcess";
        }

        #endregion
    }
}
