namespace MiriRa.ExternalService
{
    using System;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.DataTransfer;
    using MiriRa.TypeDefinition;

    /// <summary>Represents a external reference definition.</summary>
    public class ExternalReferenceDefinition : ModelDefinition<IExternalReferenceDefinition>, IExternalReferenceDefinition
    {
        #region Fields
        /// <summary>Fields that back the properties.</summary>
        private ExternalReferenceDependencyCollection _dependencies;

        /// <summary>Fields that back the properties.</summary>
        private IExternalReferenceDefinitionXmlSerializer _serializer;
        
        /// <summary>Fields that back the properties.</summary>
        private IExternalReferenceResource _reference;
        #endregion

        /// <summary>Gets the type of the model.</summary>
        public override ModelType ModelType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return ModelType.ExternalReference; }
        }

        /// <summary>Gets a value indicating whether this instance is immutable.</summary>
        public override bool IsImmutable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return base.IsImmutable; }
        }

        /// <summary>Gets an object that represents the class-wide namespace for non-standard references of this type.</summary>
        public string NonStandardReferenceName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // A new namespace is built on each read. The result changes with Name, because
                // Name is qualified under the ExternalReference namespace.
                NamespaceInfo nonStandardReferenceNamespace = new NamespaceInfo(@"ExternalReference", ModelType.ExternalReference);
                return nonStandardReferenceNamespace.QualifyName(Name);
            }
        }

        /// <summary>Gets an object that represents the class-wide namespace for property types of this model type.</summary>
        public NamespaceInfo PropertyNamespace
        {
            // A new namespace object is returned on each read, keyed by Id, so two reads are equal
            // only by value.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return new DynamicModelQualifiedNamespaceInfo(Id); }
        }

        /// <summary>Gets the Dependencies.</summary>
        public ExternalReferenceDependencyCollection Dependencies
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _dependencies; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                // The equality check comes before the immutability guard, so setting the same
                // value on an immutable instance does nothing and does not throw.
                if (Equals(_dependencies, value))
                {
                    return;
                }

                // The guard runs before the field changes, so a rejected write leaves the old
                // collection and raises no change notification.
                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _dependencies = value;
                OnPropertyChanged(m => m.Dependencies);
            }
        }

        /// <summary>Gets or sets the external reference.</summary>
        public IExternalReferenceResource Reference
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _reference; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The equality check comes before the guard, so assigning the current reference
                // never throws and never raises a change notification.
                if (Equals(_reference, value))
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable object.");
                _reference = value;
                OnPropertyChanged(m => m.Reference);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IExternalReferenceDefinitionXmlSerializer GetExternalReferenceDefinitionXmlSerializer()
        {
            // The serializer is resolved from the service factory on first use and cached on the
            // instance. Clone calls this twice but gets the same object.
            return _serializer ?? (_serializer = ServiceFactory.Current.Create<IExternalReferenceDefinitionXmlSerializer>());
        }

        /// <summary>Initializes a new instance of the <see cref="ExternalReferenceDefinition"/> class with associated identifier, data carrier and namespace information.</summary>
        /// <param name="name">Name to give the external reference definition.</param>
        /// <param name="identifier">Identifier to use for the external reference definition.</param>
        /// <param name="libraryDco">Library that will contain the external reference definition.</param>
        /// <param name="namespaceInfo">Namespace information associated with this definition.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
            : base(name, identifier, libraryDco, namespaceInfo)
        {
            // Initialize the field-backed properties that have no default value.
            Dependencies = new ExternalReferenceDependencyCollection(this);
        }

        /// <summary>Creates a copy of the instance.</summary>
        /// <remarks>The result is a mutable copy of the current instance, so an editor can change it.</remarks>
        /// <returns>Copy of the instance.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                // Take advantage of the custom XmlSerializer that leverages the custom XmlReader/Writer.
                var clone = (ExternalReferenceDefinition)GetExternalReferenceDefinitionXmlSerializer().Deserialize(GetExternalReferenceDefinitionXmlSerializer().Serialize(this), LibraryDefinition.LibraryDco);

                // Deserializing may produce an immutable instance, so the clone is made mutable
                // here so that callers can still edit it.
                clone.SetImmutability(false);

                // The clone is marked as a copy before it is handed back, so code holding it can
                // tell it apart from the stored definition.
                clone.IsClone = true;
                return clone;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of external reference [{0}]", this);
                throw;
            }
        }

        /// <summary>Creates a type definition adapter based on the instance of the service definition.</summary>
        /// <remarks>Type definition adapters are used in referencing such as resolving properties to be added to the search index.</remarks>
        /// <returns>Instance of the type definition adapter associated with the definition instance.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            // The null return is intended. Callers must handle a missing adapter for this model
            // type, because there are no properties to index.
            try
            {
                // External reference doesn't have properties associated with it directly.
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition");
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // The text includes the model type, name and id, and it is what appears in the clone
            // failure log message.
            return $"ModelType: {ModelType}, Name: {Name}, Id: {Id}";
        }

        /// <summary>Updates the current instance using the data found in the source definition.</summary>
        /// <remarks>We know that the source will be the same as the target (use of generic type parameters).</remarks>
        /// <param name="sourceModelDefinition">Model definition to pull updated information from.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(IExternalReferenceDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // The reference is copied first, through the property setter, so an immutable target
            // fails before its dependencies are cleared.
            Reference = sourceModelDefinition.Reference;

            // The list is cleared, not merged, so dependencies that the source no longer has are
            // dropped and none are left over as duplicates.
            Dependencies.Clear();

            foreach (var sourceDependency in sourceModelDefinition.Dependencies)
            {
                // Each dependency is copied with this instance as its owner, not added directly,
                // so the source keeps its own entries and no entry ends up in two collections.
                Dependencies.Add(sourceDependency.CopyTo(this));
            }
        }
    }
}
