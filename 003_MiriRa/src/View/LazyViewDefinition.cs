/*
 * Stands in for a view definition known only by its identifier, finding the real definition
 * through ViewDefinitionService.Current.FindById on first use and keeping it for later calls.
 * Every property, event and method then forwards to that resolved object. Most members cast it to
 * a narrower interface first, so the resolved object must implement whichever interface a caller
 * reaches, or an InvalidCastException follows. Each method runs its forwarded call inside a try
 * block that logs the exception with context through ExceptionLogger and rethrows it. Properties
 * forward without logging.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Keeps the property-change weaver from adding notification code to this class, so change
    /// events reach subscribers only from the provider through the forwarding event below.
    /// </summary>
    [PropertyChanged.DoNotNotify]
    public class LazyViewDefinition : IdentifierProvider, IViewDefinition
    {
        /// <summary>
        /// Handlers are attached to the resolved provider and never stored here, so subscribing
        /// already forces the lookup. Add and remove reach the same object because the cached
        /// provider is not replaced once set.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add => ((System.ComponentModel.INotifyPropertyChanged)Provider).PropertyChanged += value;
            remove => ((System.ComponentModel.INotifyPropertyChanged)Provider).PropertyChanged -= value;
        }

        /// <summary>
        /// Holds no flag of its own; reads and writes both go to the resolved provider.
        /// </summary>
        public bool IsClone
        {
            get => ((IImmutableObject)Provider).IsClone;
            set => ((IImmutableObject)Provider).IsClone = value;
        }

        public bool IsImmutable
        {
            get => ((IImmutableObject)Provider).IsImmutable;
            set => ((IImmutableObject)Provider).IsImmutable = value;
        }

        /// <summary>
        /// The read-only name properties return whatever the provider computes at the time of the
        /// call; nothing is cached in the wrapper except the provider reference itself.
        /// </summary>
        public string LocalizedQualifiedName => ((INamespaceProvider)Provider).LocalizedQualifiedName;

        public NamespaceInfo Namespace
        {
            get => ((INamespaceProvider)Provider).Namespace;
            set => ((INamespaceProvider)Provider).Namespace = value;
        }

        /// <summary>
        /// Comes from a different interface than Namespace, but both casts target the same cached
        /// provider.
        /// </summary>
        public NamespaceInfo PropertyNamespace => ((IPropertiesProviderModelDefinition)Provider).PropertyNamespace;

        public string Name
        {
            get => ((INamespaceProvider)Provider).Name;
            set => ((INamespaceProvider)Provider).Name = value;
        }

        public string DisplayName => ((INamespaceProvider)Provider).DisplayName;

        public string QualifiedName => ((INamespaceProvider)Provider).QualifiedName;

        public ComponentType ComponentType => ((IEditableComponent)Provider).ComponentType;

        public ILibraryDefinition LibraryDefinition => ((IEditableComponent)Provider).LibraryDefinition;

        public ModelType ModelType => ((IEditableComponent)Provider).ModelType;

        public PersistencePathDetailsDco PersistencePathDetails => ((IEditableComponent)Provider).PersistencePathDetails;

        public Tag Category => ((IModelDefinition)Provider).Category;

        public string Description
        {
            get => ((IModelDefinition)Provider).Description;
            set => ((IModelDefinition)Provider).Description = value;
        }

        public bool HasMissingDependency => ((IModelDefinition)Provider).HasMissingDependency;

        public bool IsMissingModel => ((IModelDefinition)Provider).IsMissingModel;

        public bool IsTestModel => ((IModelDefinition)Provider).IsTestModel;

        public TagCollection Tags
        {
            get => ((IModelDefinition)Provider).Tags;
            set => ((IModelDefinition)Provider).Tags = value;
        }

        public EntityDefinitionPropertyCollection Properties => ((IPropertiesProviderModelDefinition)Provider).Properties;

        public ProcessPropertyCollection ProcessProperties => ((IPropertiesProviderModelDefinition)Provider).ProcessProperties;

        public string GroupName
        {
            get => ((IViewElementContainerDefinition)Provider).GroupName;
            set => ((IViewElementContainerDefinition)Provider).GroupName = value;
        }

        public bool IsPreview => ((IViewElementContainerDefinition)Provider).IsPreview;

        /// <summary>
        /// Needs no cast because Provider is typed as IViewDefinition, which declares this member,
        /// ViewDefinitionRegions and ViewUrl directly.
        /// </summary>
        public ViewDefinitionProperties ViewDefinitionProperties
        {
            get => Provider.ViewDefinitionProperties;
            set => Provider.ViewDefinitionProperties = value;
        }

        public ViewElementResourceReferenceCollection ResourceReferences => ((IViewElementContainerDefinition)Provider).ResourceReferences;

        public ReadOnlyCollection<ViewDefinitionRegion> ViewDefinitionRegions => Provider.ViewDefinitionRegions;

        public string ViewUrl => Provider.ViewUrl;

        /// <summary>
        /// The ??= pattern calls FindById with the identifier held by the IdentifierProvider base
        /// only while the field is null. If the lookup returns null, nothing is cached and the next
        /// access repeats it. The member access that follows then fails with a
        /// NullReferenceException.
        /// </summary>
        private IViewDefinition Provider => lazyProvider ?? (lazyProvider = ViewDefinitionService.Current.FindById(Id));
        /// <summary>
        /// Null until the first member access resolves the provider.
        /// </summary>
        private IViewDefinition lazyProvider;

        /// <summary>
        /// Only stores the identifier. No lookup happens here, so building the wrapper does not
        /// touch ViewDefinitionService.
        /// </summary>
        public LazyViewDefinition(Identifier viewDefinitionId) : base(viewDefinitionId) { }

        /// <summary>
        /// The Provider access sits inside the try as well, so a failing lookup is logged with this
        /// context. The bare throw keeps the original stack trace for callers.
        /// </summary>
        public string GetQualifiedName(ViewDiagramNode node)
        {
            try
            {
                return Provider.GetQualifiedName(node);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting region for node [{0}] in view [{1}]", node, this);
                throw;
            }
        }

        /// <summary>
        /// Forwards the provider's result unchanged. A failure is logged with a fixed message only,
        /// without naming the view.
        /// </summary>
        public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveViewElementPackDependencies();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving view element pack dependencies");
                throw;
            }
        }

        /// <summary>
        /// Same forwarding pattern as above. When the provider returns a deferred sequence,
        /// exceptions raised during enumeration happen after this method has returned, so this
        /// catch does not log them.
        /// </summary>
        public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveFieldProperties();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving field properties");
                throw;
            }
        }

        public HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveViewElementDependencies();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving view element dependencies");
                throw;
            }
        }

        /// <summary>
        /// The view itself is formatted into the log message. The message's {0} placeholder uses
        /// this wrapper's string form.
        /// </summary>
        public IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveAllDiagramNodes();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving all diagram nodes for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Returns the provider's own clone rather than a new LazyViewDefinition. The copy is
        /// therefore the resolved type and does not defer any lookup.
        /// </summary>
        public object Clone()
        {
            try
            {
                return ((ICloneable)Provider).Clone();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cloning [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The operating context passes straight to the provider. Nothing in the wrapper depends on
        /// it.
        /// </summary>
        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return ((IModelDefinition)Provider).CreateTypeDefinitionAdapter(operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The log names the requested target library rather than this view, since the target is
        /// the changing input.
        /// </summary>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                ((IEditableComponent)Provider).UpdateLibrary(targetLibraryDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        /// <summary>
        /// Changes the resolved provider in place. Later reads through this wrapper see the updated
        /// state because they hit the same cached instance.
        /// </summary>
        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                ((IModelDefinition)Provider).UpdateFrom(sourceModelDefinition, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Instance creation is delegated completely; the wrapper adds only the logging.
        /// </summary>
        public TypeDefinitionInstance CreateInstance()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).CreateInstance();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating an instance for [{0}]", this);
                throw;
            }
        }

        public IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).CreatePreviewWrapper(operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating preview wrapper for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Both the dependency and this view appear in the log, in that order, matching the {0} and
        /// {1} placeholders.
        /// </summary>
        public void RemoveDependency(IModelDefinition dependency)
        {
            try
            {
                ((IViewElementContainerDefinition)Provider).RemoveDependency(dependency);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing dependency [{0}] from [{1}]", dependency, this);
                throw;
            }
        }

        /// <summary>
        /// Same forwarding pattern as RetrieveFieldProperties: a deferred sequence would raise its
        /// errors during enumeration, outside this catch.
        /// </summary>
        public IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveDependencies();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving dependencies for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The includeElementPackContents flag passes through unchanged, so its effect is decided
        /// entirely by the provider.
        /// </summary>
        public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
        {
            try
            {
                return ((IViewElementContainerDefinition)Provider).RetrieveFieldValueProviders(includeElementPackContents);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving field value providers for [{0}]", this);
                throw;
            }
        }
    }
}
