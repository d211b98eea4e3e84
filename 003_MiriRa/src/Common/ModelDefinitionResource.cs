namespace MiriRa.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.BoundedContext;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using MiriRa.TypeDefinition;
    using MiriRa.View;

    /// <summary>
    /// The model definition resource support basic operations that each model definition resource must support.
    /// </summary>
    /// <typeparam name="TModelResourceType">The model resource type.</typeparam>
    public abstract class ModelDefinitionResource<TModelResourceType>
        : IdentifierProvider, IModelDefinitionResource where TModelResourceType : IModelDefinitionResource
    {
        /// <summary>
        /// Stores the property changed event handler.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedEventHandler;

        /// <summary>
        /// Stores the name.
        /// </summary>
        private string name;

        /// <summary>
        /// Stores the namespace info.
        /// </summary>
        private NamespaceInfo @namespace;

        /// <summary>
        /// Stores the library definition.
        /// </summary>
        private ILibraryDefinition libraryDefinition;

        /// <summary>
        /// Stores the persistence path details dco.
        /// </summary>
        private PersistencePathDetailsDco persistencePathDetails;

        /// <summary>
        /// Stores the name change persistence path details dco.
        /// </summary>
        private PersistencePathDetailsDco nameChangePersistencePathDetailsDco;

        /// <summary>
        /// Stores the owner.
        /// </summary>
        private IModelDefinition owner;

        /// <summary>
        /// Stores the requires name change flag.
        /// </summary>
        private bool requiresNameChange;

        /// <summary>
        /// Stores the requires save flag.
        /// </summary>
        private bool requiresSave;

        /// <summary>
        /// Stores the is clone flag.
        /// </summary>
        private bool isClone;

        /// <summary>
        /// Stores the is immutable flag.
        /// </summary>
        private bool isImmutable;

        /// <summary>
        /// Gets the model resource type.
        /// </summary>
        public abstract ModelResourceType ModelResourceType { get; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public abstract string Content { get; protected set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
        public event PropertyChangedEventHandler PropertyChanged
        {
            // This is a lock-free add. Delegates are immutable, so Combine builds a new list.
            // CompareExchange stores it only if no other thread has swapped the handler since it
            // was read; otherwise the loop retries with the newer value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                var oldHandler = this.propertyChangedEventHandler;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = oldHandler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedEventHandler, newHandler, comparand);
                }
                while (!ReferenceEquals(oldHandler, comparand));
            }

            // This is a lock-free remove using the same retry loop. Removing a handler that was
            // never added leaves the list unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                var oldHandler = this.propertyChangedEventHandler;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = oldHandler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedEventHandler, newHandler, comparand);
                }
                while (!ReferenceEquals(oldHandler, comparand));
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Gets the localized qualified name.
        /// </summary>
        public string LocalizedQualifiedName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A null namespace falls back to the bare name. Otherwise the name is qualified
                // with the localized flag set, unlike QualifiedName.
                return this.Namespace == null ? this.Name : this.Namespace.QualifyName(this.Name, true);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }

            // The comparison is ordinal. An unchanged value, including null to null, raises no
            // events.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // verify the value has changed
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.name = value;
                // The names that depend on Name are announced first, then Name itself. Any new
                // property derived from Name needs its own notification added here.
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("LocalizedQualifiedName");
                this.OnPropertyChanged("QualifiedName");
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        public NamespaceInfo Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.@namespace;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // verify the values are equal
                if (this.@namespace == value)
                {
                    return;
                }

                this.@namespace = value;
                // Only the qualified names depend on the namespace. DisplayName does not, so it is
                // not raised.
                this.OnPropertyChanged("LocalizedQualifiedName");
                this.OnPropertyChanged("QualifiedName");
                this.OnPropertyChanged("Namespace");
            }
        }

        /// <summary>
        /// Gets the qualified name.
        /// </summary>
        public string QualifiedName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This is the same fallback as LocalizedQualifiedName, but without the localized
                // flag.
                return this.Namespace == null ? this.Name : this.Namespace.QualifyName(this.Name);
            }
        }

        /// <summary>
        /// Gets the component type.
        /// </summary>
        public ComponentType ComponentType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ComponentType.Model;
            }
        }

        /// <summary>
        /// Gets the library definition.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.libraryDefinition;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // verify the value has changed
                if (object.Equals(this.libraryDefinition, value)) return;

                this.libraryDefinition = value;
                this.OnPropertyChanged("LibraryDefinition");
            }
        }

        /// <summary>
        /// Gets the model type.
        /// </summary>
        public ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ModelType.Enum;
            }
        }

        /// <summary>
        /// Gets or sets the persistence path details dco.
        /// </summary>
        public PersistencePathDetailsDco PersistencePathDetails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.persistencePathDetails;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // verify the value has changed
                if (object.Equals(this.persistencePathDetails, value)) return;

                this.persistencePathDetails = value;
                this.OnPropertyChanged("PersistencePathDetails");
            }
        }

        /// <summary>
        /// Gets the name change persistence path details dco.
        /// </summary>
        public PersistencePathDetailsDco NameChangePersistencePathDetailsDco
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.nameChangePersistencePathDetailsDco;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // verify the value has changed
                if (object.Equals(this.nameChangePersistencePathDetailsDco, value)) return;

                this.nameChangePersistencePathDetailsDco = value;
                this.OnPropertyChanged("NameChangePersistencePathDetailsDco");
            }
        }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        public IModelDefinition Owner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.owner;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // verify the value has changed
                if (object.Equals(this.owner, value)) return;

                this.owner = value;
                this.OnPropertyChanged("Owner");
            }
        }

        /// <summary>
        /// Gets whether a name or file path change is required.
        /// </summary>
        public bool RequiresNameChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.requiresNameChange;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // verify the value has changed
                if (this.requiresNameChange == value) return;

                this.requiresNameChange = value;
                this.OnPropertyChanged("RequiresNameChange");
            }
        }

        /// <summary>
        /// Gets whether a save is required.
        /// </summary>
        public bool RequiresSave
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.requiresSave;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // verify the value has changed
                if (this.requiresSave == value) return;

                this.requiresSave = value;
                this.OnPropertyChanged("RequiresSave");
            }
        }

        /// <summary>
        /// Gets or sets the is clone value.
        /// </summary>
        public bool IsClone
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isClone;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // verify the value has changed
                if (this.isClone == value) return;

                this.isClone = value;
                this.OnPropertyChanged("IsClone");
            }
        }

        /// <summary>
        /// Gets or sets the is immutable value.
        /// </summary>
        public bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isImmutable;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // verify the value has changed
                if (this.isImmutable == value) return;

                this.isImmutable = value;
                this.OnPropertyChanged("IsImmutable");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelDefinitionResource{TModelResourceType}"/> type.
        /// </summary>
        /// <param name="libraryDco">A library dco.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ModelDefinitionResource(LibraryDco libraryDco, Identifier id, string name)
            : base(id)
        {
            // Both values go through their setters and raise change events, but no handler can be
            // attached yet during construction.
            this.LibraryDefinition = new LazyLibraryDefinition(libraryDco);
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelDefinitionResource{TModelResourceType}"/> type.
        /// </summary>
        /// <param name="libraryDco">A library dco.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="owner">The owner.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ModelDefinitionResource(LibraryDco libraryDco, Identifier id, string name, IModelDefinition owner)
            : this(libraryDco, id, name)
        {
            // The owner is set after the chained constructor, so the library and name are already
            // in place.
            this.Owner = owner;
        }

        /// <summary>
        /// Updates the target library.
        /// </summary>
        /// <param name="targetLibraryDefinition">The target library.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                // update the target library
                this.LibraryDefinition = targetLibraryDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        /// <summary>
        /// Updates the file path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFilePath()
        {
            // This promotes the pending name-change path to the current path. It must be copied
            // before it is cleared, or null would be copied instead. If no change is pending,
            // PersistencePathDetails becomes null.
            try
            {
                this.RequiresNameChange = false;
                this.PersistencePathDetails = this.NameChangePersistencePathDetailsDco;
                this.NameChangePersistencePathDetailsDco = null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating file path");
                throw;
            }
        }

        /// <summary>
        /// Updates the current model definition resource based on the source model definition resource.
        /// </summary>
        /// <param name="sourceModelDefinitionResource">The source model definition resource.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFrom(IModelDefinitionResource sourceModelDefinitionResource, IOperatingContext operatingContext)
        {
            // IsImmutable is lifted before the copy and restored only outside a refactoring
            // session, so a clone inside a session stays mutable afterwards. If an exception
            // occurs, IsImmutable is left false.
            try
            {
                // validate the state
                Guard.State(this.IsClone && !Refactoring.RefactoringSession.IsActive, "Cannot update a cloned model outside of refactoring session.");

                // cache a value indicating whether the model definition inside refactoring session
                var isModelDefinitionInsideRefactoringSession = this.IsClone && Refactoring.RefactoringSession.IsActive;

                // change the is immutable to false
                this.IsImmutable = false;

                // copy the common values back
                this.LibraryDefinition = sourceModelDefinitionResource.LibraryDefinition;
                // Each setter raises its own change events, so listeners can see a state where
                // some values are copied and others are not yet copied.
                this.Name = sourceModelDefinitionResource.Name;
                this.Namespace = sourceModelDefinitionResource.Namespace;
                this.PersistencePathDetails = sourceModelDefinitionResource.PersistencePathDetails;
                this.NameChangePersistencePathDetailsDco = sourceModelDefinitionResource.NameChangePersistencePathDetailsDco;
                this.Owner = sourceModelDefinitionResource.Owner;
                this.RequiresNameChange = sourceModelDefinitionResource.RequiresNameChange;
                // The source must be a TModelResourceType. Otherwise the cast below throws
                // InvalidCastException after the common values have already been overwritten.
                this.RequiresSave = sourceModelDefinitionResource.RequiresSave;

                // let each subclass handle the specific update
                this.PerformModelSpecificUpdateFrom((TModelResourceType)sourceModelDefinitionResource, operatingContext);

                // verify the model definition is not in refactoring session
                if (!isModelDefinitionInsideRefactoringSession)
                {
                    // change the is immutable back to true
                    this.IsImmutable = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Performs the model specific update.
        /// </summary>
        /// <param name="sourceModelDefinitionResource">The source model definition resource.</param>
        /// <param name="operatingContext">The operating context.</param>
        protected abstract void PerformModelSpecificUpdateFrom(TModelResourceType sourceModelDefinitionResource, IOperatingContext operatingContext);

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                // The handler is copied to a local so that a concurrent remove between the null
                // check and the call cannot cause a null invocation.
                var handler = this.propertyChangedEventHandler;
                handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception exception)
            {
                // An exception thrown by a subscriber is logged and rethrown into the setter that
                // raised the event.
                ExceptionLogger.LogException(exception, "handling property [{0}] change", propertyName);
                throw;
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual object Clone()
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "cloning model definition resource.");
                throw;
            }
        }
    }
}
