/*
 * Describes one parameter of a REST service process: its owner, name, contract name and type, data
 * type, parameter type, classification and identifier. Every setter returns early when the value
 * is unchanged; otherwise it writes the field and raises PropertyChanged. Most setters first pass
 * a Guard.State check on IsImmutable, but IsOptional, ParameterTypeItem, Id and IsImmutable itself
 * have none. Value equality uses Name, Owner and ParameterType, while the IIdentifierProvider
 * overload compares only Id. CopyTo rebuilds the parameter for another owner and keeps the same
 * Id.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    public partial class RestServiceProcessParameter : IProcessParameter, IEquatable<RestServiceProcessParameter>
    {
        private string _name;
        private bool _isOptional;
        private string _contractName;
        private string _contractType;
        private ITypeDefinition _dataType;
        private ParameterTypeItem _parameterTypeItem;
        /// <summary>
        /// The constructor fills this with a fresh GUID identifier when none is passed, and CopyTo
        /// passes it on unchanged, so a parameter and its copies share it.
        /// </summary>
        private Identifier _id;
        private VariableClassificationType _classification;
        /// <summary>
        /// Starts false, so the constructor's guarded setters all run against a mutable object; it
        /// is only raised afterwards, by CopyTo's initializer or the collection's IsImmutable
        /// setter.
        /// </summary>
        private bool _isImmutable;
        private RestProcessParameterType _parameterType;
        private IRestServiceProcessDefinition _owner;

        public string Name
        { 
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                // Ordinal comparison means a value differing only in case counts as a change. The
                // early return comes before the immutability guard, so reassigning the current
                // value on an immutable parameter does nothing and raises no event.
                if (string.Equals(_name, value, StringComparison.Ordinal)) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public bool IsOptional
        { 
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _isOptional; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                // Unlike most setters here, IsOptional has no immutability guard, so it can still
                // change after IsImmutable is set.
                if (_isOptional == value) { return; }
                _isOptional = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOptional)));
            }
        }

        public string ContractName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _contractName; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                if (string.Equals(_contractName, value, StringComparison.Ordinal)) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _contractName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContractName)));
            }
        }

        public string ContractType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _contractType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                if (string.Equals(_contractType, value, StringComparison.Ordinal)) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _contractType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ContractType)));
            }
        }

        public ITypeDefinition DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _dataType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                // The two-argument Equals here is the static object.Equals: two nulls compare
                // equal, one null compares unequal, and otherwise the stored type's Equals
                // decides.
                if (Equals(_dataType, value)) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _dataType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataType)));
            }
        }

        public ParameterTypeItem ParameterTypeItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _parameterTypeItem; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                // Not checked against IsImmutable, so ParameterTypeItem stays writable on a frozen
                // parameter; the constructor never sets it, leaving it at its default until
                // assigned.
                if (Equals(_parameterTypeItem, value)) { return; }
                _parameterTypeItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParameterTypeItem)));
            }
        }

        public Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _id; }
            // The setter is private and only the constructor calls it, so Id is fixed for the
            // object's life.
            [MethodImpl(MethodImplOptions.NoInlining)] private set
            {
                if (_id == value) { return; }
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }

        public VariableClassificationType Classification
        { 
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _classification; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                if (_classification == value) { return; }
                // The message is passed as a lambda so the guard can defer building the string,
                // which includes ToString's Name, Type and DataType text.
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                _classification = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Classification)));
            }
        }

        public bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _isImmutable; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                // Changing this flag touches no other field; it only changes what the guarded
                // setters see when they check IsImmutable.
                if (_isImmutable == value) { return; }
                _isImmutable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
            }
        }

        public RestProcessParameterType ParameterType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _parameterType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                if (_parameterType == value) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _parameterType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParameterType)));
            }
        }
        
        public IRestServiceProcessDefinition Owner
        { 
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _owner; }
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                if (Equals(_owner, value)) { return; }
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _owner = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
            }
        }
    }

    public partial class RestServiceProcessParameter
    {
        /// <summary>
        /// Only the owner and parameter type are supplied: name, contract name, contract type and
        /// data type start null, IsOptional is false, Classification is None, and the null
        /// identifier makes Id a new GUID identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public RestServiceProcessParameter(IRestServiceProcessDefinition owner, RestProcessParameterType parameterType)
            : this (owner, parameterType, null, null, null, null, false, null) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceProcessParameter(
            IRestServiceProcessDefinition owner, 
            RestProcessParameterType parameterType,
            string name,
            string contractName,
            string contractType,
            ITypeDefinition dataType,
            bool isOptional,
            Identifier parameterDefinitionId = null,
            VariableClassificationType classification = VariableClassificationType.None)
        {
            // Properties are assigned instead of fields, so each assignment passes through the
            // guard (IsImmutable is still false) and raises PropertyChanged, which at this point
            // has no subscribers to reach.
            Owner = owner;
            ParameterType = parameterType;
            Name = name;
            ContractName = contractName;
            ContractType = contractType;
            DataType = dataType;
            // Passing an identifier in, as CopyTo does, keeps identity across copies.
            Id = parameterDefinitionId ?? GuidIdentifier.NewGuid;
            Classification = classification;
            IsOptional = isOptional;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(RestServiceProcessParameter other)
        {
            // Id is not compared, so parameters with different identifiers but the same Name,
            // Owner and ParameterType are equal; the collection's Add relies on this to replace
            // entries.
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) return true;
            // string.Equals on two strings is ordinal and case-sensitive, matching the Name
            // setter; Owner goes through object.Equals, so two null owners compare equal.
            return string.Equals(Name, other.Name) && 
                Equals(Owner, other.Owner) && 
                Equals(ParameterType, other.ParameterType);
        }

        /// <summary>
        /// A separate identity check that compares only Id, so a CopyTo result matches its source
        /// here even though the other Equals overloads see different owners as unequal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(IIdentifierProvider other) { return Equals(Id, other.Id); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceProcessParameter CopyTo(IRestServiceProcessDefinition newOwner)
        {
            try
            {
                // The full constructor runs every guarded setter on a fresh, mutable object. The
                // initializer then copies ParameterTypeItem and takes IsImmutable from the new
                // owner last. A null newOwner fails when its IsImmutable is read, and that
                // exception is logged and rethrown like any other.
                var copy = new RestServiceProcessParameter(
                    newOwner, 
                    ParameterType,
                    Name,
                    ContractName,
                    ContractType,
                    DataType,
                    IsOptional,
                    Id,
                    Classification)
                {
                    ParameterTypeItem = ParameterTypeItem,
                    IsImmutable = newOwner.IsImmutable
                };
                return copy;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying parameter [{0}] from [{1}]", this, Owner);
                // A bare throw rethrows the original exception with its stack, after the log entry
                // records this parameter and its current owner.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // The exact runtime type must match, so a derived-class instance never equals a base
            // instance even when their fields match.
            if (other.GetType() != GetType()) return false;
            return Equals((RestServiceProcessParameter)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Hashes only Name and Owner, a subset of what Equals compares, so equal objects agree
            // as long as Owner's own Equals and GetHashCode do. Null members add 0, and unchecked
            // lets the multiply wrap instead of throwing. Example: a Name hash of 1 and an Owner
            // hash of 5 give 397 ^ 5 = 392. Changing Name or Owner changes the hash.
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ 
                     (Owner != null ? Owner.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Used in the Classification guard message and in CopyTo's log entry; null members print
        /// as empty text and DataType uses its own ToString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() { return $"Name: {Name}, Type: {ParameterType}, DataType: {DataType}"; }
    }

    /// <summary>
    /// Implementation of INotifyPropertyChanged
    /// </summary>
    public partial class RestServiceProcessParameter : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from serialization and hidden in the debugger, so
        /// subscribers are neither persisted with the parameter nor shown when inspecting it.
        /// </summary>
        [field: NonSerialized]
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying to a local before the null check keeps a handler removed on another thread
            // between check and call from causing a null dereference.
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
