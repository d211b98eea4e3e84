namespace MiriRa.WebService
{
    using Renravel.Common;
    using System;
    using System.ComponentModel;
    using Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using PropertyChanged;
    using TypeDefinition;

    ///<summary>
    /// Represents a parameter that is passed and returned by a web service operation.
    ///</summary>
    public class SoapServiceProcessParameter : IProcessParameter, IEquatable<IIdentifierProvider>, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields let the setters skip unchanged values before the lock check runs.
        /// </summary>
        private VariableClassificationType classification;
        private ISoapServiceProcessDefinition owner;
        private bool isImmutable;

        ///<summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessParameter" /> class.
        ///</summary>
        ///<param name="owner">The owning soap service process.</param>
        ///<param name="name">The name.</param>
        public SoapServiceProcessParameter(ISoapServiceProcessDefinition owner, string name)
            : this(owner, name, null)
        {
        }

        ///<summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessParameter" /> class.
        ///</summary>
        ///<param name="owner">The owning soap service process.</param>
        ///<param name="name">The name.</param>
        ///<param name="dataType">The data type.</param>
        public SoapServiceProcessParameter(ISoapServiceProcessDefinition owner, string name, ITypeDefinition dataType)
        {
            // Owner is set while the instance is still unlocked, so its lock check cannot get in
            // the way during construction.
            Owner = owner;
            Name = name;
            DataType = dataType;
            // New parameters default to optional.
            IsOptional = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoapServiceProcessParameter"/> class.
        /// </summary>
        /// <param name="owner">The owning soap service process.</param>
        /// <param name="name">The name.</param>
        /// <param name="contractName">Name of the contract.</param>
        /// <param name="contractType">Type of the contract.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="parameterDefinitionId">The parameter's definition identifier.</param>
        /// <param name="classification">The parameter's classification type if it is being used as a variable.</param>
        public SoapServiceProcessParameter(
            ISoapServiceProcessDefinition owner,
            string name,
            string contractName,
            string contractType,
            ITypeDefinition dataType,
            Identifier parameterDefinitionId = null,
            VariableClassificationType classification = VariableClassificationType.None)
            : this(owner, name, dataType)
        {
            ContractName = contractName;
            ContractType = contractType;
            // Only this constructor assigns Id. The shorter ones leave it null, and Equals then
            // treats any two such parameters as equal.
            Id = parameterDefinitionId ?? GuidIdentifier.NewGuid;
            // Classification is set through the property, but the instance is not yet locked, so
            // construction cannot hit the lock check.
            Classification = classification;
        }

        ///<summary>
        /// Occurs when a property value changes.
        ///</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        ///<summary>
        /// Gets the unique identifier for <see cref="SoapServiceProcessParameter" />.
        ///</summary>
        public Identifier Id { get; private set; }

        ///<summary>
        /// Gets the parameter name.
        ///</summary>
        public string Name { get; set; }

        ///<summary>
        /// Gets the data type.
        ///</summary>
        public ITypeDefinition DataType { get; set; }

        /// <summary>
        /// Gets the contract name.
        /// </summary>
        public string ContractName { get; set; }

        /// <summary>
        /// Gets the type of the contract.
        /// </summary>
        public string ContractType { get; set; }

        ///<summary>
        /// Gets the type of parameter.
        ///</summary>
        public ParameterTypeItem ParameterTypeItem { get; set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is optional.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// Gets a value indicating the variable classification type.
        /// </summary>
        public VariableClassificationType Classification
        {
            get
            {
                return classification;
            }
            set
            {
                // Assigning the current value returns before the lock check, so re-setting the
                // same classification on a locked parameter succeeds.
                if (classification == value)
                {
                    return;
                }

                // The message is built by a delegate, so ToString runs only when the guard needs
                // the text.
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);

                classification = value;
            }
        }

        ///<summary>
        /// Gets a value indicating whether this instance is immutable.
        ///</summary>
        public bool IsImmutable
        {
            get
            {
                return isImmutable;
            }

            set
            {
                // Locking twice, or unlocking an unlocked parameter, does nothing.
                if (isImmutable == value)
                {
                    return;
                }

                isImmutable = value;
            }
        }

        ///<summary>
        /// Gets owning <see cref="ISoapServiceProcessDefinition" />.
        ///</summary>
        public ISoapServiceProcessDefinition Owner
        {
            get
            {
                return owner;
            }

            set
            {
                // Owners are compared with object.Equals, so a null owner equals a null value, and
                // re-assigning the same owner on a locked parameter passes.
                if (object.Equals(owner, value))
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable object.");

                owner = value;
            }
        }

        ///<summary>
        /// Determines equality with another <see cref="SoapServiceProcessParameter"/>.
        ///</summary>
        public bool Equals(IIdentifierProvider other)
        {
            // Equality depends only on Id, not on name or type. The other value must not be null,
            // because its Id is read directly.
            return Equals(Id, other.Id);
        }

        ///<summary>
        /// Clones this <see cref="SoapServiceProcessParameter"/>.
        ///</summary>
        ///<returns>
        /// A clone of this <see cref="SoapServiceProcessParameter"/>.
        ///</returns>
        public object Clone()
        {
            try
            {
                // The clone keeps the same Id, so it equals the original. It copies
                // ParameterTypeItem and IsOptional but not IsImmutable, so it comes out unlocked.
                return new SoapServiceProcessParameter(Owner, Name, ContractName, ContractType, DataType, Id, Classification)
                {
                    ParameterTypeItem = ParameterTypeItem,
                    IsOptional = IsOptional
                };
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown unchanged, so callers still see the
                // original failure.
                exception.LogException("cloning service process parameter [{0}]", this);
                throw;
            }
        }

        ///<summary>
        /// Returns a string that represents the current object.
        ///</summary>
        public override string ToString()
        {
            return string.Format("Name: {0}, DataType: {1}", this.Name, this.DataType);
        }
    }
}
