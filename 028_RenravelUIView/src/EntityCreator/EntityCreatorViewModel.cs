/*
 * Backs a form that collects what a new entity or enumeration needs (target library, name,
 * category, namespace, optional localization country and optional source entity) and then opens
 * the matching editor. On navigation in, it reads the library id, namespace extension, enumeration
 * flag and category from the parameters and seeds the properties from them. Each editable setter
 * raises change notifications and re-evaluates the navigate command, whose can-execute check
 * enforces the required fields. Running the command first checks the name against entities, query
 * services, views and view elements, then opens the entity or enumeration editor in the primary
 * workspace and closes this view. Several lists are loaded from service singletons on first read
 * and cached in fields.
 */
namespace Renravel.UI.View.EntityCreator
{
	using System;
	using System.Collections.ObjectModel;
	using Renravel.Common.Identifiers;
	using Renravel.Infrastructure;
	using Renravel.Infrastructure.Composition;
	using Renravel.Infrastructure.Navigation;
	using Renravel.Infrastructure.UserInterface;
	using Renravel.Common;
	using MiriRa;
	using MiriRa.Entity;
	using MiriRa.Enumeration;
	using MiriRa.QueryService;
	using MiriRa.Taxonomy;
	using MiriRa.Project;
	using MiriRa.TypeDefinition;
	using MiriRa.View;
	using Renravel.UI.View.EntityEditor;
	using Renravel.UI.View.EnumerationEntityEditor;
	using Prism.Commands;
	using Prism.Regions;
	using System.Linq;

	/// <summary>
	/// The setters that call RaiseCanExecuteChanged need the command created in ConfigureCommands
	/// to exist before they run.
	/// </summary>
	public class EntityCreatorViewModel : ViewModelBase, IEntityCreatorViewModel
	{
		#region Constructors and Destructors
		public EntityCreatorViewModel(IEntityCreatorView view)
			: base(view)
		{ }
		#endregion

		#region IEntityCreatorViewModel Members

	    /// <summary>
	    /// When true, the can-execute check accepts an empty namespace extension.
	    /// </summary>
	    public bool IsImplementationProject
	        => ProjectDefinition.Current.ProjectType == Renravel.Dal.Interface.DataCarrier.Project.ProjectType.Implementation;

		
	    /// <summary>
	    /// Loaded once from the operating context's category tags, sorted and reduced to names, so
	    /// tags added later do not show up in this instance.
	    /// </summary>
	    public ObservableCollection<string> TagSuggestions
	    {
	        get
	        {
	            return tagSuggestions
                    ?? (tagSuggestions = TagAggregationService.RetrieveCategoryTags(base.OperatingContext).OrderBy(tag => tag.TagName).Select(tag => tag.TagName).ToObservable());
	        }
	    }

	    /// <summary>
	    /// Resolves the shared singleton on first read and keeps it for later reads.
	    /// </summary>
	    public ITagAggregationService TagAggregationService
	    {
	        get { return tagAggregationService ?? (tagAggregationService = MiriRa.Taxonomy.TagAggregationService.Current); }
	    }

	    /// <summary>
	    /// Not cached: each read builds a new list of the current library's localization keys, so
	    /// the LibraryDefinition setter has to raise change notification for it.
	    /// </summary>
	    public ObservableCollection<string> CountryCodes
		{
			get { return LibraryDefinition.LocalizationLibraries.Select(entry => entry.Key).ToObservable(); }
		}

