/*
 * Serves as the base for view element containers, pairing a model definition with an inner entity
 * definition, container properties and a group name. The inner entity definition supplies the
 * entity and process properties. Subclasses provide dependency lookups, diagram nodes and resource
 * references through the abstract members, and the helpers here build on them, as
 * RetrieveFieldProperties does by walking every diagram node. Setters skip unchanged values and
 * raise property-change notifications, and the container-properties and group-name setters also
 * pass IsImmutable to Guard.State before assigning.
 */
namespace MiriRa.View
{
    using Renravel.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Renravel.Common.Identifiers;
    using ap = MiriRa.ViewElementPropertyNames;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Entity;
    using Project;
    using TypeDefinition;

    /// <summary>
    /// Abstraction that represents the pairing of an entity definition with its properties as well
    /// as its various view component definitions.
    /// </summary>
    public abstract class ViewElementContainerDefinition<TModelType> : ModelDefinition<TModelType>, IViewElementContainerDefinition, IPropertiesProviderModelDefinition
        where TModelType : IViewElementContainerDefinition
    {
        /// <summary>
        /// The name of the group of element packs.
        /// </summary>
        private string groupName;

        /// <summary>
        /// Represents the view element container properties.
        /// </summary>
        private IViewElementContainerDefinitionPropertyProvider<TModelType> viewElementContainerProperties;

        /// <summary>
        /// The inner definition that houses this refrerence's entity properties.
        /// </summary>
        private IEntityDefinition innerEntityDefinition;

        /// <summary>
        /// Subclasses decide what counts as a dependency; RetrieveFieldProperties relies on
        /// RetrieveAllDiagramNodes, and ResourceReferences relies on
        /// RetrieveViewElementResourceReferences.
        /// </summary>
        public abstract IEnumerable<IModelDefinition> RetrieveDependencies();
        public abstract IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents);
        public abstract HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies();
        public abstract HashSet<IViewElementDefinition> RetrieveViewElementDependencies();
        public abstract void RemoveDependency(IModelDefinition dependency);
        public abstract IViewElementContainerDefinition CreatePreviewWrapper(MiriRa.BoundedContext.IOperatingContext operatingContext);
        public abstract IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes();
        protected abstract ViewElementResourceReferenceCollection RetrieveViewElementResourceReferences();

        /// <summary>
        /// Restated without change, so the value is the base model definition's.
        /// </summary>
        public override bool IsImmutable => base.IsImmutable;

        /// <summary>
        /// Gets or sets the view element container properties.
        /// </summary>
        public IViewElementContainerDefinitionPropertyProvider<TModelType> ViewElementContainerProperties
        {
            // The getter is protected, so outside code can assign the container properties but
            // cannot read them back through this member.
            protected get
            {
                return this.viewElementContainerProperties;
            }

            set
            {
                // An equal value returns early, so no change notification is raised and the
                // immutability guard is not reached.
                if (Equals(this.ViewElementContainerProperties, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, "Cannot modify immutable object");

                this.viewElementContainerProperties = value;
                this.OnPropertyChanged(ap.ViewElementContainerProperties);
            }
        }

        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        public string GroupName
        {
            get
            {
                return this.groupName;
            }

            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change.
                if (string.Equals(this.groupName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(this.IsImmutable, "Cannot modify immutable object");

                this.groupName = value;
                this.OnPropertyChanged(ap.GroupName);
            }
        }

        /// <summary>
        /// Reports false for every definition of this type.
        /// </summary>
        public bool IsPreview => false;

        /// <summary>
        /// Recomputed by the subclass on each access rather than cached.
        /// </summary>
        public ViewElementResourceReferenceCollection ResourceReferences => this.RetrieveViewElementResourceReferences();

        /// <summary>
        /// Both property collections are read through the inner entity definition, which is why its
        /// setter also raises changes for Properties and ProcessProperties.
        /// </summary>
        public EntityDefinitionPropertyCollection Properties => this.InnerEntityDefinition.Properties;

        public ProcessPropertyCollection ProcessProperties => this.InnerEntityDefinition.ProcessProperties;

        public NamespaceInfo PropertyNamespace
        {
            get
            {
                // The identifier is the name, prefixed by the namespace extension and a dot when
                // one is set: extension Sales and name Orders give Sales.Orders, and with no
                // extension it is just Orders. A new NamespaceInfo is built on each access.
                string propertyNamespaceIdentifier = this.Name;

                if (this.Namespace.NamespaceExtension.IsNotEmpty())
                {
                    propertyNamespaceIdentifier = this.Namespace.NamespaceExtension + "." + this.Name;
                }

                return new NamespaceInfo(propertyNamespaceIdentifier, this.LibraryDefinition, this.ModelType);
            }
        }

        /// <summary>
        /// Gets or sets a backing property for the inner entity definition.
        /// </summary>
        protected IEntityDefinition InnerEntityDefinition
        {
            get
            {
                return this.innerEntityDefinition;
            }
            
            set
            {
                if (Equals(this.innerEntityDefinition, value))
                {
                    return;
                }

                // Properties and ProcessProperties derive from this value, so changes are raised
                // for both as well as for the inner definition itself.
                this.innerEntityDefinition = value;

                this.OnPropertyChanged(ap.Properties);
                this.OnPropertyChanged(ap.ProcessProperties);
                this.OnPropertyChanged(ap.InnerEntityDefinition);
            }
        }

        protected ViewElementContainerDefinition(string name, Identifier identifier, IEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
            : base(name, identifier, libraryDco, namespaceInfo)
        {
            // Assigning through the property instead of the field raises the three change
            // notifications during construction whenever a non-null definition is supplied.
            this.InnerEntityDefinition = innerEntityDefinition;
        }

        /// <summary>
        /// Creates an instance of the view defintion as an environment type.
        /// </summary>
        public TypeDefinitionInstance CreateInstance()
        {
            try
            {
                // The type definition is looked up by this definition's Id; failures are logged
                // with this definition and rethrown.
                return TypeDefinitionService.Current.FindById(this.Id).CreateInstance();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating an instance of [{0}]", this);

                throw;
            }
        }

        /// <summary>
        /// Retrieves all field properties.
        /// </summary>
        public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
        {
            // This is an iterator: nothing runs until the result is enumerated, and each
            // enumeration reads the diagram nodes again. Only ViewElementDiagramNode nodes are
            // considered, and each yields one map per entry in its display-field lookup.
            foreach (ViewElementDiagramNode node in this.RetrieveAllDiagramNodes().OfType<ViewElementDiagramNode>())
            {
                foreach (var kvp in node.GetDisplayFieldPropertyValueLookup())
                {
                    ViewElementDisplayField field = kvp.Key;
                    FieldPropertyValueCollection fieldPropertyValues = kvp.Value;

                    yield return new ViewElementDiagramNodeFieldPropertyMap(node, field, fieldPropertyValues);
                }
            }
        }
    }
}
