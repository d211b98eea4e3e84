using System;
using System.Collections.Generic;
using System.IO;

using Renravel.Common;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.BoundedContext;
using MiriRa.Translation;

namespace MiriRa.WebService
{
    /// <summary>
    /// Writes the sections of a gRPC service process IL file. Each section opens with a start line,
    /// holds indented content and closes with an End line.
    /// </summary>
    public class GrpcServiceProcessILTextWriter : ILTextWriter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="innerWriter">The writer that IL will be written to.</param>
        /// <param name="operatingContext">Used to look up globals.</param>
        public GrpcServiceProcessILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
                : base(innerWriter, operatingContext)
        {
        }

        /// <summary>
        /// Writes a service process.
        /// </summary>
        /// <param name="serviceNamespace">The service namespace.</param>
        /// <param name="serviceProcessName">The service process name.</param>
        /// <param name="isInternalWebService">Whether the internal web service prefix is written.</param>
        /// <param name="contentWriter">An method to write the content of the service process.</param>
        public void WriteServiceProcess(string serviceNamespace, string serviceProcessName, bool isInternalWebService,
                Action contentWriter)
        {
            try
            {
                // The same prefix drives the start and end markers. For example, an internal
                // service with namespace Sales and name Order gives "RenravelGrpcServiceProcess
                // Sales.Order" and "EndRenravelGrpcServiceProcess".
                var prefix = GetPrefix(isInternalWebService);

                WriteContent(string.Format("{0} {1}.{2}", prefix, serviceNamespace, serviceProcessName), contentWriter,
                        string.Format("End{0}", prefix));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing service process [{0}]", serviceProcessName);
                throw;
            }
        }

        /// <summary>
        /// Writes the Inputs section of an IL file.
        /// </summary>
        /// <param name="isInternalWebService">Whether the internal web service prefix is written.</param>
        /// <param name="contentWriter">An method to write the content of the Inputs section of the file.</param>
        public void WriteInputs(bool isInternalWebService, Action contentWriter)
        {
            try
            {
                // The blank line separates this section from the one written before it.
                WriteLine();

                var prefix = GetPrefix(isInternalWebService);

                WriteContent(string.Format("{0}Inputs", prefix), contentWriter,
                        string.Format("End{0}Inputs",prefix));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing service process inputs");
                throw;
            }
        }

        /// <summary>
        /// writes the output section of a IL file.
        /// </summary>
        /// <param name="isInternalWebService">Whether the internal web service prefix is written.</param>
        /// <param name="contentWriter">An method to write the content of the output section of the file.</param>
        public void WriteOutputs(bool isInternalWebService, Action contentWriter)
        {
            try
            {
                WriteLine();

                var prefix = GetPrefix(isInternalWebService);

                WriteContent(string.Format("{0}Outputs", prefix), contentWriter, 
                        string.Format("End{0}Outputs", prefix));
                
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing service process outputs");
                throw;
            }
        }

        /// <summary>
        /// Write a property assignment seection of IL.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="propertyValue">The value of the property.</param>
        public void WritePropertyAssignment(string propertyName, string propertyValue)
        {
            try
            {
                // For example, "Method" and "Get" give the line Method = "Get".
                WriteLine(propertyName + " = \"" + propertyValue + "\"");
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing assignment for property [{0}]", propertyName);
                throw;
            }
        }

        /// <summary>
        /// Writes a service proccess parameter.
        /// </summary>
        /// <param name="serviceProcessParameter">The service process parameter.</param>
        public void WriteParameterDefinition(GrpcServiceProcessParameter serviceProcessParameter)
        {
            try
            {
                // The local type name is the inner type's name, so list and nullable types get
                // their wrapping added below.
                var dataType = serviceProcessParameter.DataType.InnerTypeDefinition.Name;

                // With no contract type set, the contract side uses the local type name.
                var contractType = serviceProcessParameter.ContractType.IsEmpty()
                                           ? dataType
                                           : serviceProcessParameter.ContractType;

                // Check if it is a list or a nullable type.
                if (serviceProcessParameter.DataType.IsList())
                {
                    dataType = string.Format("List<{0}>", dataType);
                    contractType = string.Format("List<{0}>", contractType);
                }
                else if (serviceProcessParameter.DataType.IsNullableWrapper())
                {
                    dataType += "?";
                    contractType += "?";
                }

                // With no contract name set, the parameter maps to a contract member of its own
                // name.
                var contractParameterName = serviceProcessParameter.ContractName.IsEmpty()
                                                    ? serviceProcessParameter.Name
                                                    : serviceProcessParameter.ContractName;

                // For example, an Int32 list parameter Ids with no contract settings gives
                // "List<Int32> Ids MapsTo List<Int32> Ids".
                WriteLine("{0} {1} MapsTo {2} {3}", dataType, serviceProcessParameter.Name, contractType,
                          contractParameterName);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing definition for parameter [{0}]", serviceProcessParameter.Name);
                throw;
            }
        }

        /// <summary>
        /// Writes a uses statement in IL format.
        /// </summary>
        /// <param name="referenceTracker">A collection of entities.</param>
        /// <param name="operatingContext">Used to look up globals.</param>
        public void WriteUsesStatements(IEnumerable<INamespaceProvider> referenceTracker,
                                        IOperatingContext operatingContext)
        {
            try
            {
                // Passes the current indent so the uses statements line up with the section
                // content around them.
                Write(GenerateUsesStatements(referenceTracker, CurrentIndent, operatingContext));
                WriteLine();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "writing uses statements");
                throw;
            }
        }
        
        string GetPrefix(bool isInternalWebService)
        {
            if (isInternalWebService)
            {
                return "RenravelGrpcServiceProcess";
            }

            return "GrpcServiceProcess";
        }

        /// <summary>
        /// The indent is only increased for contentWriter. If contentWriter throws, DecreaseIndent
        /// is skipped and the writer's indent is left one level too deep.
        /// </summary>
        void WriteContent(string startSectionText, Action contentWriter, string endSectionText)
        {
            WriteLine(startSectionText);
            WriteLine();
            IncreaseIndent();

            contentWriter();

            DecreaseIndent();
            WriteLine();
            WriteLine(endSectionText);
        }
    }
}
