/*
 * Describes a view element as a model definition that raises change notifications, keeping its
 * property schema in a wrapped entity definition and its view-specific settings here: icons,
 * display fields, file properties, web config entries, resources, UI actions and default values.
 * Setters share one pattern: an unchanged value returns early, the immutability guard runs, the
 * field is stored and one or more change names are raised. Several settings come in a local and an
 * effective form; the effective getters fall back along the BasedOn chain, and setting BasedOn
 * also relinks the inner entity's base. Clone round-trips the element through a serializer from
 * the service factory, and PerformModelSpecificUpdateFrom copies the settings from a source before
 * updating the inner entity from the source's inner entity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using ap = MiriRa.ViewElementPropertyNames;

namespace MiriRa.View
{
    /// <summary>
    /// Implements IViewElementDefinition on top of ModelDefinition; the inheritance members
    /// BasedOn, IsA, DerivesFrom and IInheritanceModel.BaseModel compare elements by Id, not by
    /// reference.
    /// </summary>
    public class ViewElementDefinition : ModelDefinition<IViewElementDefinition>, IViewElementDefinition
    {
        /// <summary>
        /// Assigned once in the constructor and readonly afterwards; Properties, ProcessProperties,
        /// the Refresh methods and the base linkage in BasedOn are all forwarded to it, and
        /// PerformModelSpecificUpdateFrom updates it in place.
        /// </summary>
        private readonly IEntityDefinition innerEntityDefinition;

        public override ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelType.ViewElement; }
        }

        public override bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.IsImmutable; }
        }

        /// <summary>
        /// Also written directly by PerformModelSpecificUpdateFrom, which skips the setter's
        /// inner-entity relinking and its notifications.
        /// </summary>
        private IViewElementDefinition basedOn;
        private BitmapImage defaultIcon;
        private EntityDefinitionProperty fileDirectoryProperty;
        private EntityDefinitionProperty fileFilterProperty;
        private EntityDefinitionProperty fileNamesProperty;
        private BitmapImage hoverIcon;

        private bool isAutoReferenced;
        private bool isBuiltInElement;
        private bool isDownload;
        private bool isLocalIgnoredOnPreview;
        private bool isLocalListTypeBehaviorParameter;
        private bool isLocalValueProvider;
        private bool isSystemElement;
        private ITypeDefinition localBehaviorParameterDataType;

        private ObservableCollection<ViewElementDisplayField> localDisplayFieldDetails;
        private ObservableCollection<TranslationKey> localTranslationKeys;

        private EntityDefinitionPropertyDefaultValueCollection propertyDefaultValues;
        private ViewElementResourceReferenceCollection referencedResources;
        private ViewElementUiActionCollection uiActions;
        private string viewElementDisplayName;
        private List<EnvironmentWebConfigParameter> webConfigParameters;
        private List<EnvironmentWebConfigMimeMap> webConfigMimeMaps;

        public EntityDefinitionProperty FileFilterProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fileFilterProperty; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // object.Equals accepts null on either side, so assigning null while the property
                // is unset returns here without reaching the guard or raising a notification.
                if (object.Equals(fileFilterProperty, value))
                {
                    return;
                }
                // The guard runs only after the equality test, so assigning the current value
                // again never reaches it whatever IsImmutable is; the message is passed as a
                // delegate, so the text with this element's ToString is built only if Guard calls
                // it.
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                fileFilterProperty = value;
                // Raised only after the field holds the new value, so a handler that reads the
                // property back sees the new value.
                o.OnPropertyChanged(ap.FileFilterProperty);
            }
        }

        public EntityDefinitionProperty FileNamesProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fileNamesProperty; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(fileNamesProperty, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                fileNamesProperty = value;
                o.OnPropertyChanged(ap.FileNamesProperty);
            }
        }

        public EntityDefinitionProperty FileDirectoryProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fileDirectoryProperty; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(fileDirectoryProperty, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                fileDirectoryProperty = value;
                o.OnPropertyChanged(ap.FileDirectoryProperty);
            }
        }

        public bool IsDownload
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isDownload; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // Same early return as the reference-typed setters: toggling to the value already
                // held raises nothing.
                if (isDownload == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isDownload = value;
                o.OnPropertyChanged(ap.IsDownload);
            }
        }

        public string ViewElementDisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return viewElementDisplayName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // Ordinal comparison, so "Grid" and "grid" count as different names and the change
                // is stored and raised.
                if (string.Equals(viewElementDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                viewElementDisplayName = value;
                o.OnPropertyChanged(ap.ViewElementDisplayName);
            }
        }

        /// <summary>
        /// Exposed so a derived element's BasedOn setter can link its inner entity to this
        /// element's inner entity.
        /// </summary>
        public IEntityDefinition InnerEntityDefinition =>
            innerEntityDefinition;

        public bool IsBuiltInElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isBuiltInElement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isBuiltInElement == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isBuiltInElement = value;
                o.OnPropertyChanged(ap.IsBuiltInElement);
            }
        }

        public IViewElementDefinition BasedOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return basedOn; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(basedOn, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                // The inner entity's base follows the view element's base: a derived element's
                // inner entity is based on the parent's inner entity, or on nothing when the base
                // is cleared.
                if (value != null)
                {
                    innerEntityDefinition.BasedOn = value.InnerEntityDefinition;
                }
                else
                {
                    innerEntityDefinition.BasedOn = null;
                }
                basedOn = value;
                // Besides BasedOn itself, each effective property that reads through the base
                // chain is raised here, because each may now return a different value although no
                // local field changed.
                o.OnPropertyChanged(ap.BehaviorParameterDataType);
                o.OnPropertyChanged(ap.IsValueProvider);
                o.OnPropertyChanged(ap.DisplayFieldDetails);
                o.OnPropertyChanged(ap.IsIgnoredOnPreview);
                o.OnPropertyChanged(ap.IsListTypeBehaviorParameter);
                o.OnPropertyChanged(ap.lb);
                o.OnPropertyChanged(ap.BasedOn);
            }
        }

        public ITypeDefinition BehaviorParameterDataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A locally set type wins; otherwise the base is asked, with a null fallback
                // through IfNotNull, and the base asks its own base in turn. Example: C based on B
                // based on A, with only A's type set, returns A's type; if no element in the chain
                // sets one the result is null.
                return LocalBehaviorParameterDataType ?? (BasedOn.IfNotNull(baseViewElement => baseViewElement.BehaviorParameterDataType, null));
            }
        }

        public BitmapImage DefaultIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return defaultIcon; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(defaultIcon, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                defaultIcon = value;
                o.OnPropertyChanged(ap.DefaultIcon);
            }
        }

        /// <summary>
        /// Plain flag copied by PerformModelSpecificUpdateFrom; unlike the other behavior parameter
        /// settings it has no inherited form and is read here only locally.
        /// </summary>
        public bool ParameterDataTypeFromRelatedEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return parameterDataTypeFromRelatedEntity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (parameterDataTypeFromRelatedEntity == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                parameterDataTypeFromRelatedEntity = value;
                o.OnPropertyChanged(ap.ParameterDataTypeFromRelatedEntity);
            }
        }

        private bool parameterDataTypeFromRelatedEntity;

        public EntityDefinitionPropertyCollection Properties
        {
            // The property collection belongs to the inner entity; the cast throws
            // InvalidCastException if that entity does not implement
            // IPropertiesProviderModelDefinition.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ((IPropertiesProviderModelDefinition)innerEntityDefinition).Properties; }
        }

        public ProcessPropertyCollection ProcessProperties
        {
            // Same delegation and cast as Properties, for the process properties.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ((IPropertiesProviderModelDefinition)innerEntityDefinition).ProcessProperties; }
        }

        public NamespaceInfo PropertyNamespace
        {
            // A new namespace object is built from Id on every read, so two reads are not the same
            // instance.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new DynamicModelQualifiedNamespaceInfo(Id); }
        }

        public bool IsSystemElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isSystemElement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isSystemElement == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isSystemElement = value;
                o.OnPropertyChanged(ap.IsSystemElement);
            }
        }

        public bool IsLocalValueProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isLocalValueProvider; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isLocalValueProvider == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isLocalValueProvider = value;
                // The effective IsValueProvider is raised together with the local flag, because
                // its value depends on this flag.
                o.OnPropertyChanged(ap.IsValueProvider);
                o.OnPropertyChanged(ap.IsLocalValueProvider);
            }
        }

        public bool IsValueProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A local true always wins; a local false defers to the base chain. Example: base
                // true and local false gives true, so a derived element cannot turn off a provider
                // setting it inherits.
                if (!IsLocalValueProvider && BasedOn != null)
                {
                    return BasedOn.IsValueProvider;
                }
                return IsLocalValueProvider;
            }
        }

        public bool IsWebConfigParameterProvider
        {
            // Both reads go through the lazy getters, so asking this creates the two lists when
            // they were unset; true when either list has at least one entry.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return WebConfigParameters.IsNotEmpty() || WebConfigMimeMaps.IsNotEmpty(); }
        }

        public List<EnvironmentWebConfigParameter> WebConfigParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return webConfigParameters ?? (webConfigParameters = new List<EnvironmentWebConfigParameter>()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // Compares against the getter, which creates an empty list first; assigning null
                // while unset is therefore not equal, stores null and raises both names, and the
                // next read creates a fresh empty list.
                if (object.Equals(WebConfigParameters, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                webConfigParameters = value;
                // The derived IsWebConfigParameterProvider flag depends on this list, so it is
                // raised along with the list itself.
                o.OnPropertyChanged(ap.IsWebConfigParameterProvider);
                o.OnPropertyChanged(ap.WebConfigParameters);
            }
        }

        public List<EnvironmentWebConfigMimeMap> WebConfigMimeMaps
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return webConfigMimeMaps ?? (webConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(WebConfigMimeMaps, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                webConfigMimeMaps = value;
                // Same dependency as the web config parameters: either list can change
                // IsWebConfigParameterProvider.
                o.OnPropertyChanged(ap.IsWebConfigParameterProvider);
                o.OnPropertyChanged(ap.WebConfigMimeMaps);
            }
        }

        public bool IsAutoReferenced
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isAutoReferenced; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isAutoReferenced == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isAutoReferenced = value;
                o.OnPropertyChanged(ap.IsAutoReferenced);
            }
        }

        public bool IsContainer
        {
            // True when some simple property is a list whose element type is the root view element
            // or based on it, directly or through a chain of bases; a property holding a single
            // view element does not count.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Properties.SimpleProperties.Any(property => property.DataType.IsList() && IsViewElementType(property.DataType.InnerTypeDefinition)); }
        }

        public ObservableCollection<ViewElementDisplayField> LocalDisplayFieldDetails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return localDisplayFieldDetails ?? (localDisplayFieldDetails = new ObservableCollection<ViewElementDisplayField>()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // Like the other collections, this one is created empty on first read when it has
                // not been assigned.
                if (object.Equals(LocalDisplayFieldDetails, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                localDisplayFieldDetails = value;
                o.OnPropertyChanged(ap.DisplayFieldDetails);
                o.OnPropertyChanged(ap.LocalDisplayFieldDetails);
            }
        }

        public IEnumerable<ViewElementDisplayField> DisplayFieldDetails
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (BasedOn != null)
                {
                    // Base fields are kept only when no local field has the same FieldName, and
                    // each kept one is wrapped by CreateDerivedDisplayField for this element.
                    // Example: base fields A and B, local fields B and C give a derived A plus the
                    // local B and C; the local B replaces the base B.
                    var derivedFields = BasedOn.DisplayFieldDetails
                        .Where(o => LocalDisplayFieldDetails.All(displayField => displayField.FieldName != o.FieldName))
                        .Select(o => o.CreateDerivedDisplayField(this));
                    // Union also drops items that are equal by their default equality. With a base
                    // the result is a new list built on every read; without one the live local
                    // collection is returned, so changes a caller makes to it change this element.
                    return derivedFields.Union(LocalDisplayFieldDetails).ToList();
                }
                return LocalDisplayFieldDetails;
            }
        }

        public BitmapImage HoverIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return hoverIcon; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(hoverIcon, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                hoverIcon = value;
                o.OnPropertyChanged(ap.HoverIcon);
            }
        }

        public bool IsIgnoredOnPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Same rule as IsValueProvider: a local true wins, a local false takes the base
                // chain's value.
                var o = IsLocalIgnoredOnPreview;
                if (!o && BasedOn != null)
                {
                    o = BasedOn.IsIgnoredOnPreview;
                }
                return o;
            }
        }

        public bool IsLocalIgnoredOnPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isLocalIgnoredOnPreview; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isLocalIgnoredOnPreview == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isLocalIgnoredOnPreview = value;
                // The effective name is raised first since its value depends on this local flag.
                o.OnPropertyChanged(ap.IsIgnoredOnPreview);
                o.OnPropertyChanged(ap.IsLocalIgnoredOnPreview);
            }
        }

        public ViewElementResourceReferenceCollection ReferencedResources
        {
            // Created empty on first read; the setter compares with the field, not the getter, so
            // assigning null while unset is equal and returns early.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return referencedResources ?? (referencedResources = new ViewElementResourceReferenceCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(referencedResources, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                referencedResources = value;
                o.OnPropertyChanged(ap.ReferencedResources);
            }
        }

        public ViewElementUiActionCollection UiActions
        {
            // Lazy like ReferencedResources; the setter also compares with the field directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return uiActions ?? (uiActions = new ViewElementUiActionCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(uiActions, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                uiActions = value;
                // UiActionsCount is derived from this collection, so replacing it raises the count
                // too; within this class the count is raised only here, not when items are added
                // to the collection.
                o.OnPropertyChanged(ap.UiActionsCount);
                o.OnPropertyChanged(ap.UiActions);
            }
        }

        public int UiActionsCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reads the field rather than the getter, so counting never creates the
                // collection; an unset collection counts as 0.
                if (uiActions != null)
                {
                    return uiActions.Count;
                }
                return 0;
            }
        }

        public ObservableCollection<TranslationKey> LocalTranslationKeys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return localTranslationKeys ?? (localTranslationKeys = new ObservableCollection<TranslationKey>()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                // Compares through the lazy getter, as the web config lists do, so the null case
                // behaves the same way.
                if (object.Equals(LocalTranslationKeys, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                localTranslationKeys = value;
                // There is no effective counterpart to raise, unlike the display fields.
                o.OnPropertyChanged(ap.LocalTranslationKeys);
            }
        }

        public EntityDefinitionPropertyDefaultValueCollection PropertyDefaultValues
        {
            // Created empty on first read; PerformModelSpecificUpdateFrom replaces it with a fresh
            // collection of cloned items.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return propertyDefaultValues ?? (propertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection()); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(propertyDefaultValues, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                propertyDefaultValues = value;
                o.OnPropertyChanged(ap.PropertyDefaultValues);
            }
        }

        public ITypeDefinition LocalBehaviorParameterDataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return localBehaviorParameterDataType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (object.Equals(localBehaviorParameterDataType, value))
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                localBehaviorParameterDataType = value;
                // BehaviorParameterDataType falls back to this local value first, so it is raised
                // too.
                o.OnPropertyChanged(ap.BehaviorParameterDataType);
                o.OnPropertyChanged(ap.LocalBehaviorParameterDataType);
            }
        }

        public bool IsLocalListTypeBehaviorParameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isLocalListTypeBehaviorParameter; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var o = this;
                if (isLocalListTypeBehaviorParameter == value)
                {
                    return;
                }
                Guard.State(IsImmutable, () => "Cannot modify an immutable view element: " + o);
                isLocalListTypeBehaviorParameter = value;
                o.OnPropertyChanged(ap.IsListTypeBehaviorParameter);
                o.OnPropertyChanged(ap.IsLocalListTypeBehaviorParameter);
            }
        }

        public bool IsListTypeBehaviorParameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Same rule as IsValueProvider: a local true wins, a local false takes the base
                // chain's value.
                if (!IsLocalListTypeBehaviorParameter && BasedOn != null)
                {
                    return BasedOn.IsListTypeBehaviorParameter;
                }
                return IsLocalListTypeBehaviorParameter;
            }
        }

        /// <summary>
        /// Explicit implementation, so inheritance-aware code reaches the base view element as a
        /// plain IModelDefinition.
        /// </summary>
        IModelDefinition IInheritanceModel.BaseModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return BasedOn; }
        }

        private IViewElementDefinitionXmlSerializer Serializer
        {
            // A serializer is requested from the service factory on every read; Clone reads it
            // once into a local so the same instance serializes and deserializes.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ServiceFactory.Current.Create<IViewElementDefinitionXmlSerializer>(); }
        }

        /// <summary>
        /// The caller supplies the entity definition, which becomes the inner entity; name, Id,
        /// library and namespace go to the base constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementDefinition(string name, Identifier viewElementId, LibraryDco libraryDco, NamespaceInfo namespaceInfo, ViewElementEntityDefinition entityDefinition)
            : base(name, viewElementId, libraryDco, namespaceInfo)
        {
            innerEntityDefinition = entityDefinition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                var serializer = Serializer;
                // The copy is produced by serializing this element and deserializing the result
                // against this element's library, rather than by copying fields one by one.
                var viewElement = (ViewElementDefinition)serializer.Deserialize(serializer.Serialize(this), LibraryDefinition.LibraryDco);
                // The copy is made mutable and flagged as a clone regardless of whether this
                // element is immutable.
                viewElement.SetImmutability(false);
                viewElement.IsClone = true;
                return viewElement;
            }
            catch (Exception ex)
            {
                // Logs with this element's ToString as context; the bare throw rethrows the
                // original exception with its stack trace, a pattern each method below repeats.
                ExceptionLogger.LogException(ex, "cloning [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // The adapter is built only from the Id and the operating context, not from this
                // instance.
                return new ViewElementTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAny(params IViewElementDefinition[] viewElementDefinitions)
        {
            try
            {
                // An empty argument list is passed to Guard.EmptyArgument before the loop.
                Guard.EmptyArgument(viewElementDefinitions, "viewElementDefinitions");
                foreach (var viewElementDefinition in viewElementDefinitions)
                {
                    // Uses IsA, so this element itself counts. Example: for C based on B, IsAny(X,
                    // B) returns true at B, and X's result is not affected by order as long as one
                    // matches.
                    if (IsA(viewElementDefinition))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if [{0}] is one of any view elements", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DerivesFrom(IViewElementDefinition baseViewElementDefinition)
        {
            try
            {
                // Starts at BasedOn, not at this element, so an element never derives from itself;
                // each step compares Ids and then moves one base up until the chain ends.
                var vedThatThisDerivesFrom = BasedOn;
                while (vedThatThisDerivesFrom != null)
                {
                    if (vedThatThisDerivesFrom.Id == baseViewElementDefinition.Id)
                    {
                        return true;
                    }
                    vedThatThisDerivesFrom = vedThatThisDerivesFrom.BasedOn;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if [{0}] derives from [{1}]", this, baseViewElementDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // The current service is cast to its IInheritanceService form and does the search
                // for this element; the true argument is passed unchanged.
                return ((IInheritanceService<IViewElementDefinition>)ViewElementDefinitionService.Current).FindDescendants(this, operatingContext, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving descendants of View Element[{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsA(IViewElementDefinition viewElementDefinition)
        {
            try
            {
                Guard.NullArgument(viewElementDefinition, "viewElementDefinition");
                // Unlike DerivesFrom, the element's own Id counts as a match.
                if (Id == viewElementDefinition.Id)
                {
                    return true;
                }
                var vedThatThisIsA = BasedOn;
                // Example: C based on B based on A gives C.IsA(A) true on the second step, while
                // A.IsA(C) is false because A has no base to walk.
                while (vedThatThisIsA != null)
                {
                    if (vedThatThisIsA.Id == viewElementDefinition.Id)
                    {
                        return true;
                    }
                    vedThatThisIsA = vedThatThisIsA.BasedOn;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if [{0}] is a [{1}]", this, viewElementDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            try
            {
                // Refreshing is done entirely by the inner entity; this element holds nothing else
                // to reload.
                innerEntityDefinition.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshProperties()
        {
            try
            {
                // Forwarded to the inner entity, which owns the property collection.
                innerEntityDefinition.RefreshProperties();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the properties on [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshProperty(Identifier propertyId)
        {
            try
            {
                // Forwarded to the inner entity with the Id unchanged.
                innerEntityDefinition.RefreshProperty(propertyId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the property [{0}] on [{1}]", propertyId, this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // This text is what the guard messages and exception logs show for an element.
            return string.Format("Name: {0}, Namespace: {1}, ModelType: {2}, Id: {3}", Name, Namespace, ModelType, Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(IViewElementDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // The field is written directly, so no notifications are raised and the guard is not
            // checked for it; the inner entity is not relinked here and receives the source's
            // inner entity in the final UpdateFrom call.
            basedOn = sourceModelDefinition.BasedOn;
            // The existing local collection is cleared and refilled with clones, keeping the same
            // instance for anyone observing it and sharing no field objects with the source.
            LocalDisplayFieldDetails.Clear();
            LocalDisplayFieldDetails.AddRange(sourceModelDefinition.LocalDisplayFieldDetails.Select(o => ((ViewElementDisplayField)o.Clone())));
            // These go through the public setters, so each passes the immutability guard and
            // raises notifications only for values that actually change.
            IsBuiltInElement = sourceModelDefinition.IsBuiltInElement;
            IsSystemElement = sourceModelDefinition.IsSystemElement;
            IsAutoReferenced = sourceModelDefinition.IsAutoReferenced;
            IsLocalValueProvider = sourceModelDefinition.IsLocalValueProvider;
            IsLocalIgnoredOnPreview = sourceModelDefinition.IsLocalIgnoredOnPreview;
            ViewElementDisplayName = sourceModelDefinition.ViewElementDisplayName;
            LocalBehaviorParameterDataType = sourceModelDefinition.LocalBehaviorParameterDataType;
            ParameterDataTypeFromRelatedEntity = sourceModelDefinition.ParameterDataTypeFromRelatedEntity;
            IsLocalListTypeBehaviorParameter = sourceModelDefinition.IsLocalListTypeBehaviorParameter;
            DefaultIcon = sourceModelDefinition.DefaultIcon;
            HoverIcon = sourceModelDefinition.HoverIcon;
            IsDownload = sourceModelDefinition.IsDownload;
            FileNamesProperty = sourceModelDefinition.FileNamesProperty;
            FileDirectoryProperty = sourceModelDefinition.FileDirectoryProperty;
            FileFilterProperty = sourceModelDefinition.FileFilterProperty;
            // A non-empty source list is assigned by reference, so both definitions then hold the
            // same list object; an empty source clears this element's own list instead of taking
            // the source's.
            if (sourceModelDefinition.WebConfigParameters.IsNotEmpty())
            {
                WebConfigParameters = sourceModelDefinition.WebConfigParameters;
            }
            else
            {
                WebConfigParameters.Clear();
            }
            if (sourceModelDefinition.WebConfigMimeMaps.IsNotEmpty())
            {
                WebConfigMimeMaps = sourceModelDefinition.WebConfigMimeMaps;
            }
            else
            {
                WebConfigMimeMaps.Clear();
            }
            // Resources and UI actions are cloned from the source rather than shared; the as cast
            // yields null if Clone returns another type.
            if (sourceModelDefinition.ReferencedResources != null)
            {
                ReferencedResources = sourceModelDefinition.ReferencedResources.Clone() as ViewElementResourceReferenceCollection;
            }
            else
            {
                ReferencedResources.Clear();
            }
            if (sourceModelDefinition.UiActions != null)
            {
                UiActions = sourceModelDefinition.UiActions.Clone() as ViewElementUiActionCollection;
            }
            else
            {
                UiActions.Clear();
            }
            // A non-empty source list goes through ToObservable; an empty one clears the local
            // list and keeps its instance.
            if (sourceModelDefinition.LocalTranslationKeys.IsNotEmpty())
            {
                LocalTranslationKeys = sourceModelDefinition.LocalTranslationKeys.ToObservable();
            }
            else
            {
                LocalTranslationKeys.Clear();
            }
            // Replaced with a fresh collection of item clones; the inner entity is updated last,
            // and that step casts the source to ViewElementDefinition, so a source of another type
            // throws InvalidCastException there.
            PropertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection();
            foreach (var item in sourceModelDefinition.PropertyDefaultValues)
            {
                PropertyDefaultValues.Add((EntityDefinitionPropertyDefaultValue)item.Clone());
            }
            ((IModelDefinition)innerEntityDefinition).UpdateFrom(((ViewElementDefinition)sourceModelDefinition).innerEntityDefinition, operatingContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsViewElementType(ITypeDefinition typeDefinition)
        {
            var isViewElementType = false;
            // The root view element from the current service is the type every view element type
            // must reach.
            var viewElement = ViewElementDefinitionService.Current.ViewElement;
            // Example: type X based on Y based on the root: X's Id does not match, neither does
            // its base Y, so the call recurses on Y, whose base is the root, giving true.
            if (viewElement.Id == typeDefinition.Id)
            {
                isViewElementType = true;
            }
            else if (typeDefinition.BaseTypeDefinition != null && viewElement.Id == typeDefinition.BaseTypeDefinition.Id)
            {
                isViewElementType = true;
            }
            else if (typeDefinition.BaseTypeDefinition != null)
            {
                // Recurses one level up the base chain; a type with no base ends the search with
                // false.
                isViewElementType = IsViewElementType(typeDefinition.BaseTypeDefinition);
            }
            return isViewElementType;
        }
    }
}
