/*
 * Holds one parameter of an external process definition: its name, contract name and type, data
 * type, owner, id, classification and flags. Every property setter returns early when the new
 * value equals the current one; otherwise it stores the value and raises PropertyChanged with the
 * property's name. The Name, ContractName, ContractType, DataType, Classification and Owner
 * setters also consult Guard.State with IsImmutable before storing. Equality and hashing use the
 * data type, name, owner, Id and IsImmutable. CopyTo clones a parameter onto another owner, taking
 * its immutability from that owner.
 */
namespace MiriRa.ExternalService
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using MiriRa.Common;
	using MiriRa.TypeDefinition;
	using MiriRa.WebService;
 
	/// <summary>
	/// Represents the any data that needs to be passed to or from <see cref="ExternalProcessDefinition"/>.
	/// </summary>
	public class ExternalProcessParameter : IProcessParameter, IIdentifierProvider, IEquatable<IIdentifierProvider>, INotifyPropertyChanged, IEquatable<ExternalProcessParameter>
	{
		private VariableClassificationType classification;
		private string contractName;
		private string contractType;
		private ITypeDefinition dataType;
		private string name;
		private IExternalProcessDefinition owner;
		/// <summary>
		/// Backs Id, whose setter is private and is only called from the constructor.
		/// </summary>
		private Identifier parameterId;
		private ParameterTypeItem parameterTypeItem;
		private bool isOptional;
		/// <summary>
		/// Backs IsImmutable and starts false, so the guarded setters called from the constructor
		/// run against a mutable object.
		/// </summary>
		private bool isImmutabe;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalProcessParameter" /> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExternalProcessParameter(IExternalProcessDefinition owner)
			: this(owner, null, null, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalProcessParameter" /> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="name">The name.</param>
		/// <param name="contractName">The contract name.</param>
		/// <param name="contractType">The contract type.</param>
		/// <param name="dataType"> The data type. </param>
		/// <param name="parameterDefinitionId">The parameter definition id.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExternalProcessParameter(IExternalProcessDefinition owner, string name, string contractName, string contractType, ITypeDefinition dataType, Identifier parameterDefinitionId = null)
		{
			// The one-argument constructor reaches here with a null name, null contract fields and
			// a null data type.
			this.Owner = owner;
			this.Name = name;
			this.ContractName = contractName;
			this.ContractType = contractType;
			this.DataType = dataType;
			// A null id is replaced by a new GUID, so Id is non-null after construction.
			this.Id = parameterDefinitionId ?? GuidIdentifier.NewGuid;
			// Parameters start optional; CopyTo overwrites this from the source parameter.
			this.IsOptional = true;
		}

		/// <inheritdoc/>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <inheritdoc/>
		public Identifier Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.parameterId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				if (this.parameterId == value)
				{
					return;
				}

				this.parameterId = value;
				this.OnPropertyChanged();
			}
		}
		
		/// <inheritdoc/>
		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Strings are compared ordinally. The equality check comes before the guard, so
				// assigning the current value to an immutable parameter returns without reaching
				// Guard.State.
				if (string.Equals(this.name, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(this.IsImmutable, "Cannot modify an immutable object.");
				this.name = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public string ContractName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.contractName;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals(this.contractName, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(this.IsImmutable, "Cannot modify an immutable object.");
				this.contractName = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public string ContractType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.contractType;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals(this.contractType, value, StringComparison.Ordinal))
				{
					return;
				}

				Guard.State(this.IsImmutable, "Cannot modify an immutable object.");
				this.contractType = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public ParameterTypeItem ParameterTypeItem
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.parameterTypeItem;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// This setter does not consult IsImmutable, so the type item can be changed
				// whatever the flag's value.
				if (object.Equals(this.parameterTypeItem, value))
				{
					return;
				}

				this.parameterTypeItem = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public bool IsOptional
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.isOptional;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (this.isOptional == value)
				{
					return;
				}

				this.isOptional = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public ITypeDefinition DataType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.dataType;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (object.Equals(this.dataType, value))
				{
					return;
				}

				Guard.State(this.IsImmutable, "Cannot modify an immutable object.");
				this.dataType = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public VariableClassificationType Classification
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.classification;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (this.classification == value)
				{
					return;
				}

				// The message includes this parameter's ToString text, for example "Name: id,
				// DataType: Int".
				Guard.State(this.IsImmutable, () => "Cannot modify immutable variable " + this);
				this.classification = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public bool IsImmutable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.isImmutabe;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The flag's own setter is not guarded, so it can be cleared as well as set.
				if (this.isImmutabe == value)
				{
					return;
				}
				
				this.isImmutabe = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public IExternalProcessDefinition Owner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.owner;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (object.Equals(this.owner, value))
				{
					return;
				}

				Guard.State(this.IsImmutable, "Cannot modify an immutable object.");
				this.owner = value;
				this.OnPropertyChanged();
			}
		}

		/// <inheritdoc/>
		public bool Equals(ExternalProcessParameter other)
		{
			if (other == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, other))
			{
				return true;
			}

			// ContractName, ContractType, Classification, IsOptional and ParameterTypeItem are not
			// compared, so two parameters differing only in those are equal. GetHashCode combines
			// the same five members, which keeps the two consistent.
			return object.Equals(this.dataType, other.dataType)
				&& string.Equals(this.name, other.name)
				&& object.Equals(this.owner, other.owner)
				&& object.Equals(this.Id, other.Id)
				&& this.IsImmutable == other.IsImmutable;
		}

		/// <inheritdoc/>
		public bool Equals(IIdentifierProvider other)
		{
			// Only the id is compared here, so this overload can report equality where the typed
			// overload does not.
			return object.Equals(this.Id, other.Id);
		}

		/// <inheritdoc/>
		public ExternalProcessParameter CopyTo(IExternalProcessDefinition newOwner)
		{
			try
			{
				// Object initializers assign in order, and IsImmutable comes last, so the guarded
				// Classification setter runs while the clone is still mutable. The clone keeps the
				// source's Id. A null newOwner fails at newOwner.IsImmutable, and that exception
				// is logged and rethrown.
				var cloned = new ExternalProcessParameter(newOwner, this.Name, this.ContractName, this.ContractType, this.DataType, this.Id)
				{
					IsOptional = this.IsOptional,
					Classification = this.Classification,
					ParameterTypeItem = this.ParameterTypeItem,
					IsImmutable = newOwner.IsImmutable
				};

				return cloned;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "copying parameter [{0}] from [{1}]", this, this.Owner);
				throw;
			}
		}

		/// <inheritdoc/>
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, other))
			{
				return true;
			}

			// An exact type match is required, so a subclass instance never equals a base-class
			// instance.
			if (other.GetType() != this.GetType())
			{
				return false;
			}

			return this.Equals((ExternalProcessParameter)other);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			unchecked
			{
				// The members are folded with multiply-by-397 and XOR. For example, a parameter
				// with every member null hashes to 0 when mutable and to 1 when immutable, because
				// bool hashes to 0 or 1. The hash changes when any of these members changes, so a
				// parameter should not be modified while stored in a hashed collection.
				var hashCode = (this.dataType != null ? this.dataType.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (this.name != null ? this.name.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (this.owner != null ? this.owner.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (this.Id != null ? this.Id.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ this.IsImmutable.GetHashCode();
				return hashCode;
			}
		}
		
		/// <inheritdoc/>
		public override string ToString()
		{
			return string.Format("Name: {0}, DataType: {1}", this.Name, this.DataType);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Copying the delegate to a local first means a subscriber detaching between the null
			// check and the call cannot leave a null invocation.
			var eventHandler = this.PropertyChanged;
			if (eventHandler != null)
			{
				eventHandler(this, eventArgs);
			}
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, for example "Name" when called
		/// from the Name setter.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
