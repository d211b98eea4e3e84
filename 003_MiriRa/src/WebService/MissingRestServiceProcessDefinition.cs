using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;
using MiriRa.Common;

namespace MiriRa.WebService
{
    /// <summary>
    /// <see cref="MissingRestServiceProcessDefinition"/> class defines the meta-model for service method in a service provided by an external service provider.
    /// </summary>
    public class MissingRestServiceProcessDefinition : MissingModelDefinition, IRestServiceProcessDefinition
    {
        #region Data Members

        private readonly LibraryDco libraryDco;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingRestServiceProcessDefinition"/> class.
        /// </summary>
        /// <param name="modelId">Renravel Identifier for <see cref="Identifier"/> object.</param>
        /// <param name="libraryDco">The library DCO.</param>
        /// <param name="missingModelIndex">Zero based index of missing model definition.</param>
        public MissingRestServiceProcessDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex)
            : base(modelId, ModelType.ServiceProcess, missingModelIndex)
        {
            // Kept so the namespace and the library definition can be built from it on demand.
            this.libraryDco = libraryDco;

            // Each collection gets this instance as its owner. The private setter raises
            // PropertyChanged here, but no listener can be attached yet during construction.
            InputParameters = new RestServiceProcessParameterCollection(this, RestProcessParameterType.Input);
            OutputParameters = new RestServiceProcessParameterCollection(this, RestProcessParameterType.Output);
            // Security parameters are created once here; the private setter means callers cannot
            // replace the collection afterwards.
            RestSecurityParameters = new RestSecurityParameterCollection(this);
        }

        
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a clone.
        /// </summary>
        public bool IsClone
        {
            get => isClone;
            set
            {
                // A repeated assignment of the same value returns early so listeners are not
                // notified of changes that did not happen.
                if (isClone == value)
                {
                    return;
                }

                isClone = value;
                RaisePropertyChanged(nameof(IsClone));
            }
        }

        private bool isClone;

        /// <summary>
        /// Gets the localized qualified name for the model.
        /// </summary>
        public string LocalizedQualifiedName => Name;

        /// <inheritdoc />
        public NamespaceInfo Namespace
        {
            // The namespace is built from the library on first read and cached, so later reads
            // return the same instance and it is not null after this getter runs.
            get => @namespace ?? (@namespace = new NamespaceInfo(new LazyLibraryDefinition(libraryDco), ModelType));
            set
            {
                // Comparing through the getter rather than the field forces the lazy namespace to
                // exist before the comparison, so a null value never counts as equal to an
                // uncreated namespace.
                if (Namespace == value)
                {
                    return;
                }

                @namespace = value;

                // QualifiedName is derived from Namespace, so listeners are told about it as well
                // as about Namespace itself.
                RaisePropertyChanged(nameof(QualifiedName));
                RaisePropertyChanged(nameof(Namespace));
            }
        }

        private NamespaceInfo @namespace;
        
        /// <summary>
        /// Gets the qualified name of the Model.
        /// </summary>
        public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;
  
        /// <summary>
        /// Gets the component type.
        /// </summary>
        public ComponentType ComponentType => ComponentType.None;

        /// <summary>
        /// Gets the library definition.
        /// </summary>
        public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(libraryDco);

        /// <summary>
        /// Gets the persistence path details.
        /// </summary>
        public PersistencePathDetailsDco PersistencePathDetails => null;

        /// <summary>
        /// Gets the category.
        /// </summary>
        public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

