/*
 * Wraps an existing view definition so it can be shown as a preview. Almost every property and
 * method forwards to the wrapped definition, reading and writing its state directly, while the
 * wrapper itself reports IsPreview as true and ComponentType as ViewDefinition. Forwarded methods
 * log failures with context and rethrow the original exception. Instance creation goes through a
 * TransientViewTypeDefinitionAdapter built around the wrapper, not the inner definition. Cloning,
 * updating, creating a type-definition adapter and wrapping a preview again all throw instead.
 */
namespace MiriRa.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Common;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Dal.Interface.DataCarrier;
    using Entity;
    using Localization;
    using Renravel.Common.Identifiers;
    using TypeDefinition;
    using Project;
    using Taxonomy;
    using BoundedContext;

    /// <summary>Describes a preview view definition.</summary>
    public class PreviewViewDefinition
        : IdentifierProvider
        , IViewDefinition
        , System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>Constructor for preview view definition.</summary>
        /// <param name="viewDefinition">The transient view definition this preview delegates to.</param>
        /// <param name="operatingContext">The operating context.</param>
        public PreviewViewDefinition(IViewDefinition viewDefinition, IOperatingContext operatingContext = null)
            : base(viewDefinition.Id)
        {
            // The context may be null because the parameter defaults to null. The identifier has
            // already been taken from the wrapped definition by the base constructor, which
            // dereferences viewDefinition before these assignments run.
            this.operatingContext = operatingContext;
            // The wrapped definition is held by reference, so every setter on this wrapper changes
            // the wrapped definition itself; the preview keeps no state of its own beyond these
            // two fields.
            this.viewDefinition = viewDefinition;
        }

        #endregion

        #region Implementation of INamespaceProvider

        /// <inheritdoc />
        public string Name { get => this.viewDefinition.Name; set => this.viewDefinition.Name = value; }

        /// <inheritdoc />
        public string DisplayName => this.viewDefinition.DisplayName;

        /// <inheritdoc />
        public NamespaceInfo Namespace { get => this.viewDefinition.Namespace; set => this.viewDefinition.Namespace = value; }

        /// <inheritdoc />
        public NamespaceInfo PropertyNamespace => this.viewDefinition.PropertyNamespace;

        /// <inheritdoc />
        public string LocalizedQualifiedName => this.viewDefinition.LocalizedQualifiedName;

        /// <inheritdoc />
        public string QualifiedName => this.viewDefinition.QualifiedName;

        /// <inheritdoc />
        public bool IsClone { get => this.viewDefinition.IsClone; set => this.viewDefinition.IsClone = value; }

        /// <inheritdoc />
        public bool IsImmutable { get => this.viewDefinition.IsImmutable; set => this.viewDefinition.IsImmutable = value; }

        /// <inheritdoc />
        public Tag Category => this.viewDefinition.Category;

        /// <inheritdoc />
        public string Description { get => this.viewDefinition.Description; set => this.viewDefinition.Description = value; }

        /// <inheritdoc />
        public ComponentType ComponentType => ComponentType.ViewDefinition;

        /// <inheritdoc />
        public ILibraryDefinition LibraryDefinition => this.viewDefinition.LibraryDefinition;

        /// <inheritdoc />
        public ModelType ModelType => this.viewDefinition.ModelType;

        /// <inheritdoc />
        public PersistencePathDetailsDco PersistencePathDetails => this.viewDefinition.PersistencePathDetails;

        /// <inheritdoc />
        public bool HasMissingDependency => this.viewDefinition.HasMissingDependency;

        /// <inheritdoc />
        public bool IsMissingModel => this.viewDefinition.IsMissingModel;

        /// <inheritdoc />
        public bool IsTestModel => this.viewDefinition.IsTestModel;

        /// <inheritdoc />
        public TagCollection Tags { get => this.viewDefinition.Tags; set => this.viewDefinition.Tags = value; }

        /// <inheritdoc />
        public EntityDefinitionPropertyCollection Properties => this.viewDefinition.Properties;

        /// <inheritdoc />
        public ProcessPropertyCollection ProcessProperties => this.viewDefinition.ProcessProperties;

        /// <inheritdoc />
        public string GroupName { get => this.viewDefinition.GroupName; set => this.viewDefinition.GroupName = value; }

        /// <summary>Gets a value indicating whether this instance is a preview.</summary>
        /// <value><c>true</c> if this instance is a preview; otherwise, <c>false</c>.</value>
        public bool IsPreview => true;

        /// <inheritdoc />
        public ViewDefinitionProperties ViewDefinitionProperties
        {
            // Reads come straight from the wrapped definition, so changes made to it elsewhere
            // show up in the preview at once.
            get => this.viewDefinition.ViewDefinitionProperties;
            // Assigning here replaces the properties on the wrapped definition, not on a copy, so
            // the change remains on that definition after the preview is gone.
            set => this.viewDefinition.ViewDefinitionProperties = value;
        }

        /// <inheritdoc />
        public ViewElementResourceReferenceCollection ResourceReferences => this.viewDefinition.ResourceReferences;

        /// <inheritdoc />
        public ReadOnlyCollection<ViewDefinitionRegion> ViewDefinitionRegions => this.viewDefinition.ViewDefinitionRegions;

        /// <inheritdoc />
        public string ViewUrl => this.viewDefinition.ViewUrl;

        /// <inheritdoc />
        public string GetQualifiedName(ViewDiagramNode node)
        {
            // Each forwarding method below follows the same pattern: it calls the wrapped
            // definition and, on failure, logs a message naming the operation (sometimes including
            // this wrapper), then uses a bare throw so the original stack trace is kept.
            try
            {
                return this.viewDefinition.GetQualifiedName(node);
            }
            catch (Exception exception)
            {
                exception.LogException("getting region for node [{0}] in view [{1}]", node, this);
                throw;
            }
        }

        /// <inheritdoc />
        public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
        {
            try
            {
                return this.viewDefinition.RetrieveViewElementPackDependencies();
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving view element pack dependencies");
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
        {
            try
            {
                return this.viewDefinition.RetrieveFieldProperties();
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving field properties");
                throw;
            }
        }

        /// <inheritdoc />
        public HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
        {
            try
            {
                return this.viewDefinition.RetrieveViewElementDependencies();
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving view element dependencies");
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
        {
            try
            {
                return this.viewDefinition.RetrieveAllDiagramNodes();
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving all diagram nodes for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                // Moving to another library happens on the wrapped definition, so the change
                // outlives the preview.
                this.viewDefinition.UpdateLibrary(targetLibraryDefinition);
            }
            catch (Exception exception)
            {
                exception.LogException("updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        /// <inheritdoc />
        public TypeDefinitionInstance CreateInstance()
        {
            try
            {
                // The adapter is built around this wrapper rather than the wrapped definition, so
                // any member the adapter reads through it, such as IsPreview, gets the preview's
                // answer. The stored context, possibly null, is passed on unchanged.
                return new TransientViewTypeDefinitionAdapter(this, this.operatingContext).CreateInstance();
            }
            catch (Exception exception)
            {
                exception.LogException("creating an instance of [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
        {
            try
            {
                // The exception is thrown inside the try so the catch below logs it with this
                // wrapper's name before it propagates. Callers always receive an
                // InvalidOperationException, so a preview cannot be nested inside another preview.
                throw new InvalidOperationException("Cannot create a preview wrapper of a preview.");
            }
            catch (Exception exception)
            {
                exception.LogException("creating preview wrapper for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public void RemoveDependency(IModelDefinition dependency)
        {
            try
            {
                // Removing a dependency also changes the wrapped definition directly.
                this.viewDefinition.RemoveDependency(dependency);
            }
            catch (Exception exception)
            {
                exception.LogException("removing dependency [{0}] from [{1}]", dependency, this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                return this.viewDefinition.RetrieveDependencies();
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving dependencies for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
        {
            try
            {
                return this.viewDefinition.RetrieveFieldValueProviders(includeElementPackContents);
            }
            catch (Exception exception)
            {
                exception.LogException("retrieving field value providers for [{0}]", this);
                throw;
            }
        }

        #endregion

        #region Implementation of ICloneable

        /// <inheritdoc />
        public object Clone()
        {
            // Cloning is not forwarded to the wrapped definition; any call throws
            // NotSupportedException without logging, unlike the forwarding methods above.
            throw new NotSupportedException();
        }

        #region Implementation of INotifyPropertyChanged

        /// <inheritdoc />
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Implementation of IViewDefinition
        /// <inheritdoc />
        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            // Creating a type-definition adapter is likewise refused here; instance creation goes
            // through CreateInstance, which builds its own adapter.
            throw new NotSupportedException();
        }
        #endregion

        /// <inheritdoc />
        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Updating from another model is refused, so the only ways to change the wrapped
            // definition through the preview are the forwarding setters, UpdateLibrary and
            // RemoveDependency.
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Used only by CreateInstance; the other members that take a context use their own
        /// parameter instead.
        /// </summary>
        private readonly IOperatingContext operatingContext;
        /// <summary>
        /// This is the target of all forwarding. It is set once in the constructor and never
        /// replaced, so the preview stays bound to the same definition for its whole lifetime.
        /// </summary>
        private readonly IViewDefinition viewDefinition;
    }
}