		public string NamespaceExtension
		{
			get { return namespaceExtension; }
			set
			{
				if (string.Equals(namespaceExtension, value, StringComparison.Ordinal))
					return;

				this.OnPropertyChanging("NamespaceExtension");
				namespaceExtension = value;
				this.OnPropertyChanged("NamespaceExtension");
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public string CountryCode
		{
			get { return countryCode; }
			set
			{
				if (string.Equals(countryCode, value, StringComparison.Ordinal))
					return;

				this.OnPropertyChanging("CountryCode");
				countryCode = value;
				this.OnPropertyChanged("CountryCode");
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// False while no library is chosen or when the chosen library has no localization
		/// libraries.
		/// </summary>
		public bool IsLocalizationAvailable
		{
			get { return (this.LibraryDefinition != null) && LibraryDefinition.LocalizationLibraries.Any(); }
		}

		/// <summary>
		/// Holds only writable base libraries, meaning those without a localization country code,
		/// and loads them once. OnNavigatingTo picks the library by id from this list, so an id
		/// outside it makes First throw.
		/// </summary>
		public ObservableCollection<ILibraryDefinition> LibraryDefinitions
		{
			get
			{
				return libraryDefinitions ?? (libraryDefinitions = LibraryDefinitionService.Current
					.RetrieveLibraries()
					.Where(library => !library.IsReadOnly && (library.LocalizationCountryCode == null))
					.ToObservable());
			}
		}

		/// <summary>
		/// Enumeration definitions are filtered out here; they are listed separately in
		/// EnumerationEntityDefinitions.
		/// </summary>
		public ObservableCollection<IEntityDefinition> EntityDefinitions
		{
			get
			{
				return entityDefinitions
					?? (entityDefinitions = EntityDefinitionService.Current
						.RetrieveDefinitions(this.OperatingContext)
						.Where(entity => !(entity is EnumerationEntityDefinition))
						.ToObservable());
			}
		}

		public ObservableCollection<IEntityDefinition> AvailableBaseEntities
		{
			get { return availableBaseEntities; }
			set
			{
				this.OnPropertyChanging("AvailableBaseEntities");
				if (object.Equals(this.AvailableBaseEntities, value)) return;
				availableBaseEntities = value;
				this.OnPropertyChanged("AvailableBaseEntities");
			}
		}

		/// <summary>
		/// The source entity for a non-enumeration; it is sent to the entity editor as
		/// BasedOnEntityId.
		/// </summary>
		public IEntityDefinition ModeledFrom
		{
			get { return modeledFrom; }
			set
			{
				if (object.Equals(modeledFrom, value)) return;
				this.OnPropertyChanging("ModeledFrom");
				modeledFrom = value;
				this.OnPropertyChanged("ModeledFrom");
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsLocalized
		{
			get { return isLocalized; }
			set
			{
				if (this.isLocalized == value)
					return;

				this.OnPropertyChanging("IsLocalized");
				this.isLocalized = value;
				this.OnPropertyChanged("IsLocalized");

				// Turning localization off clears the country so that a leftover code cannot
				// choose a localization library at execute time.
				if (!isLocalized)
					this.CountryCode = null;

				this.NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsModeledFromAnotherEntity
		{
			get { return isModeledFromAnotherEntity; }
			set
			{
				if (isModeledFromAnotherEntity == value)
					return;

				this.OnPropertyChanging("IsModeledFromAnotherEntity");
				this.isModeledFromAnotherEntity = value;
				this.OnPropertyChanged("IsModeledFromAnotherEntity");

				// Both sources are cleared together, and clearing MergedFrom also empties
				// EntityName through its setter.
				if (!isModeledFromAnotherEntity)
				{
					ModeledFrom = null;
					MergedFrom = null;
				}

				this.NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public string EntityName
		{
			get { return entityName; }
			set
			{
				if (entityName == value)
					return;

				this.OnPropertyChanging("EntityName");
				this.entityName = value;
				this.OnPropertyChanged("EntityName");
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public string CategoryName
		{
			get { return categoryName; }
			set
			{
				if (string.Equals(categoryName, value, StringComparison.Ordinal))
					return;

				this.OnPropertyChanging("CategoryName");
				categoryName = value;
				this.OnPropertyChanged("CategoryName");
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Changing the library invalidates everything derived from it: dependent properties are
		/// notified, the enumeration cache is dropped, localization and country are reset, the
		/// namespace root becomes the library name and the extension is emptied.
		/// </summary>
		public ILibraryDefinition LibraryDefinition
		{
			get { return libraryDefinition; }
			set
			{
				if (object.Equals(libraryDefinition, value)) return;

				this.OnPropertyChanging("CountryCodes");
				this.OnPropertyChanging("IsLocalizationAvailable");
				this.OnPropertyChanging("EnumerationEntityDefinitions");
				this.OnPropertyChanging("LibraryDefinition");
				libraryDefinition = value;
				// Setting the cache to null makes the next read of EnumerationEntityDefinitions
				// query the new library's context.
				enumerationEntityDefinitions = null;
				this.OnPropertyChanged("NamespaceRoot");
				this.OnPropertyChanged("CountryCodes");
				this.OnPropertyChanged("IsLocalizationAvailable");
				this.OnPropertyChanged("EnumerationEntityDefinitions");
				this.OnPropertyChanged("LibraryDefinition");
				// The IsLocalized setter clears CountryCode only when the flag actually changes,
				// so CountryCode is also reset directly for the case where it was already false.
				IsLocalized = false;
				CountryCode = null;
				NamespaceRoot = libraryDefinition.Name;
				NamespaceExtension = string.Empty;
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public string NamespaceRoot
		{
			get { return namespaceRoot; }
			set
			{
				if (string.Equals(namespaceRoot, value, StringComparison.Ordinal))
					return;

				this.OnPropertyChanging("NamespaceRoot");
				namespaceRoot = value;
				this.OnPropertyChanged("NamespaceRoot");
			}
		}

		public DelegateCommand NavigateToEntityEditorCommand
		{
			get { return navigateToEntityEditorCommand; }
			set
			{
				if (object.Equals(navigateToEntityEditorCommand, value)) return;

				this.OnPropertyChanging("NavigateToEntityEditorCommand");
				navigateToEntityEditorCommand = value;
				this.OnPropertyChanged("NavigateToEntityEditorCommand");
			}
		}

		public ObservableCollection<IEntityDefinition> EnumerationEntityDefinitions
		{
			get
			{
				// The list is cached on first read. It is filled from the library set at that
				// moment and is rebuilt on the next read after the library changes.
				return enumerationEntityDefinitions
					?? (enumerationEntityDefinitions = EntityDefinitionService.Current
						.RetrieveDefinitions(LibraryDefinition.Context)
						.Where(entity => entity is EnumerationEntityDefinition)
						.ToObservable());
			}
		}

		/// <summary>
		/// Used as the source for enumerations. Choosing one copies its name into EntityName, and
		/// clearing it sets EntityName to empty; IsMerged is derived from it and is therefore
		/// notified with it.
		/// </summary>
		public IEntityDefinition MergedFrom
		{
			get { return mergedFrom; }
			set
			{
				if (object.Equals(mergedFrom, value)) return;

				this.OnPropertyChanging("IsMerged");
				this.OnPropertyChanging("MergedFrom");
				mergedFrom = value;
				this.OnPropertyChanged("IsMerged");
				this.OnPropertyChanged("MergedFrom");

				EntityName = mergedFrom == null ? string.Empty : mergedFrom.Name;
				NavigateToEntityEditorCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsMerged { get { return MergedFrom != null; } }

		public bool IsUnitTestEntity
		{
			get { return this.isUnitTestEntity; }
			set
			{
				if (this.isUnitTestEntity == value)
					return;

				this.OnPropertyChanging("IsUnitTestEntity");
				this.isUnitTestEntity = value;
				this.OnPropertyChanged("IsUnitTestEntity");
			}
		}

		public bool IsEnumeration
		{
			get { return this.isEnumeration; }
			set
			{
				if (this.isEnumeration == value)
					return;

				this.OnPropertyChanging("IsEnumeration");
				this.isEnumeration = value;
				this.OnPropertyChanged("IsEnumeration");
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Binds execution and the can-execute check to one command that every relevant setter
		/// refreshes.
		/// </summary>
		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();
			this.NavigateToEntityEditorCommand = new DelegateCommand(
				ExecuteNavigateToEntityEditorCommand,
				CanExecuteNavigateToEntityEditorCommand);
		}

		/// <summary>
		/// The order matters: setting the library resets the namespace and localization, and only
		/// after that are the namespace and other values from the parameters applied over those
		/// defaults.
		/// </summary>
		protected override void OnNavigatingTo(NavigationContext navigationContext)
		{
			base.OnNavigatingTo(navigationContext);
			var parameters = new EntityCreatorNavigationParameters(navigationContext.Parameters);
			this.LibraryDefinition = this.LibraryDefinitions.First(library => library.Id == parameters.LibraryId);
			this.SplitOutNamespaceAndSetProperties(parameters.NamespaceExtension);
			this.IsEnumeration = parameters.IsEnumeration;
			this.CategoryName = parameters.CategoryName;
		}

		/// <summary>
		/// NamespaceInfo splits the incoming extension against the library. Its root is stored as
		/// is, and a non-empty extension gets a leading dot: an extension of "Orders" is stored as
		/// ".Orders", while an empty one stays empty.
		/// </summary>
		private void SplitOutNamespaceAndSetProperties(string namespaceExtension)
		{
			var actual = new NamespaceInfo(
				namespaceExtension,
				this.LibraryDefinition,
				ModelType.Entity);

			this.NamespaceRoot = actual.NamespaceRoot;
			string prefix = actual.NamespaceExtension.IsNotEmpty() ? "." : string.Empty;
			this.NamespaceExtension = prefix + actual.NamespaceExtension;
		}

		/// <summary>
		/// A null result is passed to the editor when no source entity is chosen.
		/// </summary>
		private Identifier GetModeledFromId()
		{
			if (ModeledFrom == null)
				return null;
			return ModeledFrom.Id;
		}

		/// <summary>
		/// For unit-test entities the stored NamespaceExtension itself is changed by prefixing it
		/// with "UnitTest.TestCase": ".Orders" becomes "UnitTest.TestCase.Orders". The result is
		/// then built against the given library, which may be a localization library.
		/// </summary>
		private NamespaceInfo BuildNamespaceInfo(ILibraryDefinition library)
		{
			if (this.IsUnitTestEntity)
				this.NamespaceExtension = "UnitTest.TestCase" + this.NamespaceExtension;
			return new NamespaceInfo(this.NamespaceExtension, library, ModelType.Entity);
		}

		/// <summary>
		/// Runs the checks in order and stops at the first failure, which shows a warning dialog
		/// and returns false; true means every check passed. The model type word is used only in
		/// the messages after the first one.
		/// </summary>
		private bool ValidateUniqueName()
		{
			var modelTypeDescription = "Entity";
			if (this.IsEnumeration)
				modelTypeDescription = "Enumeration";

			if (EntityDefinitionService.Current.IsDuplicateName(this.EntityName, this.LibraryDefinition, base.OperatingContext))
			{
				ConfirmationDialogService.Current.Show(
					ConfirmationType.Warning,
					"An Entity or an Enumeration named " + this.EntityName + " already exists.",
					"Enter a unique name and try again.");
				return false;
			}

			// The comparison with the library name is an ordinal, case-sensitive string equality.
			if (EntityName == LibraryDefinition.Name)
			{
				ConfirmationDialogService.Current.Show(
					ConfirmationType.Warning,
					"An " + modelTypeDescription + " cannot be named the same as the Project ("
						+ EntityName + ").",
					"Enter a different name and try again.");
				return false;
			}

			if (QueryServiceDefinitionService.Current.IsDuplicateName(EntityName, LibraryDefinition, base.OperatingContext))
			{
				ConfirmationDialogService.Current.Show(
					ConfirmationType.Warning,
					"An " + modelTypeDescription + " cannot be named " + EntityName + " since there is a Query Service named the same.",
					"Enter a unique name and try again.");
				return false;
			}

			if (ViewDefinitionService.Current.IsDuplicateName(EntityName, LibraryDefinition, base.OperatingContext))
			{
				ConfirmationDialogService.Current.Show(
					ConfirmationType.Warning,
					"An " + modelTypeDescription + " cannot be named " + EntityName + " since there is a View named the same.",
					"Enter a unique name and try again.");
				return false;
			}

			if (ViewElementDefinitionService.Current.IsDuplicateName(EntityName, LibraryDefinition, base.OperatingContext))
			{
				ConfirmationDialogService.Current.Show(
					ConfirmationType.Warning,
					"An " + modelTypeDescription + " cannot be named " + EntityName + " since there is a View Element named the same.",
					"Enter a unique name and try again.");
				return false;
			}

			return true;
		}

		#region Reactive methods

		/// <summary>
		/// Gates the command. It requires a library, a name and a category, and it requires a
		/// namespace extension unless this is an implementation project. The category may not equal
		/// the project name, a localized entity needs a country, and a modeled one needs its
		/// source.
		/// </summary>
		private bool CanExecuteNavigateToEntityEditorCommand()
		{
			if (this.LibraryDefinition == null)
				return false;
			if (string.IsNullOrEmpty(this.EntityName))
				return false;
			if (string.IsNullOrEmpty(this.CategoryName))
				return false;
			if (!IsImplementationProject && string.IsNullOrEmpty(this.NamespaceExtension))
				return false;
			if (CategoryName == ProjectDefinition.Current.Name)
				return false;
			if (this.IsLocalized && this.CountryCode == null)
				return false;
			// The required source depends on the kind being created. With modeling on and
			// IsEnumeration true, a null MergedFrom disables the command even when ModeledFrom is
			// set; for entities it is the reverse.
			if (this.IsModeledFromAnotherEntity && ((!IsEnumeration && ModeledFrom == null) || (IsEnumeration && MergedFrom == null)))
				return false;
			return true;
		}

		/// <summary>
		/// Does nothing visible beyond the warning when validation fails, which leaves the form
		/// open for correction.
		/// </summary>
		private void ExecuteNavigateToEntityEditorCommand()
		{
			if (this.ValidateUniqueName())
			{
				// A country code selects the localization library under that key, drawn from the
				// same keys that CountryCodes lists; otherwise the base library is used, and its
				// id goes to the editor.
				var library = this.CountryCode.IsEmpty()
					? this.LibraryDefinition
					: this.LibraryDefinition.LocalizationLibraries[this.CountryCode];

				// Entities and enumerations open different editors with different parameter types:
				// entities carry a base entity id and enumerations a merged-from id.
				if (!IsEnumeration)
				{
					NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, EntityEditor.IEntityEditorViewModel>(
						RegionNames.PrimaryWorkSpace,
						new EntityEditorNavigationParameters(library.Id)
						{
							Name = EntityName,
							NamespaceExtension = this.BuildNamespaceInfo(library).NamespaceExtension,
							BasedOnEntityId = GetModeledFromId(),
							CategoryName = this.CategoryName
						});
				}
				else
				{
					NavigationService.Current.NavigateTo<EnumerationEntityEditorNavigationParameters, EnumerationEntityEditor.IEnumerationEntityEditorViewModel>(
					   RegionNames.PrimaryWorkSpace,
					   new EnumerationEntityEditorNavigationParameters(library.Id)
					   {
						   Name = EntityName,
						   NamespaceExtension = this.BuildNamespaceInfo(library).NamespaceExtension,
						   MergedFromId = this.MergedFrom != null ? MergedFrom.Id : null,
						   CategoryName = this.CategoryName
					   });
				}

				// The form is closed only after navigation has been requested, so it stays open
				// after a failed validation.
				this.ExecuteCloseCommand();
			}
		}

		#endregion

		#endregion

		#region Fields

		private ObservableCollection<string> tagSuggestions;
		private ITagAggregationService tagAggregationService;
		private string namespaceExtension;
		private string countryCode;
		private ObservableCollection<IEntityDefinition> entityDefinitions;
		private string categoryName;
		/// <summary>
		/// Null means the list is reloaded on the next read; the LibraryDefinition setter resets it
		/// to null.
		/// </summary>
		private ObservableCollection<IEntityDefinition> enumerationEntityDefinitions;
		private string entityName;
		private ObservableCollection<IEntityDefinition> availableBaseEntities;
		private IEntityDefinition modeledFrom;
		private bool isLocalized;
		private bool isModeledFromAnotherEntity;
		private ILibraryDefinition libraryDefinition;
		private ObservableCollection<ILibraryDefinition> libraryDefinitions;
		private string namespaceRoot;
		/// <summary>
		/// Assigned in ConfigureCommands.
		/// </summary>
		private DelegateCommand navigateToEntityEditorCommand;
		private IEntityDefinition mergedFrom;
		private bool isUnitTestEntity;
		private bool isEnumeration;
		#endregion
	}
}
