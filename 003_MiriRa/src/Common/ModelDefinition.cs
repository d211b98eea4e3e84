using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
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
using MiriRa.Refactoring;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.Common
{
    /// <summary>
    /// A model definition class from which all model definitions can inherit.
    /// </summary>
    [CannotApplyEqualityOperator]
    public abstract class ModelDefinition<TModelType> : IdentifierProvider, IModelDefinition
        where TModelType : IModelDefinition
    {
        #region Abstract Members
        /// <summary>
        /// Gets the model type of the model definition class.
        /// </summary>
        /// <value>
        /// A <see cref="ModelType" /> specifying the model type.
        /// </value>
        public abstract ModelType ModelType { get; }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns>
        /// Cloned object instance.
        /// </returns>
        public abstract object Clone();

        /// <summary>
        /// Creates the type definition adapter.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// A type definition adapter for the type definition object
        /// </returns>
        public abstract TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext);

        /// <summary>
        /// Updates the model specific properties from the given source model definition.
        /// </summary>
        /// <param name="sourceModelDefinition">The source model definition.</param>
        /// <param name="operatingContext">The operating context to use.</param>
        protected abstract void PerformModelSpecificUpdateFrom(TModelType sourceModelDefinition, IOperatingContext operatingContext);
        #endregion

        private string _description;
        private bool _isClone;
        private bool _isImmutable;
        private string _name;
        private NamespaceInfo _namespace;
        private TagCollection _tags;
        private PropertyChangedEventHandler _propertyChanged;
        private ILibraryDefinition _libraryDefinition;

        /// <summary>
        /// Gets a value indicating whether this instance has missing dependency.
        /// </summary>
        /// <remarks>We need to check for dependency. This happens only on IsMissing and Missing Library
        /// As for now, we just check against IsMissingModel, because the other is not implemented.</remarks>
        /// <value>
        ///   <c>true</c> if this instance has missing dependency; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasMissingDependency
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The dependency check currently depends only on whether this definition is a
                // missing model.
                return IsMissingModel;
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                PropertyChangedEventHandler oldHandler;
                var handler = _propertyChanged;
                do
                {
                    oldHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    // The compare-exchange loop adds the handler without a lock. If another thread
                    // swapped in a different delegate since it was read, the returned value
                    // differs from oldHandler, and the combine is retried against the newer list
                    // so no subscriber is lost.
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _propertyChanged, newHandler, oldHandler);
                } while ((object)handler != (object)oldHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                PropertyChangedEventHandler oldHandler;
                var handler = _propertyChanged;
                do
                {
                    oldHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    // This is the same lock-free retry as in add. Delegate.Remove returns the list
                    // unchanged when the handler was never added, so removing an unknown handler
                    // is a harmless no-op.
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _propertyChanged, newHandler, oldHandler);
                } while ((object)handler != (object)oldHandler);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the model definition is a missing model definition.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> if the model definition is a missing model definition; otherwise, a value of <c>false</c>.
        /// </value>
        /// <remarks>
        /// A missing model is a model d such that an actual model has been deleted or an undiscovered model library.
        /// If that is the case, a model definition will be created wrapping the actual model data; however, its <see cref="IsMissingModel"/> will be true.
        /// Thus, we can put them in place for the user, but indicate to them that they shouldn't expect a real model within this model currently.
        /// That way, they can provide a default definition/data, or try to resolve by searching for the missing model. 
        /// </remarks>
        public virtual bool IsMissingModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this model definition is a test model definition.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> if the model definition is a test model definition; otherwise, a value of <c>false</c>.
        /// </value>
        public virtual bool IsTestModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the description of the model definition.
        /// </summary>
        /// <value>
        /// The description of the model definition as a <see cref="string"/>.
        /// </value>
        public virtual string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _description;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Equal values return early above, so assigning the current description to an
                // immutable model does not throw. Only a real change is refused.
                Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + ToString());
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        /// <summary>
        /// Gets the fully qualified and localized name of the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> containing the localized fully qualified name of the model definition.
        /// </value>
        /// <remarks>
        /// The localized fully qualified name of the model definition is the combination of the namespace
        /// (translation resource) and the local name of the model definition.  Both are localized using the
        /// correct language resource files.
        /// </remarks>
        public virtual string LocalizedQualifiedName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Namespace == null)
                {
                    return Name;
                }

                // An empty or null name yields an empty qualified name rather than a bare
                // namespace prefix. Without a namespace, the name is returned as is, including
                // null.
                return Name.IsNotEmpty() ? Namespace.QualifyName(Name, true) : string.Empty;
            }
        }

        /// <summary>
        /// Gets the fully qualified name of the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="string" /> containing the fully qualified name of the model definition.
        /// </value>
        /// <remarks>
        /// The fully qualified name of the model definition is the combination of the namespace and the name of the model definition.
        /// </remarks>
        public virtual string QualifiedName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Namespace == null)
                {
                    return Name;
                }

                // This works the same way as LocalizedQualifiedName but without localization. For
                // example, a namespace qualifying "Order" gives the namespace-prefixed name, while
                // an empty name gives string.Empty.
                return Name.IsNotEmpty() ? Namespace.QualifyName(Name) : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the tags associated with the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="TagCollection"/> containing the tags associated with the model definition.
        /// </value>
        public virtual TagCollection Tags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _tags;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Equals compares by reference unless TagCollection overrides it, and null equals
                // null. Assigning the same collection instance is a no-op even when immutable.
                if (Equals(_tags, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + ToString());
                _tags = value;
                // Category is computed from the tags, so its listeners are notified before the
                // Tags notification itself.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Category)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Tags)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the model definition is immutable.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> if the model definition is immutable; otherwise a value of <c>false</c>.
        /// </value>
        /// <remarks>
        /// Once a model definition is marked immutable, modifications are no longer permitted.  This is especially useful when the model
        /// definition is undergoing serialization.
        /// </remarks>
        public virtual bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isImmutable;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Unlike the other setters, this one has no immutability guard, because it is the
                // switch that freezes and unfreezes the definition.
                if (_isImmutable == value)
                {
                    return;
                }

                _isImmutable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
                // The tag collection is frozen or unfrozen together with the definition, so tags
                // cannot be edited through the collection while the definition is immutable. A
                // null collection is skipped.
                Tags.IfNotNull(tags => tags.IsImmutable = _isImmutable, false);
            }
        }

        /// <summary>
        /// Gets or sets the name of the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="string" /> containing the name of the model definition.
        /// </value>
        /// <remarks>
        /// This is the local name of the model definition.  It is typically not displayed to the user.  In most cases
        /// the <see cref="IModelDefinition.DisplayName" /> property is displayed to the user.
        /// </remarks>
        public virtual string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is ordinal, so a rename that only changes case, for example
                // "order" to "Order", still counts as a change and raises notifications.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + ToString());
                _name = value;
                // LocalizedQualifiedName, QualifiedName and DisplayName are all derived from Name.
                // They are announced before Name itself.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalizedQualifiedName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(QualifiedName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Gets the display name of the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> representing the display name of the model definition.
        /// </value>
        public virtual string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets the namespace of the model definition.
        /// </summary>
        /// <value>
        /// The namespace of the model definition as a <see cref="NamespaceInfo"/>.
        /// </value>
        public virtual NamespaceInfo Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _namespace;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_namespace, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + ToString());
                _namespace = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalizedQualifiedName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(QualifiedName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Namespace)));
            }
        }

        /// <summary>
        /// Gets the category tag of the model definition.
        /// </summary>
        /// <value>
        /// A <see cref="Tag" /> containing the category tag of the model definition.
        /// </value>
        public virtual Tag Category
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This returns the first tag of type Category, or null when there are no tags or
                // none is a category.
                return Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the model definition is a clone of another and not original.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> if the model definition is a clone of another and not original; otherwise a value of <c>false</c>.
        /// </value>
        public virtual bool IsClone
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isClone;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_isClone == value)
                {
                    return;
                }

                // Equal values return early, so setting IsClone to its current value on an
                // immutable model does not throw.
                Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + ToString());
                _isClone = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsClone)));
            }
        }

        /// <summary>
        /// Gets the library definition the underlying model belongs to. Can be null if this instance is not owned by a library definition.
        /// </summary>
        /// <value>The library definition of the model.</value>
        public virtual ILibraryDefinition LibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _libraryDefinition;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // The library can change while the model is immutable, because this setter has no
                // immutability guard. UpdateLibrary relies on that.
                if (Equals(_libraryDefinition, value))
                {
                    return;
                }

                _libraryDefinition = value;
                // PersistencePathDetails is built from LibraryDefinition, so it is announced as
                // changed along with it.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LibraryDefinition)));
            }
        }

        /// <summary>
        /// Gets the persistence path details of the underlying model.
        /// </summary>
        /// <value>The persistence path details.</value>
        public virtual PersistencePathDetailsDco PersistencePathDetails =>
            new PersistencePathDetailsDco(
                ProjectDefinition.Current.ProjectDco,
                LibraryDefinition.LibraryDco,
                ComponentType,
                ModelType,
                Id);

        /// <summary>
        /// Gets the component type of the specified instance.
        /// </summary>
        public ComponentType ComponentType => ComponentType.BusinessModel;

        /// <summary>
        /// A model whose namespace is set later (or that has none, like a change log).
        /// </summary>
        protected ModelDefinition(string name, Identifier identifier, LibraryDco libraryDco)
            : this(name, identifier, libraryDco, null)
        {
        }

        /// <summary>
        /// Constructs a new instance of the model definition class.
        /// </summary>
        /// <param name="name">A <see cref="string" /> containing the name of the model definition.</param>
        /// <param name="identifier">The identifier of the object.</param>
        /// <param name="libraryDco">The library data carrier the model is a part of.</param>
        /// <param name="namespaceInfo">The namespace definition that contains the model.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="identifier" /> or
        /// <paramref name="libraryDco" /> is <c>null</c>.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ModelDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo) : base(identifier)
        {
            // Only identifier and libraryDco are required. Name and namespaceInfo may be null,
            // which the name properties handle.
            Guard.NullArgument(identifier, nameof(identifier));
            Guard.NullArgument(libraryDco, nameof(libraryDco));

            _name = name;
            _namespace = namespaceInfo;
            // Every definition starts with an empty, mutable tag collection, so Tags is non-null
            // unless a caller later assigns null.
            _tags = new TagCollection();

            // The library is wrapped lazily from its data carrier rather than resolved here. The
            // property setter is used, so a PropertyChanged notification is raised, though no
            // listener can be attached yet.
            LibraryDefinition = new LazyLibraryDefinition(libraryDco);
        }

        /// <summary>
        /// Internal method for updating the target library of this model.
        /// </summary>
        /// <param name="targetLibraryDefinition">The new target library.</param>
        /// <remarks>Intended for use by refactoring framework. When used within a session, manages a clone of a model, otherwise may cause inconsistent in-memory model here.</remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                LibraryDefinition = targetLibraryDefinition;
            }
            catch (Exception e)
            {
                // The target library is logged with the failure before the exception is rethrown
                // to the caller.
                ExceptionLogger.LogException(e, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        /// <summary>
        /// Updates the model definition information from the given other model definition.
        /// </summary>
        /// <param name="sourceModelDefinition">The source model definition.</param>
        /// <param name="operatingContext">Optional operating context to use.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.State(
                    IsClone && !RefactoringSession.IsActive,
                    "Cannot update a cloned model outside of refactoring session.");

                // This is captured before IsImmutable is cleared below, so the end of the method
                // knows whether this is a clone being edited inside a refactoring session. Only
                // that case stays editable and skips the in-memory refresh.
                var wasClone = IsClone && RefactoringSession.IsActive;
                // Immutability is lifted first because every base property setter below refuses
                // changes while the definition is immutable.
                IsImmutable = false;

                // The library is set before the name and other properties, so listeners of
                // PersistencePathDetails see the new library by the time the name changes.
                LibraryDefinition = sourceModelDefinition.LibraryDefinition;

                // Update the base properties of the model
                Name = sourceModelDefinition.Name;
                Description = sourceModelDefinition.Description;
                Namespace = sourceModelDefinition.Namespace;
                // The tags are cloned so that this definition and the source never share one
                // collection. Otherwise freezing or editing one would affect the other. If Clone
                // returns something other than a TagCollection, the result is null.
                Tags = sourceModelDefinition.Tags.Clone() as TagCollection;

                // Update model specific properties
                PerformModelSpecificUpdateFrom((TModelType)sourceModelDefinition, operatingContext);

                // Only a definition that is not a session clone is frozen again. A clone keeps
                // being edited by the refactoring session.
                if (!wasClone)
                {
                    IsImmutable = true;
                }

                if (!wasClone)
                {
                    // The registered services are told about the source definition, not this
                    // instance. This happens after the definition is frozen again, so services
                    // observe a consistent, read-only state.
                    UpdateInMemoryModel(sourceModelDefinition, operatingContext);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "updating [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}, Id: {Id}";
        }

        /// <summary>
        /// Method for updating the singletons used within the US.
        /// </summary>
        /// <param name="sourceModelDefinition">The source model to use when updating.</param>
        /// <param name="operatingContext">The operating context to use.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateInMemoryModel(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Each service registered for this model type is notified with the source definition.
            // The type definition service then registers the same source.
            ModelDefinitionServicesUtil.ForModelType(ModelType, service => service.OnModelModified(sourceModelDefinition));

            TypeDefinitionService.Current.RegisterModelType(sourceModelDefinition, operatingContext);
        }

        /// <summary>
        /// Method to raise the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The field is read once, so a concurrent unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            _propertyChanged?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(Expression<Func<TModelType, object>> propertyExpression)
        {
            OnPropertyChanged(PropertyUtil.GetNameFor(propertyExpression));
        }

        /// <summary>
        /// Internally sets the immutability of an object. </summary>
        /// <param name="immutable"> True if the component should be set immutable, otherwise false.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetImmutability(bool immutable)
        {
            // The field is written directly, so unlike the IsImmutable setter this raises no
            // PropertyChanged event and leaves the tag collection's immutability unchanged.
            _isImmutable = immutable;
        }
    }
}
