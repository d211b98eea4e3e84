/*
 * Models a SOAP service process and builds a composite type from its parameters. Property setters
 * skip values equal to the current one, call Guard.State with the immutability flag and a message,
 * store the value, and raise change events for the property and for values computed from it. Input
 * and output parameters live in collections owned by this instance and are exposed as lists,
 * name-to-type dictionaries and a set of inner types. GetTypeDefinition builds the composite type
 * once and caches it. Clone round-trips through an XML serializer, and
 * PerformModelSpecificUpdateFrom copies a clone of the source into this instance and then aligns
 * the cached composite type with the source's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    /// <summary>
    /// SOAP service process definition
    /// </summary>
    public class SoapServiceProcessDefinition : ModelDefinition<ISoapServiceProcessDefinition>, ISoapServiceProcessDefinition
    {
        #region Fields

        /// <summary>
        /// Lock taken only while the composite type is first built, so concurrent callers of
        /// GetTypeDefinition build it once.
        /// </summary>
        private readonly object syncLock = new object();

        private string action;

        private string configurationName;

        private string defaultAddress;

        private SoapServiceProcessParameterCollection inputParameters;

        private string method;

        private SoapServiceProcessParameterCollection outputParameters;

        private string replyAction;

        private string soapService;

        private string soapServiceNamespace;

        /// <summary>
        /// Filled on first use of the Serializer property and then reused.
        /// </summary>
        private ISoapServiceProcessDefinitionXmlSerializer serializer;

        private IServiceReferenceDefinition serviceReference;

        private string soapVersion;

        private Taxonomy.TagCollection tags;

        /// <summary>
        /// Composite type cached by GetTypeDefinition; once set, it is changed only by
        /// RecordChancesToTypedefinition during an update.
        /// </summary>
        private ComplexTypeDefinition typeDefinition;

        private IServiceAddressProcessReference serviceAddressProcessReference;

        private string operationStyle;

        private string operationUse;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the type of the model.
        /// </summary>
        /// <value>
        /// The type of the model.
        /// </value>
        /// <inheritdoc />
        public override ModelType ModelType => ModelType.SoapServiceProcess;

        /// <inheritdoc />
        public override bool IsImmutable => base.IsImmutable;

        /// <inheritdoc />
        public override Taxonomy.TagCollection Tags
        {
            get => tags;
            set
            {
                var instance = this;

                // An equal value returns here, before the immutability check runs and before any
                // change event is raised.
                if (Equals(tags, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => $"Cannot modify an immutable entity: {this}");
                tags = value;
                instance.OnPropertyChanged(p => p.Tags);
            }
        }

        /// <inheritdoc />
        public override NamespaceInfo Namespace => ServiceReference?.PropertyNamespace;

        /// <inheritdoc />
        public IServiceReferenceDefinition ServiceReference
        {
            get => serviceReference;
            set
            {
                var @this = this;

                // An equal reference returns early. Otherwise Namespace is announced as well
                // because it is read through ServiceReference.
                if (Equals(serviceReference, value))
                {
                    return;
                }

                Guard.State(IsImmutable,
                    () => "Cannot modify an immutable restService process: " + this);

                serviceReference = value;
                @this.OnPropertyChanged(p => p.Namespace);
                @this.OnPropertyChanged(p => p.ServiceReference);
            }
        }

        /// <inheritdoc />
        public IServiceAddressProcessReference ServiceAddressProcessReference
        {
            get => serviceAddressProcessReference;
            set
            {
                var @this = this;

                if (Equals(serviceAddressProcessReference, value))
                {
                    return;
                }

                Guard.State(IsImmutable,
                    () => "Cannot modify an immutable soapService process: " + this);

                serviceAddressProcessReference = value;
                @this.OnPropertyChanged(p => p.ServiceAddressProcessReference);
            }
        }

        /// <inheritdoc />
        public string ServiceName
        {
            get => soapService;
            set
            {
                var @this = this;

                // Ordinal comparison, so "Svc" and "svc" count as different values and the
                // assignment goes through.
                if (string.Equals(soapService, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);
                soapService = value;
                @this.OnPropertyChanged(p => p.ServiceName);
            }
        }

        /// <inheritdoc />
        public string ServiceNamespace
        {
            get => soapServiceNamespace;
            set
            {
                var @this = this;

                // IsRenravelWebService is computed from this namespace, so its change is announced
                // together with this property.
                if (string.Equals(soapServiceNamespace, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);
                // The field is written before the events are raised, so handlers that read
                // IsRenravelWebService see the new namespace.
                soapServiceNamespace = value;
                @this.OnPropertyChanged(p => p.IsRenravelWebService);
                @this.OnPropertyChanged(p => p.ServiceNamespace);
            }
        }

        /// <inheritdoc />
        public string Action
        {
            get => action;
            set
            {
                var @this = this;

                if (string.Equals(action, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);
                action = value;
                @this.OnPropertyChanged(p => p.Action);
            }
        }

        /// <inheritdoc />
        public string ConfigurationName
        {
            get => configurationName;
            set
            {
                var @this = this;

                if (string.Equals(configurationName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);
                configurationName = value;
                @this.OnPropertyChanged(p => p.ConfigurationName);
            }
        }

        /// <inheritdoc />
        public string DefaultAddress
        {
            get => defaultAddress;
            set
            {
                var @this = this;

                if (string.Equals(defaultAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);

                // The field is set before the events are raised, so handlers that read
                // IsSecureConnection see the new address.
                defaultAddress = value;
                @this.OnPropertyChanged(p => p.IsSecureConnection);
                @this.OnPropertyChanged(p => p.DefaultAddress);
            }
        }

        /// <inheritdoc />
        public bool IsSecureConnection => Uri.TryCreate(DefaultAddress, UriKind.Absolute, out var uri) && uri.Scheme == "https";

        /// <inheritdoc />
        public string OperationStyle
        {
            get => operationStyle;
            set
            {
                var @this = this;

                if (string.Equals(operationStyle, value, StringComparison.Ordinal))
                {
                    return;
                }

                operationStyle = value;
                @this.OnPropertyChanged(d => d.OperationStyle);
            }
        }

        /// <inheritdoc />
        public string OperationUse
        {
            get => operationUse;
            set
            {
                var @this = this;

                if (string.Equals(operationUse, value, StringComparison.Ordinal))
                {
                    return;
                }

                operationUse = value;
                @this.OnPropertyChanged(p => p.OperationUse);
            }
        }

        /// <inheritdoc />
        public string Method
        {
            get => method;
            set
            {
                var @this = this;

                if (string.Equals(method, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);

                method = value;
                @this.OnPropertyChanged(p => p.Method);
            }
        }

        /// <inheritdoc />
        public bool IsRenravelWebService
        {
            // This is true when the namespace ends with "/velrolor/", or whenever the current
            // project does not support external services. The second case holds regardless of any
            // namespace. The comparison is culture-sensitive EndsWith on ServiceNamespace.
            get => soapServiceNamespace.IsNotEmpty() && ServiceNamespace.EndsWith("/velrolor/") ||
                   !ProjectDefinition.Current.SupportsExternalServices;

            set
            {
                var @this = this;

                if (IsRenravelWebService == value)
                {
                    return;
                }

                @this.OnPropertyChanged(p => p.IsRenravelWebService);
            }
        }

        /// <inheritdoc />
        public string ReplyAction
        {
            get => replyAction;
            set
            {
                var @this = this;

                if (string.Equals(replyAction, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);

                replyAction = value;
                @this.OnPropertyChanged(p => p.ReplyAction);
            }
        }

        /// <inheritdoc />
        public string SoapVersion
        {
            get => soapVersion;
            set
            {
                var @this = this;

                if (string.Equals(soapVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable service process: " + this);

                soapVersion = value;
                @this.OnPropertyChanged(p => p.SoapVersion);
            }
        }

        /// <inheritdoc />
        public SoapServiceProcessParameterCollection InputParameters
        {
            get => inputParameters;
            // Private, and in the shown code only the constructor calls it. Updates change the
            // collection's contents and keep the instance.
            private set
            {
                var @this = this;

                if (Equals(inputParameters, value))
                {
                    return;
                }

                Guard.State(IsImmutable,
                    () => "Cannot modify an immutable soapService process: " + this);
                inputParameters = value;
                // Both type dictionaries are computed from this collection, so listeners are told
                // that they change with it.
                @this.OnPropertyChanged(p => p.InputParameterTypes);
                @this.OnPropertyChanged(p => p.ValidInputParameterTypes);
                @this.OnPropertyChanged(p => p.InputParameters);
            }
        }

        /// <inheritdoc />
        public SoapServiceProcessParameterCollection OutputParameters
        {
            get => outputParameters;
            private set
            {
                var @this = this;

                if (Equals(outputParameters, value))
                {
                    return;
                }

                Guard.State(IsImmutable,
                    () => "Cannot modify an immutable soapService process: " + this);
                outputParameters = value;
                @this.OnPropertyChanged(p => p.OutputParameterTypes);
                @this.OnPropertyChanged(p => p.ValidOutputParameterTypes);
                @this.OnPropertyChanged(p => p.OutputParameters);
            }
        }

        /// <inheritdoc />
        public IDictionary<string, ITypeDefinition> InputParameterTypes
        {
            get
            {
                // An empty collection gives null, not an empty dictionary. Names become keys, so
                // two parameters with the same name make ToDictionary throw an ArgumentException.
                if (InputParameters.IsNotEmpty())
                {
                    return InputParameters.ToDictionary(parameter => parameter.Name,
                        parameter => parameter.DataType);
                }

                return null;
            }
        }

        /// <inheritdoc />
        public IDictionary<string, ITypeDefinition> OutputParameterTypes
        {
            get
            {
                if (OutputParameters.IsNotEmpty())
                {
                    return OutputParameters.ToDictionary(parameter => parameter.Name,
                        parameter => parameter.DataType);
                }

                return null;
            }
        }

        /// <inheritdoc />
        public IDictionary<string, ITypeDefinition> ValidInputParameterTypes
        {
            get
            {
                if (InputParameters.IsNotEmpty())
                {
                    // Parameters whose DataType is an InvalidTypeDefinition are dropped. For
                    // example, {a: valid, b: invalid} gives {a}. If every parameter is invalid,
                    // the result is an empty dictionary, not null, because the emptiness test runs
                    // before the filter.
                    return InputParameters.Where(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                                          .ToDictionary(parameter => parameter.Name,
                                                        parameter => parameter.DataType);
                }

                return null;
            }
        }

        /// <inheritdoc />
        public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes
        {
            get
            {
                if (OutputParameters.IsNotEmpty())
                {
                    // Same filter as the input version. The Outputs member built by
                    // SetupTypeDefinition uses the same rule.
                    return OutputParameters.Where(parameter => parameter.DataType.IsNotInstanceOf<InvalidTypeDefinition>())
                                          .ToDictionary(parameter => parameter.Name,
                                                        parameter => parameter.DataType);
                }

                return null;
            }
        }

        /// <summary>
        /// Created through ServiceFactory the first time Clone needs it, then cached in the
        /// serializer field.
        /// </summary>
        private ISoapServiceProcessDefinitionXmlSerializer Serializer =>
            serializer ?? (serializer = ServiceFactory.Current.Create<ISoapServiceProcessDefinitionXmlSerializer>());
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessDefinition" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="libraryDco">The library().</param>
        public SoapServiceProcessDefinition(Identifier identifier, LibraryDco libraryDco):this(null, identifier, libraryDco)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessDefinition" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="libraryDco">The library().</param>
        private SoapServiceProcessDefinition(string name, Identifier identifier, LibraryDco libraryDco) : base(name,
                                                                                                              identifier,
                                                                                                              libraryDco,
                                                                                                              null)
        {
            // The field is written directly, so the Tags setter and its check and event do not run
            // for the initial value.
            tags = new Taxonomy.TagCollection();
            // Both collections are created with this instance as owner and are assigned through
            // the private setters, which raise the parameter change events.
            InputParameters = new SoapServiceProcessParameterCollection(this);
            OutputParameters = new SoapServiceProcessParameterCollection(this);
            // Created with this instance as its argument.
            ServiceAddressProcessReference = new ServiceAddressProcessReference(this);
        }
        #endregion Constructors

        #region Methods

        /// <inheritdoc />
        public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
        {
            // This method and the ones after it share one pattern: the exception is logged with
            // this instance's ToString text and then rethrown with "throw;", which keeps the
            // original stack trace.
            try
            {
                // Inputs come first, then outputs. The list is a new object, so callers that
                // change it do not change either collection.
                var list = new List<SoapServiceProcessParameter>();
                list.AddRange(InputParameters);
                list.AddRange(OutputParameters);

                return list;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting input output parameters [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IProcessParameter> RetrieveInputParameters()
        {
            try
            {
                return InputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting input parameters [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IProcessParameter> RetrieveOutputParameters()
        {
            try
            {
                return OutputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting input parameters [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
        {
            try
            {
                // A HashSet holds the inner type definition of each parameter's DataType. Two
                // parameters with equal inner types, by the type's Equals, add only one entry.
                var set = new HashSet<ITypeDefinition>();
                set.AddRange(from sourceDefinition in InputParameters
                    select sourceDefinition.DataType.InnerTypeDefinition);

                set.AddRange(from sourceDefinition in OutputParameters
                    select sourceDefinition.DataType.InnerTypeDefinition);

                return set;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting input out put types [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "creating type definition adapter for [{0}]",
                    this);
                throw;
            }
        }

                /// <inheritdoc />
        public override object Clone()
        {
            try
            {
                // The copy is made by serializing this instance and deserializing it against the
                // same library data, not by copying fields one by one.
                var soapServiceProcessDefinition = (SoapServiceProcessDefinition)Serializer.Deserialize(Serializer.Serialize(this), LibraryDefinition.LibraryDco);

                // The copy is made mutable and flagged as a clone, so callers can edit it through
                // the setters.
                soapServiceProcessDefinition.SetImmutability(false);
                soapServiceProcessDefinition.IsClone = true;

                return soapServiceProcessDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "creating clone of service process [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Double-checked locking. The check outside the lock avoids locking once the type
                // exists. The check inside the lock keeps a second thread from building it again
                // after the first thread has finished.
                if (typeDefinition == null)
                {
                    lock (syncLock)
                    {
                        if (typeDefinition == null)
                        {
                            // The type is built from the parameters present at this moment.
                            // Parameters added later do not rebuild it.
                            SetupTypeDefinition();
                        }
                    }
                }

                return typeDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "getting type definition for service process [{0}]",
                    this);
                throw;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Used in the guard messages and log entries. For example: "ModelType:
            // SoapServiceProcess, Name: Foo, Namespace: Bar". Namespace prints empty when there is
            // no ServiceReference.
            return string.Format("ModelType: {0}, Name: {1}, Namespace: {2}",
                ModelType,
                Name,
                Namespace);
        }

        /// <inheritdoc />
        protected override void PerformModelSpecificUpdateFrom(ISoapServiceProcessDefinition sourceModelDefinition,
                                                               IOperatingContext operatingContext)
        {
            // The source is cloned first, so every value below is read from the copy, and
            // parameters are cloned again before they are added here.
            var soapServiceProcessDefinition = (SoapServiceProcessDefinition) sourceModelDefinition.Clone();
            // Each assignment goes through its setter, so a change event fires only for values
            // that differ from this instance's current ones.
            ServiceReference = soapServiceProcessDefinition.ServiceReference;
            ReplyAction = soapServiceProcessDefinition.ReplyAction;
            Action = soapServiceProcessDefinition.Action;
            DefaultAddress = soapServiceProcessDefinition.DefaultAddress;
            SoapVersion = soapServiceProcessDefinition.SoapVersion;
            ServiceName = soapServiceProcessDefinition.ServiceName;
            ServiceNamespace = soapServiceProcessDefinition.ServiceNamespace;
            Method = soapServiceProcessDefinition.Method;
            ConfigurationName = soapServiceProcessDefinition.ConfigurationName;
            OperationUse = soapServiceProcessDefinition.OperationUse;
            OperationStyle = soapServiceProcessDefinition.OperationStyle;
            ServiceAddressProcessReference = soapServiceProcessDefinition.ServiceAddressProcessReference;

            // The collections are emptied and refilled, not replaced, so this instance keeps
            // owning the same collection objects.
            InputParameters.RemoveAll();
            foreach (var processParameter in soapServiceProcessDefinition.InputParameters)
            {
                InputParameters.Add((SoapServiceProcessParameter) processParameter.Clone());
            }

            OutputParameters.RemoveAll();
            foreach (var processParameter in soapServiceProcessDefinition.OutputParameters)
            {
                OutputParameters.Add((SoapServiceProcessParameter) processParameter.Clone());
            }

            // The clone builds its own composite type from the copied parameters. That type is the
            // reference used to align this instance's cached type.
            var definition = (ComplexTypeDefinition)soapServiceProcessDefinition.GetTypeDefinition();
            // Both members are reconciled. When this instance has not built its type yet, these
            // calls do nothing, and the next GetTypeDefinition builds it from the updated
            // parameters.
            RecordChancesToTypedefinition("Inputs", definition);
            RecordChancesToTypedefinition("Outputs", definition);
        }

        /// <summary>
        /// Does nothing until the composite type has been built once. A member called memberName
        /// that only the source type has is added. If the source type lacks that member, the local
        /// member is emptied rather than kept stale. For example, a source with no valid outputs
        /// empties the local "Outputs" member.
        /// </summary>
        private void RecordChancesToTypedefinition(string memberName, ComplexTypeDefinition definition)
        {
            // Only a type that GetTypeDefinition has already built is patched.
            if (typeDefinition != null)
            {
                var variableDefinition = typeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);
                // A member missing locally is created only when the source has it. It gets the
                // same name pattern and keyed identifier that SetupTypeDefinition uses.
                if (variableDefinition == null && definition.Variables.Any(memberDefinition => memberDefinition.MemberName == memberName))
                {
                    typeDefinition.AddMember(memberName,
                        new UntrackedTypeDefinition(Name + memberName,
                            typeDefinition.Namespace,
                            CompoundIdentifier.CreateKeyed(memberName,
                                typeDefinition.Id)));
                    // Looked up again because AddMember's result is not used here.
                    variableDefinition = typeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);
                }
                if (variableDefinition != null)
                {
                    // Members named "Inputs" and "Outputs" are built as complex types in
                    // SetupTypeDefinition, which this cast relies on.
                    var complexTypeDefinition = (ComplexTypeDefinition) variableDefinition.DataType;
                    var duplicate = definition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);
                    // For example, a local Outputs {x} with a source Outputs {x, z} is reset to
                    // {x, z}. If the source has no Outputs member, the empty sequence clears the
                    // local members.
                    var newMemberDefinitions = ((duplicate != null) ? ((ComplexTypeDefinition) duplicate.DataType).Variables : Enumerable.Empty<IVariableDefinition>());
                    complexTypeDefinition.ResetVariables(newMemberDefinitions);
                }
            }
        }

        private void SetupTypeDefinition()
        {
            var @namespace = string.Format("{0}.{1}",
                Namespace?.Name,
                ServiceName);

            // The root type reuses this definition's name, namespace and identifier.
            var typeDefinition = new UntrackedTypeDefinition(Name,
                Namespace,
                Id);

            // Inputs are added as they are, including parameters with an invalid data type. The
            // member is left out when there are no inputs.
            if (InputParameters != null && InputParameters.Any())
            {
                var structuredTypeDefinition = new UntrackedTypeDefinition(Name + "Inputs",
                    typeDefinition.Namespace,
                    CompoundIdentifier.CreateKeyed("Inputs",
                        typeDefinition.Id));

                foreach (var parameter in InputParameters)
                {
                    structuredTypeDefinition.AddMember(parameter.Name,
                        parameter.DataType);
                }

                typeDefinition.AddMember("Inputs",
                    structuredTypeDefinition);
            }

            if (OutputParameters != null)
            {
                // Outputs get a member only if at least one parameter has a valid data type. For
                // example, outputs x (valid) and y (invalid) give an Outputs member containing
                // only x.
                if (OutputParameters.Any(p => p.DataType.IsNotInstanceOf<InvalidTypeDefinition>()))
                {
                    var structuredTypeDefinition = new UntrackedTypeDefinition(Name + "Outputs",
                        typeDefinition.Namespace,
                        CompoundIdentifier.CreateKeyed("Outputs",
                                                       typeDefinition.Id));

                    foreach (var parameter in OutputParameters.Where(p => p.DataType.IsNotInstanceOf<InvalidTypeDefinition>()))
                    {
                        structuredTypeDefinition.AddMember(parameter.Name,
                            parameter.DataType);
                    }

                    typeDefinition.AddMember("Outputs",
                        structuredTypeDefinition);
                }
            }

            // The finished type is stored only at the end, so the field is never set to a
            // half-built type.
            this.typeDefinition = typeDefinition;
        }
        #endregion Methods
    }
}
