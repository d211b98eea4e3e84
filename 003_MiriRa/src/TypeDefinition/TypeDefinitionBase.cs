/*
 * Holds the state and behaviour shared by type definitions: change-notifying flags, a base-type
 * link walked up to the root ancestor, derivation checks through the current
 * TypeDefinitionService, and recursive building of instance trees. Subclasses supply the name,
 * namespace, classification, model definition, initialization mode, member presence, cloning and
 * initialization members. Each setter returns early when the value is unchanged, so
 * PropertyChanged is raised only on real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.View;

namespace MiriRa.TypeDefinition
{
	/// <summary>
	/// Defines the base data required to be able to represent a system data type.
	/// </summary>
	public abstract class TypeDefinitionBase : IdentifierProvider, ITypeDefinition
	{
		/// <summary>
		/// These keys prefix the compound identifiers of wrapping types, for example the List key
		/// combined with an item type's id.
		/// </summary>
		public const String COMPOUND_ID_KEY_ENUM = "Enum";
		public const String COMPOUND_ID_KEY_LIST = "List";
		public const String COMPOUND_ID_KEY_NULLABLE = "Nullable";

		#region Fields
		private ITypeDefinition _baseTypeDefinition;
		private Boolean _isClone;
		private Boolean _isDeclarable;
		private Boolean _isImmutable;
		#endregion

		#region Properties
		public virtual event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
		    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public abstract Boolean HasMembers { get; }

		public virtual ITypeDefinition InnerTypeDefinition
		{
			get { return this; }
		}

		public abstract TypeInitializationMode TypeInitializationMode { get; }

		public virtual ITypeDefinition BaseTypeDefinition
		{
			get { return _baseTypeDefinition; }
			set
			{
				if (Equals(_baseTypeDefinition, value))
					return;
				// The immutability check comes after the equality test, so assigning the current
				// value to an immutable type is accepted.
				Guard.State(IsImmutable, "Cannot modify an immutable type.");
				_baseTypeDefinition = value;
				OnPropertyChanged(TypeDefinitionPropertyNames.BaseTypeDefinition);
			}
		}

		public abstract TypeDefinitionClassification Classification { get; }

		public virtual Boolean SupportsNullableWrapper
		{
			get { return this is INullableTypeWrappable; }
		}

		public virtual Boolean IsDeclarable
		{
			get { return _isDeclarable; }
			set
			{
				if (_isDeclarable == value)
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable type.");
				_isDeclarable = value;
				OnPropertyChanged(TypeDefinitionPropertyNames.IsDeclarable);
			}
		}

		public Boolean IsDefined
		{
			get { return true; }
		}

		public virtual String DisplayName
		{
			get { return Name; }
		}

		public virtual String QualifiedName
		{
			get { return Namespace.QualifyName(Name); }
		}

		public virtual IEnumerable<IBasicVariableDefinition> InitializationMembers
		{
			get
			{
				// NotInitializable types report no initialization members, and the subclass is
				// never asked.
				return TypeInitializationMode == TypeInitializationMode.NotInitializable ?
					Enumerable.Empty<IBasicVariableDefinition>() : GetInitializationMembers();
			}
		}

		public virtual Boolean IsImmutable
		{
			get { return _isImmutable; }
			set
			{
				if (_isImmutable == value)
					return;
				// Unlike the other setters, this one has no immutability check, so the flag itself
				// can be changed on an immutable type.
				_isImmutable = value;
				OnPropertyChanged(TypeDefinitionPropertyNames.IsImmutable);
			}
		}

		public ITypeDefinition RootAncestor
		{
			get
			{
				// Follows BaseTypeDefinition recursively. If C's base is B and B's base is A, and
				// A has no base, then C, B and A all return A.
				ITypeDefinition retval = this;
				if (retval.BaseTypeDefinition != null)
					retval = retval.BaseTypeDefinition.RootAncestor;
				return retval;
			}
		}

		public Boolean IsClone
		{
			get { return _isClone; }
			set
			{
				if (_isClone == value)
					return;
				Guard.State(IsImmutable, "Cannot modify an immutable type.");
				_isClone = value;
				OnPropertyChanged(TypeDefinitionPropertyNames.IsClone);
			}
		}

		public abstract IModelDefinition ModelDefinition { get; set; }

		public String LocalizedQualifiedName
		{
			get { return Namespace.QualifyName(Name, true); }
		}

		public abstract String FriendlyName { get; }

		public abstract String Name { get; set; }

		public abstract NamespaceInfo Namespace { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new <see cref="TypeDefinitionBase"/> object.
		/// </summary>
		/// <param name="identifier"> Unique identifier. </param>
		protected TypeDefinitionBase(Identifier identifier) : base(identifier)
		{
			// This runs through the setter while IsImmutable is still false, so every new type
			// starts out declarable.
			IsDeclarable = true;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Checks to see if this instance is a derivative of the given <paramref name="baseType"/>.
		/// </summary>
		/// <param name="baseType">     Type of the base. </param>
		/// <param name="operatingContext"> 
		/// Operating context in which to check derivation.</param>
		/// <returns>
		/// true if the type is derived from the specified base; otherwise, false.
		/// </returns>
		public virtual Boolean DerivesFrom(ITypeDefinition baseType, IOperatingContext operatingContext)
		{
			try
			{
				// The descendant graph of baseType is materialised once so that it can be searched
				// twice.
				var descendants = TypeDefinitionService.Current.FindDescendantGraph(baseType, operatingContext).ToList();
				if (descendants.Any(o => o.Id == Id))
					return true;
				// When this id is not in the graph, the check is repeated with the id of this
				// type's most extended version in the same context. A null result there means
				// false.
				var mostExtended = TypeDefinitionService.Current.FindMostExtendedVersion(Id, operatingContext);
				return mostExtended != null && descendants.Any(definition => definition.Id == mostExtended.Id);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining whether type [{0}] derives from type [{1}]", this, baseType);
				throw;
			}
		}

		/// <summary>
		/// Gets the base type definition within the type.
		/// </summary>
		/// <returns>
		/// The actual type definition.
		/// </returns>
		public virtual ITypeDefinition Unwrap()
		{
			try
			{
				return this;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "unwrapping type [{0}]", this);
				throw;
			}
		}

		public abstract Object Clone();

		protected abstract IEnumerable<IBasicVariableDefinition> GetInitializationMembers();

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <returns>
		/// The new instance.
		/// </returns>
		public TypeDefinitionInstance CreateInstance()
		{
			try
			{
				// Builds the tree starting from this definition; any failure is logged with the
				// type and rethrown unchanged.
				return CreateInstance(this);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating an instance of [{0}]", this);
				throw;
			}
		}
		#endregion

		public override String ToString()
		{
			return String.Format(
				"Classification: {0}, Name: {1}, Namespace: {2}, Id: {3}",
				Classification,
				Name,
				Namespace,
				Id);
		}

		public override Int32 GetHashCode()
		{
			// The hash depends only on Id, so definitions with equal ids hash alike.
			return Id.GetHashCode();
		}

		#region Event Handlers
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler.Invoke(this, eventArgs);
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Builds one value per member. A member whose type has members gets a nested instance,
		/// built recursively and marked required unless the member is optional; any other member
		/// gets a plain instance of its type. The code assumes that HasMembers means the definition
		/// can be cast to ITypeMemberContainer.
		/// </summary>
		protected TypeDefinitionInstance CreateInstance(ITypeDefinition typeDefinition)
		{
			var retVal = new TypeDefinitionInstance(typeDefinition);
			if (typeDefinition.HasMembers)
			{
				foreach (var member in ((ITypeMemberContainer)typeDefinition).Members)
				{
					if (member.DataType.HasMembers)
					{
						var memberInstance = CreateInstance(member.DataType);
						memberInstance.IsRequired = !member.IsOptional;
						// Values are keyed by member name, so a later member with the same name
						// overwrites an earlier one.
						retVal.PropertyValues[member.MemberName] = memberInstance;
					}
					else
						retVal.PropertyValues[member.MemberName] = new TypeDefinitionInstance(member.DataType);
				}
			}

			// The preview flag is read from the inner type's model definition, so a list takes it
			// from its item type's model.
			var viewElementDefinition = typeDefinition.InnerTypeDefinition.ModelDefinition as IViewElementDefinition;
			if (viewElementDefinition != null)
				retVal.IsIgnoredOnPreview = viewElementDefinition.IsIgnoredOnPreview;

			return retVal;
		}
		#endregion
	}
}
