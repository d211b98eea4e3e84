/*
 * Represents a REST service process definition: its HTTP method, path, base URL, category,
 * operation id, service reference, and its input, output and security parameter collections. Each
 * setter returns early on an unchanged value, otherwise runs the immutability guard, stores the
 * value and raises change notifications, including ones for derived properties. GetTypeDefinition
 * builds a composite type with "Inputs" and "Outputs" members on first use and caches it.
 * PerformModelSpecificUpdateFrom copies state from a clone of another definition and then
 * refreshes those two members inside the cached type instead of rebuilding it. Clone makes its
 * copy by an XML serialize and deserialize round trip.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.WebService
{
    public class RestServiceProcessDefinition : ModelDefinition<IRestServiceProcessDefinition>, IRestServiceProcessDefinition
    {
        #region Fields

        /// <summary>
        /// Guards the lazy build of _typeDefinition so concurrent callers of GetTypeDefinition
        /// cannot each build and store a different type.
        /// </summary>
        private readonly object _lock;
        private string _baseUrl;
        private string _httpMethod;
        private RestServiceProcessParameterCollection _inputParameters;
        private bool _isRenravelWebService;
        private string _methodName;
        private string _operationId;
        private RestServiceProcessParameterCollection _outputParameters;
        private string _path;
        private string _restCategory;
        /// <summary>
        /// Resolved from ServiceFactory on first use through the XmlSerializer property, not in the
        /// constructor.
        /// </summary>
        private IRestServiceProcessDefinitionXmlSerializer _xmlSerializer;
        private IServiceReferenceDefinition _serviceReference;
        /// <summary>
        /// Cache filled by GetTypeDefinition; after that, only updateParameterTypeDefinitions
        /// changes its Inputs and Outputs members.
        /// </summary>
        private ComplexTypeDefinition _typeDefinition;
        private RestSecurityParameterCollection _restSecurityParameters;
        private IServiceAddressProcessReference _serviceAddressProcessReference;

        #endregion  //  Fields

        #region Constructors

        /// <summary>
        /// The collections are created here through their private setters, so the guard and change
        /// notifications already run during construction. Each collection receives this instance as
        /// its owner.
        /// </summary>
        public RestServiceProcessDefinition(string name, Identifier identifier, LibraryDco libraryDco) : base(name, identifier, libraryDco, null)
        {
            _lock = new object();

            InputParameters = new RestServiceProcessParameterCollection(this, RestProcessParameterType.Input);
            OutputParameters = new RestServiceProcessParameterCollection(this, RestProcessParameterType.Output);
            RestSecurityParameters = new RestSecurityParameterCollection(this);
            ServiceAddressProcessReference = new ServiceAddressProcessReference(this);
        }

        #endregion  //  Constructors

        #region Methods

        public override object Clone()
        {
            try
            {
                // The copy is made by serializing this definition and deserializing it against the
                // owning library's data carrier, so it shares no parameter objects with the
                // original.
                var copy = (RestServiceProcessDefinition)XmlSerializer.Deserialize(XmlSerializer.Serialize(this), LibraryDefinition.LibraryDco);
                // A deserialized copy is made mutable so callers can edit it, whatever state the
                // source was in.
                copy.SetImmutability(false);

                copy.IsClone = true;
                return copy;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of restService process [{0}]", this);
                // The bare throw rethrows with the original stack trace after logging.
                throw;
            }
        }

        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition");
                throw;
            }

        }

        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Double-checked locking: the outer test skips the lock once the cache is filled,
                // and the inner test stops a second thread that waited on the lock from building
                // again.
                if (_typeDefinition is null)
                {
                    // The type is cached once it is built. Later parameter changes do not rebuild
                    // it. Only PerformModelSpecificUpdateFrom refreshes the Inputs and Outputs
                    // members.
                    lock (_lock)
                    {
                        if (_typeDefinition is null)
                        {
                            // The namespace comes from ServiceReference, so it is null when no
                            // service reference is set.
                            var typeDefinition = new UntrackedTypeDefinition(Name, Namespace, Id);
                            if (InputParameters != null && InputParameters.Any())
                            {
                                // Example: a process named "GetOrder" with inputs id and filter
                                // gets a member "Inputs" of type "GetOrderInputs" with members id
                                // and filter, and an id keyed "Inputs" under the parent id.
                                var inputParameters = new UntrackedTypeDefinition(Name + "Inputs", typeDefinition.Namespace, CompoundIdentifier.CreateKeyed("Inputs", typeDefinition.Id));
                                foreach (var parameter in InputParameters)
                                {
                                    inputParameters.AddMember(parameter.Name, parameter.DataType);
                                }
                                typeDefinition.AddMember("Inputs", inputParameters);
                            }

                            // The Outputs member is added even when the collection is empty,
                            // unlike Inputs, which is added only if it has at least one parameter.
                            if (OutputParameters != null)
                            {
                                var outputParameters = new UntrackedTypeDefinition(Name + "Outputs", typeDefinition.Namespace, CompoundIdentifier.CreateKeyed("Outputs", typeDefinition.Id));
                                foreach (var parameter in OutputParameters)
                                {
                                    outputParameters.AddMember(parameter.Name, parameter.DataType);
                                }
                                typeDefinition.AddMember("Outputs", outputParameters);
                            }

                            _typeDefinition = typeDefinition;
                        }
                    }
                }
                return _typeDefinition;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting type definition for restService process [{0}]", this);
                throw;
            }
        }

        public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
        {
            try
            {
                // The HashSet drops repeated inner types. For example, three parameters whose
                // inner type is the same string type yield one entry. It gives no particular
                // order.
                var parameters = new HashSet<ITypeDefinition>();
                parameters.AddRange(InputParameters.Select(x => x.DataType.InnerTypeDefinition));
                parameters.AddRange(OutputParameters.Select(x => x.DataType.InnerTypeDefinition));
                return parameters;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input out put types [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
        {
            try
            {
                // Inputs come first, then outputs. Nothing is deduplicated, and the caller gets a
                // new list.
                var parameters = new List<RestServiceProcessParameter>();
                parameters.AddRange(InputParameters);
                parameters.AddRange(OutputParameters);
                return parameters;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input output parameters [{0}]", this);
                throw;
            }
        }
        public IEnumerable<IProcessParameter> RetrieveInputParameters()
        {
            try
            {
                // Returns the collection object itself, not a copy, so later edits to the
                // parameters show through to the caller.
                return InputParameters;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input parameters [{0}]", this);
                throw;
            }
        }
        public IEnumerable<IProcessParameter> RetrieveOutputParameters()
        {
            try
            {
                return OutputParameters;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting input parameters [{0}]", this);
                throw;
            }
        }

        protected override void PerformModelSpecificUpdateFrom(IRestServiceProcessDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Copies from a clone so that the parameter objects and the source's type definition
            // used below are separate from the source instance.
            var source = (RestServiceProcessDefinition)sourceModelDefinition.Clone();
            RestCategory = source.RestCategory;
            MethodName = source.MethodName;
            OperationId = source.OperationId;
            Path = source.Path;
            HttpMethod = source.HttpMethod;
            ServiceReference = source.ServiceReference;
            IsRenravelWebService = source.IsRenravelWebService;
            BaseUrl = source.BaseUrl;
            ServiceAddressProcessReference = source.ServiceAddressProcessReference;
            // The collections are emptied and refilled in place rather than replaced, so their
            // private setters and those setters' notifications do not run. CopyTo(this) gives each
            // copied parameter this definition as its owner.
            InputParameters.RemoveAll();
            foreach (var parameter in source.InputParameters)
            {
                InputParameters.Add(parameter.CopyTo(this));
            }
            OutputParameters.RemoveAll();
            foreach (var parameter in source.OutputParameters)
            {
                OutputParameters.Add(parameter.CopyTo(this));
            }

            RestSecurityParameters.RemoveAll();
            foreach (var securityParameter in source.RestSecurityParameters)
            {
                RestSecurityParameters.Add((IRestSecurityParameter)securityParameter.CopyTo(this));
            }

            // Building the clone's type gives the member layout that the cached type is aligned
            // with. The cached type is patched rather than discarded, so references to it that are
            // already held stay valid.
            var sourceTypeDefinition = (ComplexTypeDefinition)source.GetTypeDefinition();
            updateParameterTypeDefinitions("Inputs", sourceTypeDefinition);
            updateParameterTypeDefinitions("Outputs", sourceTypeDefinition);
        }

        /// <summary>
        /// Makes the named member of the cached type match the same member in the source type. If
        /// nothing is cached yet, it does nothing, and the next GetTypeDefinition builds from the
        /// updated parameters.
        /// </summary>
        private void updateParameterTypeDefinitions(string memberName, ComplexTypeDefinition sourceTypeDefinition)
        {
            if (_typeDefinition != null)
            {
                var member = _typeDefinition.Variables.FirstOrDefault(memberDefinition => ((IBasicVariableDefinition)memberDefinition).MemberName == memberName);
                // Adds an empty member type only when the cache lacks the member and the source
                // has it. For example, a cache built with no inputs gains "Inputs" once the source
                // has input parameters.
                if (member == null && sourceTypeDefinition.Variables.Any(memberDefinition => ((IBasicVariableDefinition)memberDefinition).MemberName == memberName))
                {
                    _typeDefinition.AddMember(memberName, new UntrackedTypeDefinition(Name + memberName, _typeDefinition.Namespace, CompoundIdentifier.CreateKeyed(memberName, _typeDefinition.Id)));
                    member = _typeDefinition.Variables.FirstOrDefault(memberDefinition => ((IBasicVariableDefinition)memberDefinition).MemberName == memberName);
                }
                if (member != null)
                {
                    var parameterTypeDefinition = (ComplexTypeDefinition)((IBasicVariableDefinition)member).DataType;
                    var sourceMember = sourceTypeDefinition.Variables.FirstOrDefault(memberDefinition => ((IBasicVariableDefinition)memberDefinition).MemberName == memberName);
                    // If the source has no such member, the variables stay empty. The cached
                    // member is then kept but cleared, not removed.
                    IEnumerable<IVariableDefinition> variables = Enumerable.Empty<IVariableDefinition>();
                    if (sourceMember != null)
                    {
                        variables = ((ComplexTypeDefinition)((IBasicVariableDefinition)sourceMember).DataType).Variables;
                    }
                    // Replaces the member type's variables wholesale with the source's list.
                    parameterTypeDefinition.ResetVariables(variables);
                }
            }
        }

        #endregion //  Methods

        #region Properties

        /// <summary>
        /// Lazy resolution without a lock. Two threads may each create a serializer, and the last
        /// assignment wins.
        /// </summary>
        private IRestServiceProcessDefinitionXmlSerializer XmlSerializer => _xmlSerializer ?? (_xmlSerializer = ServiceFactory.Current.Create<IRestServiceProcessDefinitionXmlSerializer>());

        public override ModelType ModelType => ModelType.RestServiceProcess;

        public override bool IsImmutable => base.IsImmutable;

        /// <summary>
        /// Derived from ServiceReference, which is why the ServiceReference setter also raises a
        /// Namespace change.
        /// </summary>
        public override NamespaceInfo Namespace => ServiceReference?.PropertyNamespace;

        public string HttpMethod
        {
            get { return _httpMethod; }
            set
            {
                // An equal value returns before the guard, so assigning the unchanged value is
                // never checked against immutability and raises no notification. The other setters
                // follow the same pattern.
                if (string.Equals(_httpMethod, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _httpMethod = value;
                OnPropertyChanged(x => x.HttpMethod);
            }
        }

        public string RestCategory
        {
            get { return _restCategory; }
            set
            {
                if (string.Equals(_restCategory, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _restCategory = value;
                OnPropertyChanged(x => x.RestCategory);
            }
        }

        public string MethodName
        {
            get { return _methodName; }
            set
            {
                if (string.Equals(_methodName, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _methodName = value;
                OnPropertyChanged(x => x.MethodName);
            }
        }

        public string OperationId
        {
            get { return _operationId; }
            set
            {
                if (string.Equals(_operationId, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _operationId = value;
                OnPropertyChanged(x => x.OperationId);
            }
        }


        public string Path
        {
            get { return _path; }
            set
            {
                if (string.Equals(_path, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _path = value;
                OnPropertyChanged(x => x.Path);
            }
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            set
            {
                if (string.Equals(_baseUrl, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _baseUrl = value;
                OnPropertyChanged(x => x.BaseUrl);
            }
        }

        public IServiceReferenceDefinition ServiceReference
        {
            get { return _serviceReference; }
            set
            {
                // Uses object Equals, so an equal but distinct reference counts as unchanged.
                if (Equals(_serviceReference, value)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _serviceReference = value;
                // Namespace is computed from the service reference, so listeners are told it
                // changed too.
                OnPropertyChanged(x => x.Namespace);
                OnPropertyChanged(x => x.ServiceReference);
            }
        }

        public IServiceAddressProcessReference ServiceAddressProcessReference
        {
            get { return _serviceAddressProcessReference; }
            set
            {
                if (Equals(_serviceAddressProcessReference, value)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _serviceAddressProcessReference = value;
                OnPropertyChanged(x => x.ServiceAddressProcessReference);
            }
        }

        public bool IsRenravelWebService
        {
            get { return _isRenravelWebService; }
            set
            {
                // The same early return and guard as the string setters, using a plain boolean
                // comparison.
                if (_isRenravelWebService == value) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _isRenravelWebService = value;
                OnPropertyChanged(x => x.IsRenravelWebService);
            }
        }

        public RestServiceProcessParameterCollection InputParameters
        {
            get { return _inputParameters; }
            private set
            {
                if (Equals(_inputParameters, value)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _inputParameters = value;
                // The four properties notified here are all computed from the input collection, so
                // they change whenever it is replaced.
                OnPropertyChanged(x => x.InputParameterTypes);
                OnPropertyChanged(x => x.ValidInputParameterTypes);
                OnPropertyChanged(x => x.ValidInputs);
                OnPropertyChanged(x => x.InputParameters);
            }
        }

        public RestServiceProcessParameterCollection OutputParameters
        {
            get { return _outputParameters; }
            private set
            {
                if (Equals(_outputParameters, value)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _outputParameters = value;
                // Listeners of the computed output properties are notified as well as listeners of
                // the collection itself.
                OnPropertyChanged(x => x.OutputParameterTypes);
                OnPropertyChanged(x => x.ValidOutputs);
                OnPropertyChanged(x => x.ValidOutputParameterTypes);
                OnPropertyChanged(x => x.OutputParameters);
            }
        }

        public RestSecurityParameterCollection RestSecurityParameters
        {
            get { return _restSecurityParameters; }
            private set
            {
                // Only the constructor replaces this collection. Later updates clear and refill
                // the same instance.
                if (Equals(_restSecurityParameters, value)) return;
                Guard.State(IsImmutable, () => $"Cannot modify an immutable restService process: {this}");
                _restSecurityParameters = value;
                OnPropertyChanged(x => x.RestSecurityParameters);
            }
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when there are no input parameters. ToDictionary
        /// throws if two parameters share a name.
        /// </summary>
        public IDictionary<string, ITypeDefinition> InputParameterTypes => InputParameters.IsNotEmpty()
            ? InputParameters.ToDictionary((parameter) => parameter.Name,
                (parameter) => parameter.DataType)
            : null;

        /// <summary>
        /// The same null-on-empty rule as InputParameterTypes, applied to the outputs.
        /// </summary>
        public IDictionary<string, ITypeDefinition> OutputParameterTypes => OutputParameters.IsNotEmpty()
            ? OutputParameters.ToDictionary((parameter) => parameter.Name,
                (parameter) => parameter.DataType)
            : null;

        /// <summary>
        /// Parameters whose data type is an InvalidTypeDefinition are skipped. The Where filter is
        /// lazy and reruns on each enumeration. This returns an empty sequence rather than null
        /// when there are no outputs.
        /// </summary>
        public IEnumerable<RestServiceProcessParameter> ValidOutputs => OutputParameters.IsNotEmpty()
            ? OutputParameters.Where((parameter) => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
            : Enumerable.Empty<RestServiceProcessParameter>();

        /// <summary>
        /// Like InputParameterTypes but without invalid types. When every input is invalid, the
        /// result is an empty dictionary, not null.
        /// </summary>
        public IDictionary<string, ITypeDefinition> ValidInputParameterTypes => InputParameters.IsNotEmpty()
            ? InputParameters.Where((parameter) =>
                    parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                .ToDictionary((parameter) => parameter.Name, (parameter) => parameter.DataType)
            : null;

        /// <summary>
        /// Null only when there are no outputs at all. Invalid-typed outputs are filtered out
        /// before the name-to-type map is built.
        /// </summary>
        public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes => OutputParameters.IsNotEmpty()
            ? OutputParameters.Where((parameter) =>
                    parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                .ToDictionary((parameter) => parameter.Name, (parameter) => parameter.DataType)
            : null;

        /// <summary>
        /// The input counterpart of ValidOutputs, with the same lazy filter and the same empty
        /// result when there are no inputs.
        /// </summary>
        public IEnumerable<RestServiceProcessParameter> ValidInputs => InputParameters.IsNotEmpty()
            ? InputParameters.Where((parameter) => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
            : Enumerable.Empty<RestServiceProcessParameter>();

        #endregion  // properties
    }
}
