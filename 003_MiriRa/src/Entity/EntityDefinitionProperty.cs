using System.Linq.Expressions;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.VariableDefinition;

namespace MiriRa.Entity
{
    /// <summary>
    /// Defines a property on an entity.
    /// </summary>
    public abstract class EntityDefinitionProperty : IdentifierProvider, IEntityDataItem, INotifyPropertyChanged, IDynamicPropertyDetailProvider
    {
        #region Private Fields

        private EntityDefinitionProperty inheritedFrom;
        private bool isOptional;
        private bool isReadOnly;
        private IEntityDefinition mergedFrom;
        private string name;
        private IPropertiesProviderModelDefinition owner;
        private EntityDefinitionProperty sourceProperty;
        private bool isImmutable;
        private bool isPinned;

        protected EntityDefinitionProperty(string name, Identifier identifier, IPropertiesProviderModelDefinition owner, bool isOptional)
            : base(identifier)
        {
            this.name = name;
            this.owner = owner;
            this.isOptional = isOptional;
        }

        #endregion

        #region Public Abstract Properties

        /// <summary>
        /// Gets the identifier of the property type.
        /// </summary>
        public abstract Identifier PropertyTypeId { get; }

        /// <summary>
        /// Value indicating whether the property supports data entry or not.
        /// </summary>
        public abstract bool SupportsDataEntry { get; }

        #endregion

        #region Public Events

