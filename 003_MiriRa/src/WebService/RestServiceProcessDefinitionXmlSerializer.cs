using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MiriRa.WebService
{
    /// <summary>
    /// Represents an XML serializer for a <see cref="IRestServiceProcessDefinition"/>.
    /// </summary>
    public class RestServiceProcessDefinitionXmlSerializer : ModelDefinitionXmlSerializer, IRestServiceProcessDefinitionXmlSerializer
    {
        #region Methods

        #region Public

        /// <summary>
        ///   Deserializes a new instance of <see cref="IRestServiceProcessDefinition" /> from an <see cref="XDocument" />.
        /// </summary>
        /// <param name="serializedRestServiceProcessDefinition">
        ///   The serialized Rest service process definition.
        /// </param>
        /// <param name="libraryDco">
        ///   The library DCO that needs to be referenced.
        /// </param>
        /// <returns>
        ///   A deserialized instance of <see cref="IRestServiceProcessDefinition" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRestServiceProcessDefinition Deserialize(XDocument serializedRestServiceProcessDefinition, LibraryDco libraryDco)
        {
            try
            {
                // With a null load context a service reference that cannot be found stays null
                // instead of being replaced by a placeholder.
                return Deserialize(serializedRestServiceProcessDefinition, libraryDco, null);
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown unchanged, so callers still see the
                // original failure and stack trace.
                ExceptionLogger.LogException(e, "deserializing a restService process");
                throw;
            }
        }

        /// <summary>
        /// Deserializes a new instance of <see cref="IRestServiceProcessDefinition">Rest service process definition</see> from an <see cref="XDocument"/>.
        /// </summary>
        /// <param name="serializedRestServiceProcessDefinition">The serialized Rest service process definition.</param>
        /// <param name="libraryDco">The library DCO that needs to be referenced.</param>
        /// <param name="modelLoadContext">The load context of the library DCO.</param>
        /// <returns>A deserialized instance of <see cref="IRestServiceProcessDefinition"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRestServiceProcessDefinition Deserialize(XDocument serializedRestServiceProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
            try
            {
                // The root element and its RestProcessId and Name attributes are required; a
                // document without them fails to load.
                XElement serviceProcessDefinitionElement =
                    serializedRestServiceProcessDefinition.RequiredElement("RestProcessDefinition");
                Identifier serviceProcessId =
                    Identifier.Parse(serviceProcessDefinitionElement.RequiredAttribute("RestProcessId"));
                string serviceProcessName = serviceProcessDefinitionElement.RequiredAttribute("Name");
                string methodName = serviceProcessDefinitionElement.OptionalElement<string>("MethodName");

                // build Service Process Definition
                RestServiceProcessDefinition serviceProcessDefinition =
                    new RestServiceProcessDefinition(serviceProcessName, serviceProcessId, libraryDco)
                    {
                        Description = serviceProcessDefinitionElement.OptionalElement<string>("Description"),
                        ServiceReference = this.ConstructRestServiceReference(serviceProcessDefinitionElement,
                            libraryDco, modelLoadContext),
                        RestCategory =
                            serviceProcessDefinitionElement.OptionalElement<string>("RestCategory"),
                        MethodName = methodName,
                        OperationId =
                            serviceProcessDefinitionElement.OptionalElement<string>("OperationId", methodName),
                        HttpMethod =
                            serviceProcessDefinitionElement.OptionalElement<string>("HttpMethod"),
                        Path = serviceProcessDefinitionElement.OptionalElement<string>("Path"),
                        BaseUrl = serviceProcessDefinitionElement.OptionalElement<string>("BaseUrl"),
                        IsRenravelWebService = serviceProcessDefinitionElement.OptionalElement<bool>("IsRenravelWebService")
                    };

                // Must run after the object initializer, because the service address reference is
                // only built when ServiceReference was resolved to a non-null value.
                this.ConstructParameters(serviceProcessDefinition, serviceProcessDefinitionElement);
                this.ConstructParameters(serviceProcessDefinition.InputParameters, "Inputs", serviceProcessDefinitionElement);
                this.ConstructParameters(serviceProcessDefinition.OutputParameters, "Outputs", serviceProcessDefinitionElement);
                this.ConstructSecurityParameters(serviceProcessDefinition.RestSecurityParameters, serviceProcessDefinitionElement);

                return serviceProcessDefinition;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deserializing a rest service process");
                throw;
            }
        }

        /// <summary>
        ///   Serializes an instance of <see cref="IRestServiceProcessDefinition"><c>Rest service process definition</c></see>
        ///   to an <see cref="XDocument" />.
        /// </summary>
        /// <param name="restServiceProcessDefinition">
        ///   The Rest service process definition instance.
        /// </param>
        /// <returns>
        ///   An <see cref="XDocument" /> containing the serialized Rest service process definition.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XDocument Serialize(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                // Checked inside the try block, so a null argument is also logged before the
                // exception propagates.
                Guard.NullArgument(restServiceProcessDefinition, "restServiceProcessDefinition");

                XElement restServiceProcessDefinitionElement =
                    new XElement("RestProcessDefinition");
                restServiceProcessDefinitionElement.Add(new XAttribute("RestProcessId",
                    restServiceProcessDefinition.Id));
                restServiceProcessDefinitionElement.Add(new XAttribute("Name",
                    restServiceProcessDefinition.Name));

                // Empty strings are not written, so an empty value and a null value both load back
                // as whatever OptionalElement returns for a missing element.
                if (restServiceProcessDefinition.Description.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("Description",
                        restServiceProcessDefinition.Description));
                }

                // ServiceReferenceId is written as an attribute, while ServiceAddressId below is a
                // child element; the load code reads them the same way, so the two forms must not
                // be swapped.
                if (restServiceProcessDefinition.ServiceReference != null)
                {
                    restServiceProcessDefinitionElement.Add(new XAttribute("ServiceReferenceId",
                        restServiceProcessDefinition.ServiceReference.Id));
                }

                if (restServiceProcessDefinition.ServiceAddressProcessReference != null)
                {
                    restServiceProcessDefinitionElement.Add(new XElement("ServiceAddressId",
                        restServiceProcessDefinition.ServiceAddressProcessReference.ServiceAddressId));
                }

                if (restServiceProcessDefinition.RestCategory.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("RestCategory",
                        restServiceProcessDefinition.RestCategory));
                }

                if (restServiceProcessDefinition.MethodName.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("MethodName",
                        restServiceProcessDefinition.MethodName));
                }

                if (restServiceProcessDefinition.OperationId.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("OperationId",
                        restServiceProcessDefinition.OperationId));
                }

                if (restServiceProcessDefinition.HttpMethod.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("HttpMethod",
                        restServiceProcessDefinition.HttpMethod));
                }

                if (restServiceProcessDefinition.Path.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("Path",
                        restServiceProcessDefinition.Path));
                }

                // Only a true value is written; on load the missing element reads back as false,
                // so both values survive a round trip.
                if (restServiceProcessDefinition.IsRenravelWebService)
                {
                    restServiceProcessDefinitionElement.Add(new XElement("IsRenravelWebService",
                        restServiceProcessDefinition.IsRenravelWebService));
                }

                if (restServiceProcessDefinition.BaseUrl.IsNotEmpty())
                {
                    restServiceProcessDefinitionElement.Add(new XElement("BaseUrl",
                        restServiceProcessDefinition.BaseUrl));
                }

                this.SerializeParameterCollection(restServiceProcessDefinition.InputParameters, "Inputs", restServiceProcessDefinitionElement);
                this.SerializeParameterCollection(restServiceProcessDefinition.OutputParameters, "Outputs", restServiceProcessDefinitionElement);
                this.SerializeSecurityParameterCollection(restServiceProcessDefinition.RestSecurityParameters, restServiceProcessDefinitionElement);

                // The root element must be named "RestProcessDefinition", because Deserialize
                // requires exactly that name.
                return new XDocument(restServiceProcessDefinitionElement);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing RestService Process [{0}]", restServiceProcessDefinition);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// This method serializes the parameter collection and adds them to the passed rest service process definition element
        /// </summary>
        /// <param name="parameterCollection">RestServiceProcessDefinitionParameter parameters. </param>
        /// <param name="type">Specifies whether the parameter list is input or output. Possible values are "Inputs" and "Outputs".</param>
        /// <param name="restServiceProcessDefinitionElement">XElement of rest service process definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SerializeParameterCollection(RestServiceProcessParameterCollection parameterCollection, string type, XElement restServiceProcessDefinitionElement)
        {
            // An empty collection writes no "Inputs"/"Outputs" element at all; on load a missing
            // list element is skipped, so both forms read back as an empty collection.
            if (parameterCollection.Any())
            {
                // The list element is added to the parent before it is filled, so the parameters
                // appended afterwards are part of the output document.
                XElement parameterListElement = new XElement(type);
                restServiceProcessDefinitionElement.Add(parameterListElement);
                // Parameters whose DataType is null are dropped silently, because DataType.Id is
                // required to write the DataType attribute; such a parameter does not survive a
                // save and load round trip.
                foreach (RestServiceProcessParameter currentParameter in parameterCollection.Where(currentParameter => currentParameter.DataType != null))
                {
                    XElement parameterElement = new XElement("Parameter",
                        new XAttribute("Name", currentParameter.Name),
                        new XAttribute("ContractName", currentParameter.ContractName ?? string.Empty),
                        new XAttribute("ContractType", currentParameter.ContractType ?? string.Empty),
                        new XAttribute("DataType", currentParameter.DataType.Id),
                        new XAttribute("ParameterType", currentParameter.ParameterType),
                        new XAttribute("IsOptional", currentParameter.IsOptional));
                    // ParameterId is written only when present; on load a missing id is replaced
                    // by a new one.
                    if (currentParameter.Id != null)
                    {
                        parameterElement.SetAttributeValue("ParameterId", currentParameter.Id);
                    }

                    // None is the default on load, so it is left out here to keep the document
                    // small.
                    if (currentParameter.Classification != VariableClassificationType.None)
                    {
                        parameterElement.SetAttributeValue("Classification", currentParameter.Classification);    
                    }
                    
                    parameterListElement.Add(parameterElement);
                }
            }
        }

        /// <summary>
        /// This method serializes the security parameter collection and adds them to the passed rest service process definition element
        /// </summary>
        /// <param name="securityParameterCollection">RestSecurityParameter collection. </param>
        /// <param name="restServiceProcessDefinitionElement">XElement of rest service process definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SerializeSecurityParameterCollection(RestSecurityParameterCollection securityParameterCollection, XElement restServiceProcessDefinitionElement)
        {
            if (securityParameterCollection.Any())
            {
                XElement securityParameterListElement = new XElement("SecurityParameters");
                restServiceProcessDefinitionElement.Add(securityParameterListElement);
                // Only the security definition id is stored for each security parameter; on load
                // each id is added back in document order.
                foreach (IRestSecurityParameter currentSecurityParameter in securityParameterCollection)
                {
                    XElement parameterElement = new XElement("SecurityParameter",
                        new XAttribute("SecurityDefinitionId", currentSecurityParameter.SecurityDefinitionId));
                    securityParameterListElement.Add(parameterElement);
                }
            }
        }
        
        /// <summary>
        /// This method constructs the ServiceAddressProcessReference reference object.
        /// </summary>
        /// <param name="restServiceProcessDefinition">RestService process definition. </param>
        /// <param name="restServiceProcessDefinitionElement">RestService process definition element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstructParameters(
            RestServiceProcessDefinition restServiceProcessDefinition,
            XElement restServiceProcessDefinitionElement)
        {
            // Without a resolved service reference any stored ServiceAddressId is ignored, so the
            // address link is lost on the next save as well.
            if(restServiceProcessDefinition.ServiceReference != null)
            { 
                string serviceAddressId = restServiceProcessDefinitionElement.OptionalElement<string>("ServiceAddressId");
                if(!string.IsNullOrEmpty(serviceAddressId))
                { 
                    Identifier identifier = Identifier.Parse(serviceAddressId);
                    restServiceProcessDefinition.ServiceAddressProcessReference = new ServiceAddressProcessReference(identifier, restServiceProcessDefinition);
                }
            }
        }

        /// <summary>
        /// This method constructs the parameter collection object using the RestService process definition xml as the xml element.
        /// </summary>
        /// <param name="parameters">RestService process definition's parameters. </param>
        /// <param name="type">Specifies whether the parameter list is input or output. Possible values are "Inputs" and "Outputs".</param>
        /// <param name="restServiceProcessDefinitionElement">RestService process definition element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstructParameters(RestServiceProcessParameterCollection parameters, string type, XElement restServiceProcessDefinitionElement)
        {
            XElement parameterListElement = restServiceProcessDefinitionElement.Element(type);

            if (parameterListElement != null)
            {
                foreach (XElement currentParameterElement in parameterListElement.Elements("Parameter"))
                {
                    string name = currentParameterElement.RequiredAttribute("Name");
                    string contractName = currentParameterElement.OptionalAttribute("ContractName");
                    string contractType = currentParameterElement.OptionalAttribute("ContractType");
                    // DataType is required; a parameter element without it stops the whole load
                    // with an exception.
                    Identifier dataTypeId = Identifier.Parse(currentParameterElement.RequiredAttribute("DataType"));
                    ITypeDefinition dataType = this.GetParameterDataType(dataTypeId);
                    RestProcessParameterType parameterType = this.GetParameterType(currentParameterElement);
                    bool isOptionalParameter = currentParameterElement.OptionalAttribute<bool>("IsOptional");
                    // The empty default keeps the classification parse below from running when the
                    // attribute is absent.
                    string parameterClassification = currentParameterElement.OptionalAttribute<string>("Classification", string.Empty);
                    VariableClassificationType parameterClassificationType = VariableClassificationType.None;
                    // A missing or empty Classification attribute means None; any other text must
                    // match a VariableClassificationType name for ToEnum to succeed.
                    if (!string.IsNullOrEmpty(parameterClassification))
                    {
                        parameterClassificationType = parameterClassification.ToEnum<VariableClassificationType>();
                    }
                    string parameterIdString = currentParameterElement.OptionalAttribute("ParameterId");
                    // A parameter without a stored ParameterId gets a fresh identifier on every
                    // load, so its id differs between two loads of the same document until it is
                    // saved again.
                    Identifier parameterId = parameterIdString.IsNotEmpty() ? Identifier.Parse(parameterIdString) : GuidIdentifier.NewGuid;
                    parameters.Add(name, contractName, contractType, dataType, parameterType, isOptionalParameter, parameterId, parameterClassificationType);
                    
                }
            }
        }

        /// <summary>
        /// This method constructs the RestSecurityParameters collection using the RestService process definition xml as the xml element.
        /// </summary>
        /// <param name="securityParameters">SecurityParameters for rest service process definition.</param>
        /// <param name="restServiceProcessDefinitionElement">RestService process definition element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstructSecurityParameters(RestSecurityParameterCollection securityParameters, XElement restServiceProcessDefinitionElement)
        {
            XElement securityParameterListElement = restServiceProcessDefinitionElement.Element("SecurityParameters");

            if (securityParameterListElement != null)
            {
                foreach (XElement securityParameterElement in securityParameterListElement.Elements("SecurityParameter"))
                {
                    // SecurityDefinitionId is required on every SecurityParameter element; a
                    // missing or unparsable id stops the load.
                    Identifier securityDefinitionId = Identifier.Parse(securityParameterElement.RequiredAttribute("SecurityDefinitionId"));
                    securityParameters.Add(securityDefinitionId);
                }
            }
        }

        /// <summary>
        /// This method gets the requested parameter type.
        /// </summary>
        /// <param name="dataTypeId">Identifier of the required parameter </param>
        /// <returns>returns parameter data type if it find the requested type, otherwise returns a missing data type. </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ITypeDefinition GetParameterDataType(Identifier dataTypeId)
        {
            // An unknown data type id never fails the load; a placeholder type carrying the same
            // id is used instead, so the id is written back unchanged on the next save.
            ITypeDefinition dataType = TypeDefinitionService.Current.FindById(dataTypeId);
            if (dataType == null)
            {
                dataType = TypeDefinitionService.Current.CreateMissingType(dataTypeId);
            }

            return dataType;
        }

        /// <summary>
        /// Constructs a <see cref="IServiceReferenceDefinition"/> from the given parameters.
        /// </summary>
        /// <param name="serviceProcessDefinitionElement">Service Process Definition XML Element.</param>
        /// <param name="libraryDco">Library Dco.</param>
        /// <param name="modelLoadContext">Model Load Context.</param>
        /// <returns>Service Reference Definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IServiceReferenceDefinition ConstructRestServiceReference(XElement serviceProcessDefinitionElement, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
            IServiceReferenceDefinition restServiceReference = null;
            string referenceIdString = serviceProcessDefinitionElement.OptionalAttribute("ServiceReferenceId");
            if (referenceIdString.IsNotEmpty())
            {
                Identifier referenceId = Identifier.Parse(referenceIdString);
                restServiceReference = RestServiceReferenceDefinitionService.Current.FindById(referenceId);
                // A placeholder is created only when a load context is passed; the two-argument
                // Deserialize passes null, so an unknown reference there leaves ServiceReference
                // null and the ServiceReferenceId attribute is not written again on the next save.
                if (restServiceReference == null && modelLoadContext != null)
                {
                    restServiceReference = RestServiceReferenceDefinitionService.Current.CreateMissingRestServiceReference(referenceId, libraryDco);
                }
            }

            return restServiceReference;
        }

        /// <summary>
        /// This method gets and parses the rest processrequired parameter type.
        /// </summary>
        /// <param name="parameterElement">Parameter element. </param>
        /// <returns>returns <see cref="RestProcessParameterType"/>. </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RestProcessParameterType GetParameterType(XElement parameterElement)
        {
            string parameterTypeAttribute = parameterElement.OptionalAttribute("ParameterType");
            RestProcessParameterType parameterType = RestProcessParameterType.Unknown;
            // A missing or empty ParameterType attribute gives Unknown instead of failing the
            // load.
            if (parameterTypeAttribute.IsNotEmpty())
            {
                parameterType = parameterTypeAttribute.ToEnum<RestProcessParameterType>();
            }

            return parameterType;
        }

        #endregion
    }
}
