namespace MiriRa.WebService
{
    /// <summary>
    /// represents a parameter used to call the underlying external referenced service method.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1124:Do not use regions", Justification = "Reviewed. Suppression is OK here.")]
    public class GrpcServiceProcessParameter : IProcessParameter, Renravel.Common.Identifiers.IIdentifierProvider, System.IEquatable<Renravel.Common.Identifiers.IIdentifierProvider>, System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// The classification of the parameter.
        /// </summary>
        private TypeDefinition.VariableClassificationType variableClassificationType;

        /// <summary>
        /// The owner of the parameter.
        /// </summary>
        private IGrpcServiceProcessDefinition owningDefinition;

        /// <summary>
        /// Raised when a property is changed on this object.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the identifier for this service instance of a step.
        /// </summary>
        public Renravel.Common.Identifiers.Identifier Id { get; private set; }

        /// <summary>
        /// Gets or sets the name of the parameer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the data for the parameter.
        /// </summary>
        public TypeDefinition.ITypeDefinition DataType { get; set; }

        /// <summary>
        /// Gets or sets the name of the contract as defined on the external service.
        /// </summary>
        public string ContractName { get; set; }

        /// <summary>
        /// Gets or sets the type of the contract as defined in the contract defition.
        /// </summary>
        public string ContractType { get; set; }

        /// <summary>
        /// Gets or sets the type of the parameter (re. IEnumerable, Maybe).
        /// </summary>
        public ParameterTypeItem ParameterTypeItem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is optional.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// Gets or sets the classification that identifies the type of the service parameter.
        /// </summary>
        public TypeDefinition.VariableClassificationType Classification
        {
            get => this.variableClassificationType;
            set
            {
                if (this.variableClassificationType != value)
                {
                    // The lock is checked only when the value actually differs, so assigning the
                    // current classification to an immutable parameter goes through without a
                    // change.
                    Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify immutable variable " + this);
                    this.variableClassificationType = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is immutable.
        /// </summary>
        public bool IsImmutable { get; set; }

        /// <summary>
        /// Gets or sets the owner of this parameter.
        /// </summary>
        public IGrpcServiceProcessDefinition Owner
        {
            get => this.owningDefinition;
            set
            {
                // Setting the same owner again returns here, before the immutability check, so it
                // has no effect on a locked parameter.
                if (object.Equals(this.owningDefinition, value))
                {
                    return;
                }

                // The constructors assign Owner while IsImmutable still holds its default of
                // false, so this check only applies to later reassignments.
                Renravel.Common.Utility.Guard.State(this.IsImmutable, () => "Cannot modify an immutable object.");
                this.owningDefinition = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcServiceProcessParameter"/> class.
        /// IsOptional is set to True
        /// </summary>
        /// <param name="owner">The owner of the inputParameter.</param>
        /// <param name="name">The name.</param>
        public GrpcServiceProcessParameter(IGrpcServiceProcessDefinition owner, string name)
            : this(owner, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcServiceProcessParameter"/> class.
        /// </summary>
        /// <param name="owner">The owner of the inputParameter.</param>
        /// <param name="name">The name.</param>
        /// <param name="dataType">Type of the data.</param>
        public GrpcServiceProcessParameter(IGrpcServiceProcessDefinition owner, string name, TypeDefinition.ITypeDefinition dataType)
        {
            // Id is not assigned on this path, so a parameter built only through the two shorter
            // constructors keeps a null Id.
            this.Owner = owner;
            this.Name = name;
            this.DataType = dataType;
            // Every constructor leaves the parameter optional, because the longer constructor
            // chains through this one.
            this.IsOptional = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcServiceProcessParameter"/> class.
        /// </summary>
        /// <param name="owner">The owner of the inputParameter.</param>
        /// <param name="name">The name.</param>
        /// <param name="contractName">The contract.</param>
        /// <param name="contractType">The type of the contract.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="parameterDefinitionId">The inputParameter definition id.</param>
        /// <param name="classification">The classification that identifies what inputParameter this is.</param>
        public GrpcServiceProcessParameter(IGrpcServiceProcessDefinition owner, string name, string contractName, string contractType, TypeDefinition.ITypeDefinition dataType, Renravel.Common.Identifiers.Identifier parameterDefinitionId = null, TypeDefinition.VariableClassificationType classification = TypeDefinition.VariableClassificationType.None)
            : this(owner, name, dataType)
        {
            this.ContractName = contractName;
            this.ContractType = contractType;
            // A supplied definition id is kept as is, which lets a clone or a reloaded parameter
            // compare equal to its source; a fresh GUID is generated only when none is given.
            this.Id = parameterDefinitionId ?? Renravel.Common.Identifiers.GuidIdentifier.NewGuid;
            // This runs after Id is set, so a guard message built from ToString already describes
            // a fully named parameter.
            this.Classification = classification;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Renravel.Common.Identifiers.IIdentifierProvider other) => object.Equals(this.Id, other.Id);

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>An element that contains a clone of this object.</returns>
        public object Clone()
        {
            try
            {
                // The clone keeps the same Id and therefore equals the original. It copies
                // ParameterTypeItem and IsOptional but not IsImmutable, so it starts unlocked.
                return new GrpcServiceProcessParameter(
                        this.Owner,
                        this.Name,
                        this.ContractName,
                        this.ContractType,
                        this.DataType,
                        this.Id,
                        this.Classification)
                {
                    ParameterTypeItem = this.ParameterTypeItem,
                    IsOptional = this.IsOptional
                };
            }
            catch (System.Exception caughtException)
            {
                // The exception is logged here with this parameter's description and then rethrown
                // unchanged to the caller.
                Renravel.Common.ExceptionLogger.LogException(caughtException, "cloning service process parameter [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets the object as a string
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            // Guard messages and exception logs use this text to identify the parameter.
            return string.Format("Name: {0}, DataType: {1}", this.Name, this.DataType);
        }
    }
}
