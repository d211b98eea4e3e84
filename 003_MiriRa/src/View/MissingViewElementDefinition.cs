/*
 * Stands in for a view element definition that cannot be resolved: it always reports a missing
 * dependency and being a missing model, and answers many other queries with fixed values. The
 * constructor builds an inner entity definition in the global namespace, which the process and
 * entity property collections wrap, and tags the instance with a "Missing" category. Most settable
 * members are plain backing fields whose setters skip unchanged values and otherwise raise
 * PropertyChanged through OnPropertyChanged. The namespace and the default-value collection are
 * created lazily on first read. IsA and IsAny walk the BasedOn chain by Id, and
 * TryCreateDisplayField adds display fields on demand.
 */
namespace MiriRa.View
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Media.Imaging;

	using Entity;

	using Renravel.Common;
	using Renravel.Common.Configuration;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using Renravel.Dal.Interface.DataCarrier.Project;
	using MiriRa.Common;
	using Project;
	using Taxonomy;
	using TypeDefinition;

	public class MissingViewElementDefinition : MissingModelDefinition, IViewElementDefinition
	{
		#region Fields

		/// <summary>
		/// Built once in the constructor; the process and property collections both wrap this same
		/// instance, so it must exist before they are created.
		/// </summary>
		private readonly IEntityDefinition innerEntityDefinition;
		private readonly LibraryDco libraryDco;
		private readonly ObservableCollection<ViewElementDisplayField> localDisplayFieldDetails;
		private readonly ProcessPropertyCollection processProperties;
		private readonly EntityDefinitionPropertyCollection properties;
		/// <summary>
		/// Null until the Namespace getter first runs or a value is set; the getter then fills it
		/// from the library data.
		/// </summary>
		private NamespaceInfo @namespace;
		/// <summary>
		/// Created lazily by PropertyDefaultValues, so it stays null until first read.
		/// </summary>
		private EntityDefinitionPropertyDefaultValueCollection propertyDefaultValues;
		private bool isClone;
		private bool isImmutable;
		private string description;
		private IViewElementDefinition basedOn;
		private BitmapImage defaultIcon;
		private EntityDefinitionProperty fileDirectoryProperty;
		private EntityDefinitionProperty fileFilterProperty;
		private EntityDefinitionProperty fileNamesProperty;
		private BitmapImage hoverIcon;
		private bool isAutoReferenced;
		private bool isLocalValueProvider;
		private List<EnvironmentWebConfigParameter> webConfigParameters;
		private List<EnvironmentWebConfigMimeMap> webConfigMimeMaps;
		private bool isBuiltInElement;
		private bool isDownload;
		private bool isLocalIgnoredOnPreview;
		private bool isSystemElement;
		private ITypeDefinition localBehaviorParameterDataType;
		private bool isLocalListTypeBehaviorParameter;
		private ObservableCollection<TranslationKey> localTranslationKeys;
		private bool parameterDataTypeFromRelatedEntity;
		private ViewElementResourceReferenceCollection referencedResources;
		private ViewElementUiActionCollection uiActions;
		private string viewElementDisplayName;
		#endregion

		#region Constructors

		/// <summary>
		/// Order matters: the inner entity definition is created from the Name supplied by the base
		/// class, then handed to both property collections. ReferencedResources and
		/// LocalTranslationKeys are set through their setters, which raise PropertyChanged, but
		/// nothing can have subscribed yet. UiActions, WebConfigParameters and WebConfigMimeMaps
		/// are left null.
		/// </summary>
		public MissingViewElementDefinition(Identifier identifier, LibraryDco libraryDco, int missingModelIndex)
			: base(identifier, ModelType.MissingElement, missingModelIndex)
		{
			this.libraryDco = libraryDco;
			innerEntityDefinition = new ViewElementEntityDefinition(Name, identifier, libraryDco, NamespaceInfo.Global);
			processProperties = new ProcessPropertyCollection(innerEntityDefinition);
			properties = new EntityDefinitionPropertyCollection(innerEntityDefinition);
			localDisplayFieldDetails = new ObservableCollection<ViewElementDisplayField>();
			ReferencedResources = new ViewElementResourceReferenceCollection();
			LocalTranslationKeys = new ObservableCollection<TranslationKey>();
			// The "Missing" tag is typed as a category, so Category returns it unless Tags is
			// replaced later.
			Tags = new TagCollection {new Tag("Missing", TagType.Category)};
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		public bool IsClone
		{
			get => isClone;
			// Setters follow one pattern: an unchanged value returns early so listeners see no
			// spurious PropertyChanged, and only a real change updates the field and notifies.
			set
			{
				if (isClone == value)
				{
					return;
				}
				isClone = value;
				OnPropertyChanged(nameof(IsClone));
			}
		}

		public bool IsImmutable
		{
			get => isImmutable;
			set
			{
				if (isImmutable == value)
				{
					return;
				}
				isImmutable = value;
				OnPropertyChanged(nameof(IsImmutable));
			}
		}

		public IEntityDefinition InnerEntityDefinition => innerEntityDefinition;

		public string LocalizedQualifiedName => QualifiedName;

		public NamespaceInfo Namespace
		{
			// Reading Namespace while the field is null creates and stores a NamespaceInfo for
			// this model type over the stored library data, so later reads return that same
			// object.
			get => @namespace ?? (@namespace = new NamespaceInfo(new LazyLibraryDefinition(libraryDco), ModelType));
			set
			{
				// The comparison goes through the getter, so a first assignment may create the
				// default namespace before comparing. QualifiedName, LocalizedQualifiedName and
				// PropertyNamespace are all derived from Namespace, so each is announced before
				// Namespace itself.
				if (Namespace == value)
				{
					return;
				}
				@namespace = value;

				OnPropertyChanged(nameof(QualifiedName));
				OnPropertyChanged(nameof(LocalizedQualifiedName));
				OnPropertyChanged(nameof(PropertyNamespace));
				OnPropertyChanged(nameof(Namespace));
			}
		}

		public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;

		public ComponentType ComponentType => ComponentType.View;

		/// <summary>
		/// A new wrapper around the stored library data is built on each read rather than kept in a
		/// field.
		/// </summary>
		public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(libraryDco);

		public Renravel.Dal.Interface.DataCarrier.PersistencePathDetailsDco PersistencePathDetails => default;

		/// <summary>
		/// Returns the first tag whose type is Category, or null when there is none or Tags is
		/// null.
		/// </summary>
		public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

		public string Description
		{
			get => description;
			set
			{
				// Ordinal comparison, so a change in case alone counts as a change and raises
				// PropertyChanged.
				if (string.Equals(description, value, StringComparison.Ordinal))
				{
					return;
				}
				description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		/// <summary>
		/// Fixed answers: the instance always reports a missing dependency and being a missing
		/// model, and never a test model.
		/// </summary>
		public bool HasMissingDependency => true;

		public bool IsMissingModel => true;

		public bool IsTestModel => false;

		public ProcessPropertyCollection ProcessProperties => processProperties;

		public EntityDefinitionPropertyCollection Properties => properties;

		public NamespaceInfo PropertyNamespace
		{
			get
			{
				// The name is prefixed with the namespace extension when one is present. For
				// example, Name "Grid" with extension "Forms" gives "Forms.Grid"; with an empty
				// extension it stays "Grid".
				var propertyNamespaceName = Name;
				if (Namespace.NamespaceExtension.IsNotEmpty())
				{
					propertyNamespaceName = $"{Namespace.NamespaceExtension}.{propertyNamespaceName}";
				}
				return new NamespaceInfo(propertyNamespaceName, LibraryDefinition, ModelType);
			}
		}

		/// <summary>
		/// Inheritance model base.
		/// </summary>
		public IModelDefinition BaseModel => BasedOn;

		public IViewElementDefinition BasedOn
		{
			get => basedOn;
			set
			{
				if (Equals(basedOn, value))
				{
					return;
				}
				// BaseModel is read straight from BasedOn, so both names are announced on each
				// change.
				basedOn = value;
				OnPropertyChanged(nameof(BaseModel));
				OnPropertyChanged(nameof(BasedOn));
			}
		}

		public ITypeDefinition BehaviorParameterDataType => default;

		public BitmapImage DefaultIcon
		{
			get => defaultIcon;
			set
			{
				if (Equals(defaultIcon, value))
				{
					return;
				}

				defaultIcon = value;
				OnPropertyChanged(nameof(DefaultIcon));
			}
		}

		/// <summary>
		/// Exposes the same collection as LocalDisplayFieldDetails, so entries added there show up
		/// here.
		/// </summary>
		public IEnumerable<ViewElementDisplayField> DisplayFieldDetails => LocalDisplayFieldDetails;

		public EntityDefinitionProperty FileDirectoryProperty
		{
			get => fileDirectoryProperty;
			set
			{
				if (Equals(fileDirectoryProperty, value))
				{
					return;
				}
				fileDirectoryProperty = value;
				OnPropertyChanged(nameof(FileDirectoryProperty));
			}
		}

		public EntityDefinitionProperty FileFilterProperty
		{
			get => fileFilterProperty;
			set
			{
				if (Equals(fileFilterProperty, value))
				{
					return;
				}
				fileFilterProperty = value;
				OnPropertyChanged(nameof(FileFilterProperty));
			}
		}

		public EntityDefinitionProperty FileNamesProperty
		{
			get => fileNamesProperty;
			set
			{
				if (Equals(fileNamesProperty, value))
				{
					return;
				}
				fileNamesProperty = value;
				OnPropertyChanged(nameof(FileNamesProperty));
			}
		}

		public BitmapImage HoverIcon
		{
			get => hoverIcon;
			set
			{
				if (Equals(hoverIcon, value))
				{
					return;
				}

				hoverIcon = value;
				OnPropertyChanged(nameof(HoverIcon));
			}
		}

		public bool IsAutoReferenced
		{
			get => isAutoReferenced;
			set
			{
				if (isAutoReferenced == value)
				{
					return;
				}
				isAutoReferenced = value;
				OnPropertyChanged(nameof(IsAutoReferenced));
			}
		}

		public bool IsLocalValueProvider
		{
			get => isLocalValueProvider;
			set
			{
				if (isLocalValueProvider == value)
				{
					return;
				}
				isLocalValueProvider = value;
				OnPropertyChanged(nameof(IsLocalValueProvider));
			}
		}

		public bool IsValueProvider => false;

		public bool IsWebConfigParameterProvider => false;

		public List<EnvironmentWebConfigParameter> WebConfigParameters
		{
			get => webConfigParameters;
			set
			{
				if (Equals(WebConfigParameters, value))
				{
					return;
				}
				webConfigParameters = value;
				OnPropertyChanged(nameof(WebConfigParameters));
			}
		}

		public List<EnvironmentWebConfigMimeMap> WebConfigMimeMaps
		{
			get => webConfigMimeMaps;
			set
			{
				if (Equals(WebConfigMimeMaps, value))
				{
					return;
				}
				webConfigMimeMaps = value;
				OnPropertyChanged(nameof(WebConfigMimeMaps));
			}
		}

		public bool IsBuiltInElement
		{
			get => isBuiltInElement;
			set
			{
				if (isBuiltInElement == value)
				{
					return;
				}
				isBuiltInElement = value;
				OnPropertyChanged(nameof(IsBuiltInElement));
			}
		}

		/// <summary>
		/// True as soon as any simple property of Properties has a list data type; false when there
		/// are no simple properties.
		/// </summary>
		public bool IsContainer => Properties.SimpleProperties.Any(property => property.DataType.IsList());

		public bool IsDownload
		{
			get => isDownload;
			set
			{
				if (isDownload == value)
				{
					return;
				}
				isDownload = value;
				OnPropertyChanged(nameof(IsDownload));
			}
		}

		/// <summary>
		/// Fixed at true for this type.
		/// </summary>
		public bool IsIgnoredOnPreview => true;

		public bool IsLocalIgnoredOnPreview
		{
			get => isLocalIgnoredOnPreview;
			set
			{
				if (isLocalIgnoredOnPreview == value)
				{
					return;
				}
				isLocalIgnoredOnPreview = value;
				OnPropertyChanged(nameof(IsLocalIgnoredOnPreview));
			}
		}

		public bool IsSystemElement
		{
			get => isSystemElement;
			set
			{
				if (isSystemElement == value)
				{
					return;
				}
				isSystemElement = value;
				OnPropertyChanged(nameof(IsSystemElement));
			}
		}

		public ITypeDefinition LocalBehaviorParameterDataType
		{
			get => localBehaviorParameterDataType;
			set
			{
				if (Equals(localBehaviorParameterDataType, value))
				{
					return;
				}
				localBehaviorParameterDataType = value;
				OnPropertyChanged(nameof(LocalBehaviorParameterDataType));
			}
		}

		public bool IsListTypeBehaviorParameter => false;

		public bool IsLocalListTypeBehaviorParameter
		{
			get => isLocalListTypeBehaviorParameter;
			set
			{
				if (isLocalListTypeBehaviorParameter == value)
				{
					return;
				}
				isLocalListTypeBehaviorParameter = value;
				OnPropertyChanged(nameof(IsLocalListTypeBehaviorParameter));
			}
		}

		public ObservableCollection<ViewElementDisplayField> LocalDisplayFieldDetails => localDisplayFieldDetails;

		public ObservableCollection<TranslationKey> LocalTranslationKeys
		{
			get => localTranslationKeys;
			set
			{
				if (Equals(LocalTranslationKeys, value))
				{
					return;
				}
				localTranslationKeys = value;
				OnPropertyChanged(nameof(LocalTranslationKeys));
			}
		}

		public bool ParameterDataTypeFromRelatedEntity
		{
			get => parameterDataTypeFromRelatedEntity;
			set
			{
				if (parameterDataTypeFromRelatedEntity == value)
				{
					return;
				}
				parameterDataTypeFromRelatedEntity = value;
				OnPropertyChanged(nameof(ParameterDataTypeFromRelatedEntity));
			}
		}

		/// <summary>
		/// Created on first read and then reused.
		/// </summary>
		public EntityDefinitionPropertyDefaultValueCollection PropertyDefaultValues => propertyDefaultValues ?? (propertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection());

		public ViewElementResourceReferenceCollection ReferencedResources
		{
			get => referencedResources;
			set
			{
				if (Equals(referencedResources, value))
				{
					return;
				}
				referencedResources = value;
				OnPropertyChanged(nameof(ReferencedResources));
			}
		}

		public ViewElementUiActionCollection UiActions
		{
			get => uiActions;
			set
			{
				if (Equals(uiActions, value))
				{
					return;
				}
				uiActions = value;
				OnPropertyChanged(nameof(UiActions));
			}
		}

		public int UiActionsCount => 0;

		public string ViewElementDisplayName
		{
			get => viewElementDisplayName;
			set
			{
				if (string.Equals(viewElementDisplayName, value, StringComparison.Ordinal))
				{
					return;
				}
				viewElementDisplayName = value;
				OnPropertyChanged(nameof(ViewElementDisplayName));
			}
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// The clone gets the same Id, library data and missing-model index, keeps BasedOn and is
		/// flagged IsClone; it receives this instance's display field entries. Other settable state
		/// such as icons, description, namespace and flags is not carried over. Any failure is
		/// logged with this instance's ToString text and rethrown.
		/// </summary>
		public object Clone()
		{
			try
			{
				var clone = new MissingViewElementDefinition(Id, libraryDco, MissingModelIndex)
				{
					BasedOn = BasedOn,
					IsClone = true,
				};

				clone.LocalDisplayFieldDetails.AddRange(localDisplayFieldDetails);

				return clone;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating clone for [{0}]", this);
				throw;
			}
		}

		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
		}

		public TypeDefinitionAdapter CreateTypeDefinitionAdapter(BoundedContext.IOperatingContext operatingContext)
		{
			try
			{
				// The adapter is built only from the Id and the given operating context.
				return new MissingViewElementTypeDefinitionAdapter(Id, operatingContext);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
				throw;
			}
		}

		public void UpdateFrom(IModelDefinition sourceModelDefinition, BoundedContext.IOperatingContext operatingContext)
		{
		}

		public bool IsAny(params IViewElementDefinition[] viewElementDefinitions)
		{
			try
			{
				// Guard rejects the argument before the search.
				Guard.EmptyArgument(viewElementDefinitions, nameof(viewElementDefinitions));

				// Stops at the first candidate for which IsA is true; each candidate goes through
				// IsA's own null check.
				return viewElementDefinitions.Any(IsA);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if [{0}] is one of any view elements", this);
				throw;
			}
		}

		public bool DerivesFrom(IViewElementDefinition baseViewElementDefinition)
		{
			try
			{
				// Always false for this type, whatever base is passed.
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining derives from");
				throw;
			}
		}

		public IEnumerable<IInheritanceModel> FindDescendants(BoundedContext.IOperatingContext operatingContext)
		{
			try
			{
				// Always an empty sequence for this type.
				return Enumerable.Empty<IInheritanceModel>();
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "error finding descendents");
				throw;
			}
		}

		public bool IsA(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				// A null argument is rejected by Guard; the exception is logged and rethrown like
				// any other.
				Guard.NullArgument(viewElementDefinition, nameof(viewElementDefinition));

				// Identity is by Id alone, not by reference, so a different object with the same
				// Id matches.
				if (Id == viewElementDefinition.Id)
				{
					return true;
				}

				// Walks up through BasedOn until it reaches null. For example, if A is based on B
				// and B on C, A.IsA(C) fails the direct Id check, moves to B (no match), then to C
				// and returns true. The walk ends only at a null BasedOn, so the chain is expected
				// to be acyclic.
				for (var baseViewElementDefinition = BasedOn; baseViewElementDefinition != null; baseViewElementDefinition = baseViewElementDefinition.BasedOn)
				{
					if (baseViewElementDefinition.Id == viewElementDefinition.Id)
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "determining if [{0}] is a [{1}]", this, viewElementDefinition);
				throw;
			}
		}

		public void Refresh()
		{
		}

		public void RefreshProperties()
		{
		}

		public void RefreshCompatibilities()
		{
		}

		public void RefreshProperty(Identifier propertyId)
		{
		}

		public ViewElementDisplayField TryCreateDisplayField(string fieldName)
		{
			try
			{
				// Matches on exact, case-sensitive field name against the existing entries.
				var displayField = DisplayFieldDetails.FirstOrDefault(field => field.FieldName == fieldName);
				if (displayField == null)
				{
					// When no field exists, a default one is built with the "TextBox" argument and
					// the field name, and stored in LocalDisplayFieldDetails, so a second call
					// with the same name returns this same object instead of adding another.
					displayField = new ViewElementDisplayField(this, fieldName, "TextBox", fieldName, false, false);
					LocalDisplayFieldDetails.Add(displayField);
				}

				return displayField;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating missing display field on [{0}] with name [{1}] ", this, fieldName);
				throw;
			}
		}

		public override string ToString()
		{
			// Used as the {0} text in this class's exception log messages, so it shows model type,
			// name and namespace.
			return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Does nothing when no handler is subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
