/*
 * Describes one gRPC service process in the model: the service reference and address, the service
 * and method names, and separate collections of input and output parameters. Every public setter
 * returns early when the value is unchanged, passes IsImmutable to Guard.State and raises
 * property-change notifications. The composite type definition is built from the parameters on
 * first request and cached. A later update from another definition edits the cached Inputs and
 * Outputs members in place. Clone makes its copy by serializing to XML and reading it back.
 */
#region Using Directives

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace MiriRa.WebService
{
    public class GrpcServiceProcessDefinition : ModelDefinition<IGrpcServiceProcessDefinition>,
                                                IGrpcServiceProcessDefinition
    {
        #region Fields

        /// <summary>
        /// Serializes the lazy build of _typeDefinition in GetTypeDefinition so that two concurrent
        /// first callers do not both build it.
        /// </summary>
        private readonly object _lock = new object();
        private string _defaultAddress;
        private GrpcServiceProcessParameterCollection _inputParameters;
        private bool _isRenravelWebService;
        private string _method;
        private GrpcServiceProcessParameterCollection _outputParameters;
        private string _serviceName;
        private string _serviceNamespace;
        private string _grpcServiceName;
        private IGrpcServiceProcessDefinitionXmlSerializer _grpcServiceProcessDefinitionXmlSerializer;
        private IServiceReferenceDefinition _serviceReference;
        private TagCollection _tags;
        /// <summary>
        /// Cache filled by SetTypeDefinition; it stays null until GetTypeDefinition is first
        /// called, and RebuildTypeDefinition only changes it once it exists.
        /// </summary>
        private ComplexTypeDefinition _typeDefinition;
        private IServiceAddressProcessReference _serviceAddressProcessReference;

        #endregion

        #region Properties

        public override ModelType ModelType => ModelType.GrpcServiceProcess;

        public override bool IsImmutable => base.IsImmutable;

        /// <summary>
        /// Follows the same pattern as the other setters: an unchanged value returns before the
        /// immutability check, so assigning the current collection again never reaches Guard.State.
        /// </summary>
        public override TagCollection Tags
        {
            get => _tags;
            set
            {
                if (Equals(_tags, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable entity: {this}");

                _tags = value;

                OnPropertyChanged(nameof(Tags));
            }
        }

        /// <summary>
        /// Comes from the service reference, so it is null while ServiceReference is null; ToString
        /// and SetTypeDefinition read it.
        /// </summary>
        public override NamespaceInfo Namespace => ServiceReference?.PropertyNamespace;

        public IServiceReferenceDefinition ServiceReference
        {
            get => _serviceReference;
            // Raises a change for Namespace as well as ServiceReference, because Namespace is
            // computed from the reference and has no setter of its own.
            set
            {
                if (Equals(_serviceReference, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable gRPC service process: {this}");

                _serviceReference = value;

                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(ServiceReference));
            }
        }

        public IServiceAddressProcessReference ServiceAddressProcessReference
        {
            get => _serviceAddressProcessReference;
            set
            {
                if (Equals(_serviceAddressProcessReference, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable gRPC service process: {this}");

                _serviceAddressProcessReference = value;

                OnPropertyChanged(nameof(ServiceAddressProcessReference));
            }
        }

        public string ServiceName
        {
            get => _serviceName;
            // The comparison is ordinal, so "Orders" and "orders" count as different and the
            // change notification fires.
            set
            {
                if (string.Equals(_serviceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable service process: {this}");

                _serviceName = value;

                OnPropertyChanged(nameof(ServiceName));
            }
        }

        public string ServiceNamespace
        {
            get => _serviceNamespace;
            set
            {
                if (string.Equals(_serviceNamespace, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable service process: {this}");

                _serviceNamespace = value;

                OnPropertyChanged(nameof(ServiceNamespace));
            }
        }

        public string GrpcServiceName
        {
            get => _grpcServiceName;
            set
            {
                if (string.Equals(_grpcServiceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable service process: {this}");

                _grpcServiceName = value;

                OnPropertyChanged(nameof(GrpcServiceName));
            }
        }

        public string DefaultAddress
        {
            get => _defaultAddress;
            set
            {
                if (string.Equals(_defaultAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable service process: {this}");

                _defaultAddress = value;

                OnPropertyChanged(nameof(DefaultAddress));
            }
        }

        public string Method
        {
            get => _method;
            set
            {
                if (string.Equals(_method, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable service process: {this}");

                _method = value;

                OnPropertyChanged(nameof(Method));
            }
        }

        public bool IsRenravelWebService
        {
            get => _isRenravelWebService;
            set
            {
                if (_isRenravelWebService == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");

                _isRenravelWebService = value;

                OnPropertyChanged(nameof(IsRenravelWebService));
            }
        }

        public GrpcServiceProcessParameterCollection InputParameters
        {
            get => _inputParameters;
            // The setter is private, so the collection object is only replaced in the constructor;
            // afterwards its contents change through Add and RemoveAll.
            private set
            {
                if (Equals(_inputParameters, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable gRPC service process: {this}");

                _inputParameters = value;

                // The derived dictionaries are announced before InputParameters itself because
                // they are computed from it on every read.
                OnPropertyChanged(nameof(InputParameterTypes));
                OnPropertyChanged(nameof(ValidInputParameterTypes));
                OnPropertyChanged(nameof(InputParameters));
            }
        }

        public GrpcServiceProcessParameterCollection OutputParameters
        {
            get => _outputParameters;
            private set
            {
                if (Equals(_outputParameters, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable gRPC service process: {this}");

                _outputParameters = value;

                OnPropertyChanged(nameof(OutputParameterTypes));
                OnPropertyChanged(nameof(ValidOutputParameterTypes));
                OnPropertyChanged(nameof(OutputParameters));
            }
        }

        /// <summary>
        /// Builds a new dictionary keyed by parameter name on every read and returns null, not an
        /// empty dictionary, when IsNotEmpty is false. ToDictionary throws if two parameters share
        /// a name.
        /// </summary>
        public IDictionary<string, ITypeDefinition> InputParameterTypes =>
            InputParameters.IsNotEmpty() ? InputParameters.ToDictionary(parameter => parameter.Name, parameter => parameter.DataType) : null;

        public IDictionary<string, ITypeDefinition> OutputParameterTypes =>
            OutputParameters.IsNotEmpty() ? OutputParameters.ToDictionary(parameter => parameter.Name, parameter => parameter.DataType) : null;

        /// <summary>
        /// Same as InputParameterTypes but leaves out parameters whose DataType is an
        /// InvalidTypeDefinition. If every parameter is invalid, the result is an empty dictionary
        /// rather than null, because the emptiness check runs before the filter.
        /// </summary>
        public IDictionary<string, ITypeDefinition> ValidInputParameterTypes =>
            InputParameters.IsNotEmpty()
                ? InputParameters.Where(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                                 .ToDictionary(parameter => parameter.Name, parameter => parameter.DataType)
                : null;

        public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes =>
            OutputParameters.IsNotEmpty()
                ? OutputParameters.Where(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                                  .ToDictionary(parameter => parameter.Name, parameter => parameter.DataType)
                : null;

        /// <summary>
        /// Created through ServiceFactory.Current on first use and then reused for each later
        /// Clone.
        /// </summary>
        private IGrpcServiceProcessDefinitionXmlSerializer GrpcServiceProcessDefinitionXmlSerializer =>
            _grpcServiceProcessDefinitionXmlSerializer ??
            (_grpcServiceProcessDefinitionXmlSerializer = ServiceFactory.Current.Create<IGrpcServiceProcessDefinitionXmlSerializer>());

        #endregion

        #region Constructors

        /// <summary>
        /// Passes a null name to the private constructor.
        /// </summary>
        public GrpcServiceProcessDefinition(Identifier identifier, LibraryDco libraryDco) : this(null, identifier, libraryDco)
        {
        }

        private GrpcServiceProcessDefinition(string name, Identifier identifier, LibraryDco libraryDco) : base(name, identifier, libraryDco)
        {
            // Assigned to the field directly, so no notification is raised; the other members go
            // through their setters, which run the immutability check and raise change events.
            _tags = new TagCollection();
            InputParameters = new GrpcServiceProcessParameterCollection(this);
            OutputParameters = new GrpcServiceProcessParameterCollection(this);
            // Each new definition gets its own address reference object, constructed with this
            // definition.
            ServiceAddressProcessReference = new ServiceAddressProcessReference(this);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a new list on each call, holding inputs first and then outputs in collection
        /// order. Later changes to the parameter collections do not show up in a list already
        /// returned.
        /// </summary>
        public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
        {
            try
            {
                var allParameters = new List<GrpcServiceProcessParameter>();
                allParameters.AddRange(InputParameters);
                allParameters.AddRange(OutputParameters);

                return allParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting input output parameters [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveInputParameters()
        {
            try
            {
                return InputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting input parameters [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveOutputParameters()
        {
            try
            {
                return OutputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting output parameters [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Collects each parameter's InnerTypeDefinition, not its DataType, into a set. Two
        /// parameters whose inner types compare equal therefore yield one entry, and the result
        /// keeps no order. Invalid types are not filtered out here.
        /// </summary>
        public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
        {
            try
            {
                var inputOutputParameterTypesHashSet = new HashSet<ITypeDefinition>();

                inputOutputParameterTypesHashSet.AddRange(InputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));
                inputOutputParameterTypesHashSet.AddRange(OutputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));

                return inputOutputParameterTypesHashSet;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting input out put types [{0}]", this);
                throw;
            }
        }

        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // This process model provides no adapter; callers receive null.
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Makes a deep copy by serializing this definition to XML and deserializing it against the
        /// library's DCO. No references are shared with the original except what the deserializer
        /// resolves from the library.
        /// </summary>
        public override object Clone()
        {
            try
            {
                var clone = (GrpcServiceProcessDefinition) GrpcServiceProcessDefinitionXmlSerializer.Deserialize(
                    GrpcServiceProcessDefinitionXmlSerializer.Serialize(this),
                    LibraryDefinition.LibraryDco);

                // The copy is made mutable before it is returned, so callers such as
                // PerformModelSpecificUpdateFrom can assign to it or read from it freely.
                clone.SetImmutability(false);
                clone.IsClone = true;

                return clone;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of service process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Uses double-checked locking: the null test outside the lock skips locking once the cache
        /// is filled, and the second test inside stops a thread that waited on the lock from
        /// building it again. The cached object is not rebuilt from scratch when parameters change
        /// later; only RebuildTypeDefinition updates its members.
        /// </summary>
        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                if (_typeDefinition == null)
                {
                    lock (_lock)
                    {
                        if (_typeDefinition == null)
                        {
                            SetTypeDefinition();
                        }
                    }
                }

                return _typeDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting type definition for service process [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            // Used in the Guard.State messages and in the exception log entries, so it should stay
            // cheap and never throw; Namespace prints empty when there is no service reference.
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
        }

        #endregion

        #region Private and protected methods

        /// <summary>
        /// Copies from a clone of the source, so the references and parameters taken over are not
        /// shared with the source instance. Assignments go through the public setters, so each
        /// changed value raises its notification.
        /// </summary>
        protected override void PerformModelSpecificUpdateFrom(IGrpcServiceProcessDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            var gRpcServiceProcessDefinition = (GrpcServiceProcessDefinition) sourceModelDefinition.Clone();

            ServiceReference = gRpcServiceProcessDefinition.ServiceReference;
            DefaultAddress = gRpcServiceProcessDefinition.DefaultAddress;
            ServiceName = gRpcServiceProcessDefinition.ServiceName;
            GrpcServiceName = gRpcServiceProcessDefinition.GrpcServiceName;
            ServiceNamespace = gRpcServiceProcessDefinition.ServiceNamespace;
            Method = gRpcServiceProcessDefinition.Method;
            ServiceAddressProcessReference = gRpcServiceProcessDefinition.ServiceAddressProcessReference;
            IsRenravelWebService = gRpcServiceProcessDefinition.IsRenravelWebService;

            // The collections are emptied and refilled rather than replaced, because their setters
            // are private and other objects may hold these collection instances.
            InputParameters.RemoveAll();

            foreach (var inputParameter in gRpcServiceProcessDefinition.InputParameters)
            {
                // Each parameter is cloned again even though the whole source was already cloned.
                InputParameters.Add((GrpcServiceProcessParameter) inputParameter.Clone());
            }

            OutputParameters.RemoveAll();

            foreach (var outputParameter in gRpcServiceProcessDefinition.OutputParameters)
            {
                OutputParameters.Add((GrpcServiceProcessParameter) outputParameter.Clone());
            }

            // The source's type definition is built if it was not yet, and then used only as a
            // template; this definition's own cached object is edited in place so existing holders
            // of it see the new members.
            var updatedTypeDefinition = (ComplexTypeDefinition) gRpcServiceProcessDefinition.GetTypeDefinition();

            RebuildTypeDefinition("Inputs", updatedTypeDefinition);
            RebuildTypeDefinition("Outputs", updatedTypeDefinition);
        }

        /// <summary>
        /// Brings the member memberName ("Inputs" or "Outputs") of the cached type definition into
        /// line with the same member of updatedTypeDefinition. When nothing is cached yet it does
        /// nothing, because the next GetTypeDefinition builds from the already updated parameters.
        /// Example: if the local cache has no Outputs member but the source does, an empty
        /// "Outputs" type is added and then filled. If the source has no Outputs member, the local
        /// one remains but its variables are reset to an empty set. The member's DataType is cast
        /// to ComplexTypeDefinition.
        /// </summary>
        private void RebuildTypeDefinition(string memberName, ComplexTypeDefinition updatedTypeDefinition)
        {
            if (_typeDefinition != null)
            {
                var inputsMemberDefinition = _typeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);

                if (inputsMemberDefinition == null && updatedTypeDefinition.Variables.Any(memberDefinition => memberDefinition.MemberName == memberName))
                {
                    // The new member type follows SetTypeDefinition's naming and identity: Name
                    // "GetOrder" gives "GetOrderOutputs", with an id keyed by "Outputs" under the
                    // parent's Id.
                    _typeDefinition.AddMember(memberName, new UntrackedTypeDefinition(Name + memberName, _typeDefinition.Namespace, CompoundIdentifier.CreateKeyed(memberName, _typeDefinition.Id)));
                    // Looked up again after adding, so the code below gets the member definition
                    // as stored in Variables.
                    inputsMemberDefinition = _typeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);
                }

                if (inputsMemberDefinition != null)
                {
                    var inputTypeDefinition            = (ComplexTypeDefinition) inputsMemberDefinition.DataType;
                    var updatedInputsMemberDefinition  = updatedTypeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);
                    var updatedInputTypeMemberDefinitions = Enumerable.Empty<IVariableDefinition>();

                    if (updatedInputsMemberDefinition != null)
                    {
                        updatedInputTypeMemberDefinitions = ((ComplexTypeDefinition) updatedInputsMemberDefinition.DataType).Variables;
                    }

                    inputTypeDefinition.ResetVariables(updatedInputTypeMemberDefinitions);
                }
            }
        }

        /// <summary>
        /// Builds the composite type: a root named Name with an optional "Inputs" member and an
        /// optional "Outputs" member, each a nested type holding one variable per parameter. Input
        /// parameters are all included, whatever their DataType. Output parameters whose DataType
        /// is an InvalidTypeDefinition are skipped, and when every output is invalid no Outputs
        /// member is added at all.
        /// </summary>
        private void SetTypeDefinition()
        {
            var typeDefinition = new UntrackedTypeDefinition(Name, Namespace, Id);

            if (InputParameters != null && InputParameters.Any())
            {
                var inputTypeDefinition = new UntrackedTypeDefinition(Name + "Inputs", typeDefinition.Namespace, CompoundIdentifier.CreateKeyed("Inputs", typeDefinition.Id));

                foreach (var inputParameter in InputParameters)
                {
                    inputTypeDefinition.AddMember(inputParameter.Name, inputParameter.DataType);
                }

                typeDefinition.AddMember("Inputs", inputTypeDefinition);
            }

            // The same filter is applied to the Any test and to the loop, so an Outputs member is
            // only created when it will have at least one variable.
            if (OutputParameters != null && OutputParameters.Any(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>()))
            {
                var outputTypeDefinition = new UntrackedTypeDefinition(Name + "Outputs", typeDefinition.Namespace, CompoundIdentifier.CreateKeyed("Outputs", typeDefinition.Id));

                foreach (var outputParameter in OutputParameters.Where(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>()))
                {
                    outputTypeDefinition.AddMember(outputParameter.Name, outputParameter.DataType);
                }

                typeDefinition.AddMember("Outputs", outputTypeDefinition);
            }

            // Stored only after the whole type is assembled, so a caller that skips the lock in
            // GetTypeDefinition sees null rather than a half-built type.
            _typeDefinition = typeDefinition;
        }

        #endregion
    }
}
