/*
 * Defines a view element pack whose content lives in a diagram model that is created on first
 * read, and most queries (nodes, dependencies, field value providers, pack dependencies) are
 * answered by delegating to that model. Public operations wrap their work in a try block that logs
 * the exception with context and rethrows it unchanged. Cloning round-trips the definition through
 * an XML serializer resolved from the service factory, while updating from another definition
 * copies its group name, properties, diagram and managed properties into this instance. Extensions
 * are built by wrapping the inner entity definition in an extended entity definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.Common.Utility;

using PropertyChanged;

namespace MiriRa.View
{
    /// <inheritdoc cref="IViewElementPackDefinition" />
    public class ViewElementPackDefinition : ViewElementContainerDefinition<IViewElementPackDefinition>,
        IViewElementPackDefinition
    {
        private ViewDiagramModel viewDiagramModel;

        /// <summary>
        /// Resolved through the service factory on every access, so Clone performs two separate
        /// Create calls, one for serializing and one for deserializing.
        /// </summary>
        private IViewElementPackDefinitionXmlSerializer ViewElementPackDefinitionXmlSerializer =>
            ServiceFactory.Current.Create<IViewElementPackDefinitionXmlSerializer>();

        /// <inheritdoc />
        public virtual ViewDiagramModel ViewDiagramModel
        {
            // Lazily creates an empty model tied to this definition, so assigning null through the
            // setter makes the next read create a fresh empty model instead of returning null.
            get { return viewDiagramModel ?? (viewDiagramModel = new ViewDiagramModel(this, "ElementPack")); }
            set
            {
                // An equal value returns before the guard and the change notification, so
                // re-assigning the current model raises no event.
                if (Equals(viewDiagramModel, value)) return;

                Guard.State(IsImmutable, "Cannot modify immutable object");

                viewDiagramModel = value;
                OnPropertyChanged(nameof(ViewDiagramModel));
            }
        }

        /// <inheritdoc />
        public override ModelType ModelType => ModelType.ViewElementPack;

        ///<inheritdoc />
        public ViewElementPackDefinitionProperties ViewElementPackDefinitionProperties
        {
            // The constructor stores a ViewElementPackDefinitionProperties instance in the base
            // property, and this cast depends on the base property still holding that type.
            get { return (ViewElementPackDefinitionProperties) ViewElementContainerProperties; }
            set
            {
                // Same pattern as the diagram model setter: an equal value is a no-op, otherwise
                // the guard runs, then the base property is replaced and the change is announced
                // under this property's name.
                if (Equals(ViewElementPackDefinitionProperties, value)) return;

                Guard.State(IsImmutable, "Cannot modify immutable object");

                ViewElementContainerProperties = value;
                OnPropertyChanged(nameof(ViewElementPackDefinitionProperties));
            }
        }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The display name of the definition</param>
        /// <param name="identifier">The business identifier for the definition</param>
        /// <param name="innerEntityDefinition">The inner entity definition</param>
        /// <param name="libraryDco">The library containing the definition.</param>
        /// <param name="namespaceInfo">Namespace information about the definition.</param>
        public ViewElementPackDefinition(string name, Identifier identifier,
            IEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
            : base(name, identifier, innerEntityDefinition, libraryDco, namespaceInfo)
        {
            // Replaces the container properties with the pack-specific type, which the
            // ViewElementPackDefinitionProperties getter casts back to.
            ViewElementContainerProperties = new ViewElementPackDefinitionProperties();
        }

        #endregion

        /// <inheritdoc />
        public override IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
        {
            try
            {
                return new PreviewViewElementPackDefinition(this, operatingContext);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "creating a preview wrapper for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public IExtendedViewElementPackDefinition CreateExtension(Identifier identifier, LibraryDco libraryDco,
            NamespaceInfo namespaceInfo)
        {
            try
            {
                // Uses this definition's own Name as the extension name.
                return CreateExtension(Name, identifier, libraryDco, namespaceInfo);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "creating an extension for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public IExtendedViewElementPackDefinition CreateExtension(string extensionName, Identifier identifier,
            LibraryDco libraryDco, NamespaceInfo namespaceInfo)
        {
            try
            {
                // The new entity definition wraps this pack's inner entity definition and takes
                // the namespace supplied by the caller.
                var entityDefinition = new ExtendedViewEntityDefinition(identifier, InnerEntityDefinition, libraryDco)
                {
                    Namespace = namespaceInfo
                };

                // Passes this definition's Id along with the new identifier, so the extension is
                // created with a reference to the pack it extends.
                return new ExtendedViewElementPackDefinition(extensionName, identifier, Id, entityDefinition, libraryDco,
                    namespaceInfo);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "creating an extension for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
        {
            try
            {
                // Returns the model's own node collection rather than a copy; reading it may first
                // create an empty diagram model.
                return ViewDiagramModel.ViewDiagramNodes;
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving all diagram nodes for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
        {
            try
            {
                return ViewDiagramModel.RetrieveViewElementPackDependencies();
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving element pack dependencies");
                throw;
            }
        }

        /// <inheritdoc />
        public override void RemoveDependency(IModelDefinition dependency)
        {
            try
            {
                // Only nodes implementing IViewElementFieldValueProvider are asked to drop the
                // dependency, and any other node is skipped.
                foreach (var viewDiagramNode in ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>())
                {
                    viewDiagramNode.RemoveDependency(dependency);
                }
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "removing dependency [{0}] from [{1}]", dependency, this);
                throw;
            }
        }

        /// <inheritdoc />
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return new ViewElementPackTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                // A set removes duplicates: if two nodes both depend on the same definition, it
                // appears once in the result.
                var results = new HashSet<IModelDefinition>();

                foreach (var viewFieldModelDefinitionProvider in
                    ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>())
                {
                    results.AddRange(viewFieldModelDefinitionProvider.RetrieveDependencies());
                }

                return results;
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving dependencies for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
        {
            try
            {
                var results = new HashSet<IViewElementDefinition>();

                // The generic element pack view element and everything it depends on are always
                // included, before anything contributed by the diagram nodes.
                var elementPackViewElementDefinition = ViewElementDefinitionService.Current.ElementPackViewElementDefinition;
                results.Add(elementPackViewElementDefinition);
                var dependencies = ViewElementDefinitionService.Current.RetrieveDependencies(elementPackViewElementDefinition);
                // The service may return null for the dependencies, which is skipped here instead
                // of being passed to AddRange.
                if (dependencies != null) results.AddRange(dependencies);

                // Diagram dependencies are merged into the same set, so an element already added
                // from the service is not repeated.
                results.AddRange(ViewDiagramModel.RetrieveViewElementDependencies());
                
                return results;
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving a collection of view element dependencies.");
                throw;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
        {
            try
            {
                // The flag is passed through unchanged, and the diagram model decides whether
                // contents of nested element packs are included.
                return ViewDiagramModel.RetrieveFieldValueProviders(includeElementPackContents);
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving value providers contained in [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            try
            {
                // Copies by serializing this definition and deserializing the result, giving the
                // deserializer every element pack definition in the global context keyed by Id so
                // references resolve to existing definitions; ToDictionary throws if two of them
                // share an Id.
                var clonedElementPack =
                    (ViewElementPackDefinition) ViewElementPackDefinitionXmlSerializer.Deserialize(
                        ViewElementPackDefinitionXmlSerializer.Serialize(this), 
                        ViewElementPackDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current).ToDictionary(def => def.Id), 
                        LibraryDefinition.LibraryDco);

                // The deserialized copy is made mutable and flagged as a clone before it is
                // returned, so callers can edit it.
                clonedElementPack.SetImmutability(false);
                clonedElementPack.IsClone = true;
                return clonedElementPack;
            }
            catch (System.Exception e)
            {
                ExceptionLogger.LogException(e, "cloning [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        protected override void PerformModelSpecificUpdateFrom(IViewElementPackDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            GroupName = sourceModelDefinition.GroupName;
            // Casts the source to the concrete class, so a source of any other
            // IViewElementPackDefinition implementation throws InvalidCastException; the
            // properties are cloned rather than shared with the source.
            ViewElementContainerProperties =
                (ViewElementPackDefinitionProperties) ((ViewElementPackDefinition) sourceModelDefinition).ViewElementPackDefinitionProperties
                .Clone();
            // Assigning through the property runs the equality check, the guard and the change
            // notification, and the cloned diagram keeps later edits to the source from reaching
            // this definition.
            ViewDiagramModel = sourceModelDefinition.ViewDiagramModel.Clone();

            // Existing managed properties are cleared first, so the result matches the source
            // instead of merging with it; each source property is copied onto this definition
            // before it is added.
            Properties.RemoveManagedProperties();
            foreach (var prop in sourceModelDefinition.Properties.ManagedProperties)
            {
                Properties.AddManagedProperty(prop.CopyTo(this));
            }
        }

        /// <inheritdoc />
        protected override ViewElementResourceReferenceCollection RetrieveViewElementResourceReferences()
        {
            // Collects resources from the same elements that RetrieveViewElementDependencies
            // returns, including the generic element pack element and its dependencies.
            var viewElementDependencies = RetrieveViewElementDependencies();
            var result = new ViewElementResourceReferenceCollection();

            foreach (var viewElement in viewElementDependencies)
            {
                // Elements whose ReferencedResources is null contribute nothing and are skipped
                // instead of failing the loop.
                if (viewElement.ReferencedResources != null)
                {
                    foreach (var resourceReference in viewElement.ReferencedResources)
                    {
                        result.Add(resourceReference);
                    }
                }
            }

            return result;
        }
    }
}