        /// <summary>
        /// Gets or sets the description of the library model definition.
        /// </summary>
        public string Description
        {
            get => description;
            set
            {
                // Ordinal comparison means values differing only in case or culture still count as
                // a change; two nulls count as equal and raise nothing.
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        private string description;

        /// <summary>
        /// Gets a value indicating whether this instance has missing dependency.
        /// </summary>
        public bool HasMissingDependency => true;

        /// <summary>
        /// Gets a value indicating whether this instance is missing model.
        /// </summary>
        public bool IsMissingModel => true;

        /// <summary>
        /// Gets a value indicating whether this instance is test model.
        /// </summary>
        public bool IsTestModel => false;

        /// <summary>
        /// Gets the REST Service <see cref="HttpMethod"/>. This method used in REST Service call.
        /// </summary>
        /// <value>The HTTP method.</value>
        public string HttpMethod
        {
            get => httpMethod;
            set
            {
                // Same ordinal rule as the other text settings: only a real change of the stored
                // text raises PropertyChanged.
                if (string.Equals(httpMethod, value, StringComparison.Ordinal))
                {
                    return;
                }

                httpMethod = value;
                RaisePropertyChanged(nameof(HttpMethod));
            }
        }

        private string httpMethod;

        /// <summary>
        /// Gets or sets the Path of REST service definition.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get => path;
            set
            {
                if (string.Equals(path, value, StringComparison.Ordinal))
                {
                    return;
                }

                path = value;
                RaisePropertyChanged(nameof(Path));
            }
        }

        private string path;

        /// <summary>
        /// Gets or sets the REST service process definition category.
        /// Category ex. 'Person' , 'User'
        /// </summary>
        /// <value>The REST category.</value>
        public string RestCategory
        {
            get => restCategory;
            set
            {
                if (string.Equals(restCategory, value, StringComparison.Ordinal))
                {
                    return;
                }

                restCategory = value;
                RaisePropertyChanged(nameof(RestCategory));
            }
        }

        private string restCategory;

        /// <summary>
        /// Gets the security reference.
        /// </summary>
        /// <value>The security reference.</value>
        public IServiceAddressProcessReference ServiceAddressProcessReference
        {
            get => serviceAddressProcessReference;
            set
            {
                // object.Equals is null-safe and uses the reference's own equality if it overrides
                // it; otherwise only the same instance counts as unchanged.
                if (Equals(serviceAddressProcessReference, value))
                {
                    return;
                }

                serviceAddressProcessReference = value;
                RaisePropertyChanged(nameof(ServiceAddressProcessReference));
            }
        }

        private IServiceAddressProcessReference serviceAddressProcessReference;

        /// <summary>
        /// Gets the name of the method in service provider that corresponds to service process definition.
        /// </summary>
        public string MethodName
        {
            get => methodName;
            set
            {
                if (string.Equals(methodName, value, StringComparison.Ordinal))
                {
                    return;
                }

                methodName = value;
                RaisePropertyChanged(nameof(MethodName));
            }
        }

        private string methodName;

        /// <summary>
        /// Gets or sets the id using which <see cref="IRestServiceProcessDefinition"/> corresponding method can be identified.
        /// </summary>
        public string OperationId
        {
            get => operationId;
            set
            {
                if (string.Equals(operationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                operationId = value;
                RaisePropertyChanged(nameof(OperationId));
            }
        }

        private string operationId;

        /// <summary>
        /// Gets reference to parent <see cref="IServiceReferenceDefinition"/>.
        /// </summary>
        /// <value>The service reference.</value>
        public IServiceReferenceDefinition ServiceReference
        {
            get => serviceReference;
            set
            {
                // Setting the same parent reference again raises no notification; null to null is
                // also treated as unchanged.
                if (Equals(serviceReference, value))
                {
                    return;
                }

                serviceReference = value;
                RaisePropertyChanged(nameof(ServiceReference));
            }
        }

        private IServiceReferenceDefinition serviceReference;

        /// <summary>
        /// Gets or sets a value indicating whether REST Service process definition using renravel web service.
        /// </summary>
        public bool IsRenravelWebService
        {
            get => isRenravelWebService;
            set
            {
                if (isRenravelWebService == value)
                {
                    return;
                }

                isRenravelWebService = value;
                RaisePropertyChanged(nameof(IsRenravelWebService));
            }
        }

        private bool isRenravelWebService;

        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        /// <value>The base URL.</value>
        public string BaseUrl
        {
            // BaseUrl is backed by a field that holds the manually set address.
            get => manualBaseUrl;
            set
            {
                if (string.Equals(manualBaseUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                manualBaseUrl = value;
                RaisePropertyChanged(nameof(BaseUrl));
            }
        }

        private string manualBaseUrl;

        /// <summary>
        /// Gets the input parameters that need to be provided to <see cref="IRestServiceProcessDefinition"/> method in order for it to execute.
        /// </summary>
        public RestServiceProcessParameterCollection InputParameters
        {
            get => inputParameters;
            private set
            {
                // The same collection instance is not announced twice.
                if (Equals(inputParameters, value))
                {
                    return;
                }

                inputParameters = value;
                RaisePropertyChanged(nameof(InputParameters));
            }
        }

        private RestServiceProcessParameterCollection inputParameters;

        /// <summary>
        /// Gets the output parameters of the <see cref="IRestServiceProcessDefinition"/>.
        /// </summary>
        public RestServiceProcessParameterCollection OutputParameters
        {
            get => outputParameters;
            private set
            {
                if (Equals(outputParameters, value))
                {
                    return;
                }

                outputParameters = value;
                RaisePropertyChanged(nameof(OutputParameters));
            }
        }

        private RestServiceProcessParameterCollection outputParameters;

        /// <summary>
        /// Null here rather than an empty dictionary, because a missing model has no parameter type
        /// information; callers need to handle null.
        /// </summary>
        public IDictionary<string, ITypeDefinition> InputParameterTypes => null;

        public IDictionary<string, ITypeDefinition> OutputParameterTypes => null;

        /// <summary>
        /// Always empty, so no parameter is ever reported as a valid input for a missing operation.
        /// </summary>
        public IEnumerable<RestServiceProcessParameter> ValidInputs
        {
            get { return Enumerable.Empty<RestServiceProcessParameter>(); }
        }

        /// <summary>
        /// Always empty, so no parameter is ever reported as a valid output for a missing
        /// operation.
        /// </summary>
        public IEnumerable<RestServiceProcessParameter> ValidOutputs
        {
            get { return Enumerable.Empty<RestServiceProcessParameter>(); }
        }

        /// <summary>
        /// Gets the REST security parameters.
        /// </summary>
        /// <value>The REST security parameters.</value>
        public RestSecurityParameterCollection RestSecurityParameters
        {
            get => restSecurityParameters;
            private set
            {
                if (Equals(restSecurityParameters, value))
                {
                    return;
                }

                restSecurityParameters = value;
                RaisePropertyChanged(nameof(RestSecurityParameters));
            }
        }

        private RestSecurityParameterCollection restSecurityParameters;

        /// <summary>
        /// Gets a collection of parameter names and their corresponding typedefintions that are valid input to this web service process.
        /// </summary>
        public IDictionary<string, ITypeDefinition> ValidInputParameterTypes => null;

        /// <summary>
        /// Gets a collection of parameter names and their corresponding typedefintions that are valid outputs from this web service process.
        /// </summary>
        public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes => null;

        #endregion

        #region Methods

        /// <summary>
        /// Create clone i.e a new instance of <see cref="IModelDefinition"/> with same structure.
        /// </summary>
        public object Clone()
        {
            try
            {
                // Only the id, library and missing-model index carry over; HTTP method, path, base
                // URL and the other settings keep their defaults, and the clone gets its own
                // parameter collections from the constructor.
                var clone = new MissingRestServiceProcessDefinition(Id, libraryDco, MissingModelIndex)
                {
                    IsClone = true
                };

                return clone;
            }
            catch (Exception e)
            {
                // The exception is logged with this instance's description and then rethrown with
                // "throw;" so the original stack trace is kept.
                ExceptionLogger.LogException(e, "creating clone of missing restService process definition [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Update cloned version of this instance with given library.
        /// </summary>
        /// <param name="targetLibraryDefinition">new library definition to be attached to cloned model definition</param>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition) { }

        /// <summary>
        /// Create type definition representation of this instance, since missing restservice process does not have type 
        /// representation we return null.
        /// </summary>
        /// <param name="operatingContext"></param>
        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // A missing REST operation has no type representation, so callers always get null.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating type definition [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Updates the model from source model definition.
        /// </summary>
        /// <param name="sourceModelDefinition">Source model definition.</param>
        /// <param name="operatingContext"></param>
        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext) { }

        /// <summary>
        /// Gets the type definition.
        /// </summary>
        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Always null; a missing model has no complex type behind it.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting type definition [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets input output parameters.
        /// </summary>
        public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
        {
            try
            {
                // Returns null rather than an empty sequence, so callers must check before
                // enumerating.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input output parameters [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets input parameters.
        /// </summary>
        public IEnumerable<IProcessParameter> RetrieveInputParameters()
        {
            try
            {
                // Returns null rather than an empty sequence, so callers must check before
                // enumerating.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input parameters [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets output parameters.
        /// </summary>
        public IEnumerable<IProcessParameter> RetrieveOutputParameters()
        {
            try
            {
                // Returns null rather than an empty sequence, so callers must check before
                // enumerating.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting output parameters [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets the type definitions of the input and output parameters.
        /// </summary>
        public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
        {
            try
            {
                var parameterTypes = new HashSet<ITypeDefinition>();

                // A HashSet is used so a type shared by several input and output parameters is
                // returned once; the result has no guaranteed order.
                parameterTypes.AddRange(InputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));
                // Output types go into the same set, so a type used both as input and as output
                // appears only once.
                parameterTypes.AddRange(OutputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));

                return parameterTypes;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input out put types [{0}]", this);
                throw;
            }
        }
        #endregion

        #region Object Overrides

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Reading Namespace here creates the cached namespace if it has not been created yet.
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
        }
        #endregion

        #region INotifyPropertyChanged

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public bool IsImmutable
        {
            // Only reports and stores the flag; the setters of this class do not check it before
            // applying a change.
            get => isImmutable;
            set
            {
                if (isImmutable == value)
                {
                    return;
                }

                isImmutable = value;
                RaisePropertyChanged(nameof(IsImmutable));
            }
        }

        private bool isImmutable;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the given property.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call reads the handler once, so a listener that unsubscribes on
            // another thread between the check and the call does not cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