        /// <summary>
        /// INotifyPropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(Expression<Func<object>> propertyExpression)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            var name = ((MemberExpression)body).Member.Name;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set
            {
                // Equal names return before the guards, so assigning the current value never
                // throws even on an immutable, read-only or merged property.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;

                // Checks run immutable, then read-only, then merged, so a frozen property reports
                // immutability before any other rule.
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                Guard.State(IsReadOnly, "Cannot set Name on property " + Name + "; property is read-only.");
                Guard.State(IsMerged, "Cannot set Name on property " + Name + "; property is merged from " + MergedFrom + ".");

                // On an inherited property a differing value passes the guards but is silently
                // ignored; ResetInheritedName is the way to change the stored name of an inherited
                // property.
                if (!IsInherited)
                    name = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property is read only.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly == value)
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                isReadOnly = value;
            }
        }

        /// <summary>
        /// Gets the property from which this property was inherited.
        /// </summary>
        public virtual EntityDefinitionProperty InheritedFrom
        {
            get { return inheritedFrom; }
            set
            {
                // Equals on references compares by the parent's own equality, so assigning an
                // equal parent makes no change and passes even when immutable.
                if (Equals(inheritedFrom, value))
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                inheritedFrom = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has been overridden in the inheriting entity.
        /// </summary>
        public bool IsOverridden
        {
            get { return OverrideMapping != OverrideMapping.Empty; }
        }

        /// <summary>
        /// Gets the name of the accessible property.
        /// </summary>
        public string AccessProperty
        {
            get
            {
                // An inherited property whose type was changed is reached through a name prefixed
                // with the owner's name, e.g. owner "Order" and property "Total" give
                // "OrderTotal".
                if (IsInherited && IsOverridden)
                    return Owner.Name + Name;
                return Name;
            }
        }

        /// <summary>
        /// Gets the mapping from the referenced property to this replaced property.
        /// </summary>
        public virtual OverrideMapping ReplacementMapping
        {
            get
            {
                if (!IsMerged)
                    return OverrideMapping.Empty;

                // Matches by name with ordinal string equality against the merge source's managed
                // properties; if none matches, the property counts as not replaced.
                var mergedFrom = MergedFrom.Properties.ManagedProperties.FirstOrDefault(x => x.Name == Name);
                // A mapping exists only when the type differs, e.g. source type A and this type B
                // give a mapping from A to B; the same type gives Empty.
                if (mergedFrom == null || mergedFrom.PropertyTypeId == PropertyTypeId)
                    return OverrideMapping.Empty;

                return new OverrideMapping(
                    mergedFrom.PropertyTypeId,
                    PropertyTypeId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has been replaced in the referenced entity.
        /// </summary>
        public bool IsReplaced
        {
            get { return ReplacementMapping != OverrideMapping.Empty; }
        }

        /// <summary>
        /// Gets a value indicating if the property should be present on the data definition.
        /// </summary>
        public bool IsOptional
        {
            get { return isOptional; }
            set
            {
                if (isOptional == value)
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                Guard.State(IsReadOnly, "Cannot set IsOptional flag on property " + Name + "; property is read-only.");
                Guard.State(IsMerged, "Cannot set IsOptional flag on property " + Name + "; property is merged from " + MergedFrom + ".");

                // As with Name, an inherited property keeps its flag; the assignment is dropped
                // without an error.
                if (!IsInherited)
                    isOptional = value;
            }
        }
        
        /// <summary>
        /// Gets the property from which this property was derived to override.
        /// </summary>
        public EntityDefinitionProperty SourceProperty
        {
            get { return sourceProperty; }
            internal set
            {
                if (Equals(sourceProperty, value))
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                sourceProperty = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is immutable.
        /// </summary>
        public bool IsImmutable
        {
            get { return isImmutable; }
            set
            {
                if (isImmutable == value)
                    return;

                // No guard here, so a frozen property can always be made mutable again by setting
                // this to false.
                isImmutable = value;
            }
        }

        /// <summary>
        /// Gets the entity definition that owns this property.
        /// </summary>
        public IPropertiesProviderModelDefinition Owner
        {
            get { return owner; }
            private set
            {
                if (Equals(owner, value))
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                owner = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property was derived from a base class or not.
        /// </summary>
        public bool IsInherited
        {
            get { return InheritedFrom != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this property is overriden locally
        /// or anywhere up the chain.
        /// </summary>
        internal bool IsAnyOverridden
        {
            get
            {
                if (!IsInherited)
                    return false;
                // Walks up the InheritedFrom chain until an overriding level or the root is found;
                // a cycle in the chain would recurse without end.
                if (!IsOverridden)
                    return InheritedFrom.IsAnyOverridden;
                return IsOverridden;
            }
        }

        /// <summary>
        /// Gets the entity that defines this property going up the inheritance chains.
        /// </summary>
        internal IPropertiesProviderModelDefinition OverrideOwnerModel
        {
            get
            {
                if (!IsInherited)
                    return null;
                // Returns the owner of the nearest level up the chain that changed the type, or
                // null if no level did.
                if (!IsOverridden)
                    return InheritedFrom.OverrideOwnerModel;
                return Owner;
            }
        }

        /// <summary>
        /// Gets the entity definition from which this entity definition was merged.
        /// </summary>
        public IEntityDefinition MergedFrom
        {
            get { return mergedFrom; }
            set
            {
                if (Equals(mergedFrom, value))
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                mergedFrom = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity is merged from another entity.
        /// </summary>
        public bool IsMerged
        {
            get { return MergedFrom != null; }
        }

        /// <summary>
        /// Gets the effective mapping from the parent property.
        /// </summary>
        /// <remarks>
        /// This is the inheritance mapping if the property is inherited, or the merge mapping
        /// if the property is merged, or <see cref="OverrideMapping.Empty"/> if
        /// the property is not inherited or merged.
        /// </remarks>
        public OverrideMapping EffectiveMapping
        {
            get
            {
                if (!IsInherited && !IsMerged)
                    return OverrideMapping.Empty;

                // Unlike OverrideMapping, this compares against SourceProperty, so it also covers
                // merged properties; a null source yields Empty.
                return SourceProperty == null || SourceProperty.PropertyTypeId == PropertyTypeId
                    ? OverrideMapping.Empty
                    : new OverrideMapping(SourceProperty.PropertyTypeId, PropertyTypeId);
            }
        }

        public string DisplayName => Name;

        /// <summary>
        /// Gets a value indicating the type of conversion done when overriding this property.
        /// </summary>
        public OverrideMapping OverrideMapping
        {
            get
            {
                if (!IsInherited)
                    return OverrideMapping.Empty;

                // The null check is redundant after IsInherited but harmless; the mapping runs
                // from the inherited type to this type.
                return InheritedFrom == null || InheritedFrom.PropertyTypeId == PropertyTypeId
                    ? OverrideMapping.Empty
                    : new OverrideMapping(InheritedFrom.PropertyTypeId, PropertyTypeId);
            }
        }

        /// <summary>
        /// Gets the highest level property that has inherited this property and representative of the inheritance root.
        /// </summary>
        public EntityDefinitionProperty InheritanceRoot
        {
            // Recurses to the top of the InheritedFrom chain; a property with no parent is its own
            // root.
            get { return InheritedFrom == null ? this : InheritedFrom.InheritanceRoot; }
        }

        /// <summary>
        /// Value indicating whether this property was defined locally on the provided model or not.
        /// </summary>
        public bool IsLocalImplementation
        {
            get { return DetermineIfLocalImplementation(true); }
        }

        /// <summary>
        /// Gets a value indicating whether the property is pinned locally.
        /// </summary>
        public bool IsPinned
        {
            get { return isPinned; }
            protected set
            {
                if (isPinned == value)
                    return;

                // Unlike the other setters, pinning is not blocked by immutability.
                isPinned = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is overridden locally.
        /// </summary>
        internal bool IsLocallyOverridden => DetermineIfLocallyOverridden(true);

        #endregion

        #region Public Abstract Methods

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public abstract void Accept(IEntityDefinitionPropertyVisitor visitor);

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Applies the provided override mapping to this property.
        /// </summary>
        /// <remarks>
        /// Note that the property name is not updated.
        /// </remarks>
        /// <param name="overrideMapping">The mapping to apply.</param>
        public virtual void ApplyOverride(OverrideMapping overrideMapping)
        {
            // no default behavior
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds the root property of the data property.
        /// </summary>
        /// <returns>The original property in the data definition.</returns>
        /// <remarks>
        /// Use this in preference to <see cref="InheritanceRoot"/> when working
        /// with data definitions rather than class definitions, as it takes into
        /// account merged properties and classes too.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Method because of implementation.")]
        public EntityDefinitionProperty FindRootProperty()
        {
            try
            {
                var property = this;
                // Follows SourceProperty links, which unlike InheritanceRoot include merged
                // sources; a cyclic chain would loop forever.
                while (property.SourceProperty != null)
                    property = property.SourceProperty;
                return property;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding the original version of property [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Resets the name of the inherited entity definition property.
        /// </summary>
        /// <param name="newName">The new name.</param>
        public void ResetInheritedName(string newName)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                // Bypasses the read-only, merged and inherited rules that the Name setter
                // enforces; only immutability is checked, and null is stored as given.
                name = newName;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "resetting the name for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Copies this property into a new property with the specified owner.
        /// </summary>
        /// <param name="newOwner">The new owner of the property</param>
        /// <returns>A copy of the property.</returns>
        public virtual EntityDefinitionProperty CopyTo(IPropertiesProviderModelDefinition newOwner)
        {
            try
            {
                var entityDefinitionProperty = (EntityDefinitionProperty)MemberwiseClone();
                // Clearing the handler is needed because MemberwiseClone copies the event
                // delegate, so without it the copy would notify the original's subscribers.
                entityDefinitionProperty.PropertyChanged = null;
                // Immutability is lifted first so the Owner setter's guard does not throw when
                // copying a frozen property; the copy then takes its immutability from the new
                // owner rather than from the source.
                entityDefinitionProperty.IsImmutable = false;
                entityDefinitionProperty.Owner = newOwner;
                // The new owner must not be null, since its IsImmutable is read here.
                entityDefinitionProperty.IsImmutable = newOwner.IsImmutable;

                return entityDefinitionProperty;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying property [{0}] to entity [{1}]", this, newOwner);
                throw;
            }
        }

        /// <summary>
        /// Renders the state of the property as a string
        /// </summary>
        /// <returns>string representing the state of the property.</returns>
        public override string ToString()
        {
            return string.Format(
                "Name: {0}, IsInherited: {1}, IsOverridden: {2}, IsMerged: {3}, IsReplaced: {4}",
                Name, IsInherited, IsOverridden, IsMerged, IsReplaced);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public EntityDefinitionProperty Clone()
        {
            try
            {
                // The copy keeps the same owner; the owner's immutability decides whether the
                // clone is frozen.
                return CopyTo(Owner);
            }
            catch (Exception ex)
            {
                // The owner argument has no placeholder in the message, so it is not included in
                // the log text.
                ExceptionLogger.LogException(ex, "cloning property [{0}] from entity", this, Owner);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Evaluates this instance to determine if it is inherited or if it was defined locally on the provided model.
        /// </summary>
        public bool DetermineIfLocalImplementation(bool ignoreDefaultExtensionOverrides)
        {
            try
            {
                // Parsed as (!IsMerged && !IsInherited) || overridden: a property is local if it
                // was declared here, or if it changed the type of the property it came from.
                return !IsMerged && !IsInherited || DetermineIfLocallyOverridden(ignoreDefaultExtensionOverrides);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if property [{0}] on entity [{1}] is a local implementation", this, Owner);
                throw;
            }
        }

        #region Private

        private bool DetermineIfLocallyOverridden(bool ignoreDefaultExtensionOverrides)
        {
            var source = SourceProperty;
            // A property with no source, or with the same type as its source, is never considered
            // locally overridden.
            if (source == null || source.PropertyTypeId == PropertyTypeId)
                return false;

            if (ignoreDefaultExtensionOverrides)
            {
                // When the destination type is an extended entity merged from the source type, the
                // type change counts as a default extension override rather than a local override.
                var srcEntity = EntityDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(SourceProperty.PropertyTypeId));
                var destEntity = EntityDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(PropertyTypeId))
                    as IExtendedEntityDefinition;
                if (srcEntity != null && destEntity != null && Equals(destEntity.MergedFrom, srcEntity))
                    return false;
            }

            return true;
        }
        #endregion

       
    }
}
