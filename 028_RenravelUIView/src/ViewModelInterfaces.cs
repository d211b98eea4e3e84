/*
 * Declares the enumerations and view-model contracts for the editor, creator, explorer and home
 * screens, spread over several namespaces in one source. Every interface restates the same base
 * set: IViewModel, notification both before and after a property changes, Prism's IActiveAware and
 * INavigationAware, and IDisposable, so any implementation is bindable, navigable and disposable.
 * Many also take a typed navigation payload through IAcceptsParameters<T>. User actions are
 * exposed as Prism DelegateCommand properties rather than methods. Nothing here holds state or
 * logic; implementations supply all behavior.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
using Renravel.UI.View.ProcessExplorer;
using Prism;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View
{
	/// <summary>
	/// Invalid is listed first, so it takes the value 0. It is what default(ModelEditorTabItemType)
	/// and an unassigned field of this type hold, so a tab kind that was never set reads as Invalid
	/// rather than PropertyList.
	/// </summary>
	public enum ModelEditorTabItemType
	{
		Invalid,
		PropertyList,
		BehaviorList,
		TemplateList,
		Diagram,
		TagList,
		EventList,
		Data,
		EnumerationList,
		OptionList,
		DisplayFieldList,
		UnitTestResultsSummary,
		AdvancedUnitTestResults,
		ExceptionErrors,
		Query,
		Reference,
		DataTransfer,
		/// <summary>
		/// A member appended after Security gets the next integer. Inserting one earlier shifts the
		/// numeric value of every later member, which matters wherever these values are stored or
		/// compared as numbers.
		/// </summary>
		Security
	}
}
namespace Renravel.UI.View.BuildProject
{
	/// <summary>
	/// Default is first and so is the zero value; a BuildType left unassigned, or produced by
	/// default(BuildType), reads as Default. The members carry implicit values 0 through 3 in
	/// declaration order.
	/// </summary>
	public enum BuildType
	{
		Default,
		Test,
		Preview,
		Deployment
	}

	/// <summary>
	/// Build screen contract; it also implements IProjectProviderViewModel and takes its navigation
	/// payload typed as BuildProjectNavigationParameters.
	/// </summary>
	public interface IBuildProjectViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<BuildProjectNavigationParameters>, IProjectProviderViewModel
	{
		Boolean DefaultViewExists
		{
			get;
			set;
		}

		/// <summary>
		/// Both error commands expose only a getter, so callers cannot swap the command object.
		/// Each takes the RenravelErrorDetail being acted on, which a binding passes in as the
		/// command parameter.
		/// </summary>
		DelegateCommand<RenravelErrorDetail> NavigateToErrorSourceCommand
		{
			get;
		}

		DelegateCommand<RenravelErrorDetail> GoatSodaErrorSearchCommand
		{
			get;
		}

		/// <summary>
		/// Being an event, outside code can only add or remove handlers, not raise it, so
		/// completion is signalled solely by the implementation.
		/// </summary>
		event EventHandler<BuildCompleteEventArgs> BuildComplete;
	}
}
namespace Renravel.UI.View.DataTransferCreator
{
	/// <summary>
	/// Creation screen contract whose name and category are plain settable strings;
	/// NavigateToDataTransferEditorCommand is the declared way onward.
	/// </summary>
	public interface IDataTransferCreatorViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<DataTransferCreatorNavigationParameters>
	{
		String CategoryName
		{
			get;
			set;
		}

		DelegateCommand NavigateToDataTransferEditorCommand
		{
			get;
			set;
		}

		String DataTransferName
		{
			get;
			set;
		}

		ITagAggregationService TagAggregationService
		{
			get;
		}

		/// <summary>
		/// Get-only: the collection instance is fixed for consumers, so bound lists follow
		/// additions and removals through ObservableCollection notifications rather than through a
		/// new instance.
		/// </summary>
		ObservableCollection<String> TagSuggestions
		{
			get;
		}
	}
}
namespace Renravel.UI.View.DataTransferEditor
{
	/// <summary>
	/// Diagram panel typed to IDataTransferDefinition through the generic model-editor component
	/// interface. Its own members mirror IEntityDetailDiagramViewModel apart from the node type
	/// passed to NodeNavigationCommand.
	/// </summary>
	public interface IDataTransferDetailDiagramViewModel : IDataTransferEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IDataTransferDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand ArrangeDiagramCommand
		{
			get;
			set;
		}

		/// <summary>
		/// The contract puts no range on the size values; NaN, negative or zero sizes are not
		/// excluded by the types.
		/// </summary>
		Double DiagramHeight
		{
			get;
			set;
		}

		Double DiagramWidth
		{
			get;
			set;
		}

		DelegateCommand ExpandCommand
		{
			get;
			set;
		}

		Boolean IsExpanded
		{
			get;
			set;
		}

		DelegateCommand<DataTransferGraphNode> NodeNavigationCommand
		{
			get;
			set;
		}

		/// <summary>
		/// Takes no arguments and returns nothing, so whatever it loads from must already be
		/// available to the implementation before the call, and results show up only through
		/// property notifications.
		/// </summary>
		void LoadDiagram();
	}

	/// <summary>
	/// Data transfer editor screen; besides the shared editor base it provides library and project
	/// context through ILibraryProviderViewModel and IProjectProviderViewModel.
	/// </summary>
	public interface IDataTransferEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<DataTransferEditorNavigationParameters>
	{
		Boolean IsTargetNamespaceAvailable
		{
			get;
		}

		/// <summary>
		/// Tab switching is pushed in by a call rather than bound to a property, so the view
		/// forwards each selection change of its tab control here with the newly selected item.
		/// </summary>
		void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedEditorTabItem);
	}
}
namespace Renravel.UI.View.DeploymentEnvironments
{
	/// <summary>
	/// Environment editor contract; most members are plain get/set values, while the two password
	/// properties are write-only and IsUpdate is read-only.
	/// </summary>
	public interface IEnvironmentEditorViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<EnvironmentEditorNavigationParameters>
	{
		String AzurePublishSettingsFile
		{
			get;
			set;
		}

		String AzurePublishSettingsFileContent
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike the get-only collections elsewhere in this file, both Azure lists can be replaced
		/// wholesale, so a binding picks up a new instance only through PropertyChanged.
		/// </summary>
		ObservableCollection<AzureSubscription> AzureSubscriptions
		{
			get;
			set;
		}

		ObservableCollection<AzureSqlServer> AzureSqlServers
		{
			get;
			set;
		}

		String AzureWebSite
		{
			get;
			set;
		}

		String DatabaseName
		{
			get;
			set;
		}

		/// <summary>
		/// Write-only: with no getter, the SecureString can be handed in but never read back
		/// through this interface. Whether a value was supplied is visible only through other
		/// members such as IsDatabasePasswordChanged.
		/// </summary>
		SecureString DatabasePassword
		{
			set;
		}

		String DatabaseServerName
		{
			get;
			set;
		}

		String DatabaseUserName
		{
			get;
			set;
		}

		DelegateCommand<CustomSettingEntryViewItem> DeleteSettingEntryCommand
		{
			get;
			set;
		}

		DelegateCommand<CorsSettingEntryViewItem> DeleteCorsEntryCommand
		{
			get;
			set;
		}

		DeploymentType DeploymentType
		{
			get;
			set;
		}

		String Description
		{
			get;
			set;
		}

		Boolean IsDatabasePasswordChanged
		{
			get;
			set;
		}

		Boolean IsDefault
		{
			get;
			set;
		}

		Boolean IsRemotePasswordChanged
		{
			get;
			set;
		}

		Boolean IsShared
		{
			get;
			set;
		}

		/// <summary>
		/// Read-only to consumers; its value is set inside the implementation.
		/// </summary>
		Boolean IsUpdate
		{
			get;
		}

		/// <summary>
		/// Same write-only pattern as DatabasePassword; IsRemotePasswordChanged is the readable
		/// member beside it.
		/// </summary>
		SecureString RemotePassword
		{
			set;
		}

		String RemotePortNumber
		{
			get;
			set;
		}

		String RemoteUserName
		{
			get;
			set;
		}

		String WebServer
		{
			get;
			set;
		}

		String WebSite
		{
			get;
			set;
		}

		Boolean HasWebConfigParameterProviders
		{
			get;
			set;
		}

		/// <summary>
		/// Keyed by string. Assigning a new dictionary replaces the whole set, and reading the
		/// indexer with a key that is absent throws KeyNotFoundException.
		/// </summary>
		Dictionary<String, EnvironmentWebConfigParameter> WebConfigParameters
		{
			get;
			set;
		}

		/// <summary>
		/// A List rather than an ObservableCollection, so adding or removing entries raises no
		/// collection-change notification; only assigning a new list can be announced.
		/// </summary>
		List<EnvironmentWebConfigMimeMap> WebConfigMimeMaps
		{
			get;
			set;
		}

		DelegateCommand GetAzurePublishSettingsFileCommand
		{
			get;
			set;
		}
	}
}
namespace Renravel.UI.View.EntityCreator
{
	/// <summary>
	/// Entity creation contract; the country code, entity definition, library definition and tag
	/// suggestion lists are get-only, while AvailableBaseEntities can also be replaced.
	/// </summary>
	public interface IEntityCreatorViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<EntityCreatorNavigationParameters>
	{
		ObservableCollection<IEntityDefinition> AvailableBaseEntities
		{
			get;
			set;
		}

		String CategoryName
		{
			get;
			set;
		}

		String CountryCode
		{
			get;
			set;
		}

		ObservableCollection<String> CountryCodes
		{
			get;
		}

		ObservableCollection<IEntityDefinition> EntityDefinitions
		{
			get;
		}

		String EntityName
		{
			get;
			set;
		}

		Boolean IsImplementationProject
		{
			get;
		}

		Boolean IsLocalizationAvailable
		{
			get;
		}

		Boolean IsLocalized
		{
			get;
			set;
		}

		/// <summary>
		/// IsModeledFromAnotherEntity and ModeledFrom are independent settable members. The
		/// contract does not tie them together, so an implementation can hold a ModeledFrom value
		/// while the flag is false.
		/// </summary>
		Boolean IsModeledFromAnotherEntity
		{
			get;
			set;
		}

		ILibraryDefinition LibraryDefinition
		{
			get;
			set;
		}

		ObservableCollection<ILibraryDefinition> LibraryDefinitions
		{
			get;
		}

		IEntityDefinition ModeledFrom
		{
			get;
			set;
		}

		String NamespaceExtension
		{
			get;
			set;
		}

		String NamespaceRoot
		{
			get;
			set;
		}

		DelegateCommand NavigateToEntityEditorCommand
		{
			get;
			set;
		}

		ITagAggregationService TagAggregationService
		{
			get;
		}

		ObservableCollection<String> TagSuggestions
		{
			get;
		}
	}
}
namespace Renravel.UI.View.EntityEditor
{
	/// <summary>
	/// Generic behavior-list panel; the constraint limits TModelDefinition to reference types
	/// implementing IModelDefinition.
	/// </summary>
	public interface IBehaviorListEditorViewModel<TModelDefinition> : Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<TModelDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IBehaviorListEditorViewModelBase where TModelDefinition : class, IModelDefinition
	{
		/// <summary>
		/// A settable Action, so it can be null or replaced at any time; invoking it unguarded
		/// while none is assigned throws NullReferenceException.
		/// </summary>
		Action AdditionalInitializationAction
		{
			get;
			set;
		}

		/// <summary>
		/// Request to edit one behavior, identified by the Identifier passed in; it returns
		/// nothing, so success or failure is not reported to the caller.
		/// </summary>
		void ExternalEditBehaviorRequest(Identifier processId);
	}

	public interface IEntityDetailDiagramViewModel : Renravel.UI.Common.UserControls.EntityEditorComponent.IEntityEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IEntityDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand ArrangeDiagramCommand
		{
			get;
			set;
		}

		Double DiagramHeight
		{
			get;
			set;
		}

		Double DiagramWidth
		{
			get;
			set;
		}

		DelegateCommand ExpandCommand
		{
			get;
			set;
		}

		Boolean IsExpanded
		{
			get;
			set;
		}

		DelegateCommand<EntityGraphNode> NodeNavigationCommand
		{
			get;
			set;
		}

		void LoadDiagram();
	}

	/// <summary>
	/// Entity editor screen carrying the entity's own fields plus the base-entity choice, with tab
	/// changes arriving through HandleEntityEditorTabControlOnSelectionChanged.
	/// </summary>
	public interface IEntityEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<EntityEditorNavigationParameters>
	{
		Action AdditionalInitializationAction
		{
			get;
			set;
		}

		/// <summary>
		/// BaseEntities is get-only while BaseEntity and IsDerived are settable. The contract does
		/// not require BaseEntity to be a member of BaseEntities, or IsDerived to agree with a null
		/// BaseEntity.
		/// </summary>
		ObservableCollection<IEntityDefinition> BaseEntities
		{
			get;
		}

		IEntityDefinition BaseEntity
		{
			get;
			set;
		}

		String Description
		{
			get;
			set;
		}

		IEntityDefinition EntityDefinition
		{
			get;
			set;
		}

		Boolean IsDerived
		{
			get;
			set;
		}

		String Name
		{
			get;
			set;
		}

		String NamespaceExtension
		{
			get;
			set;
		}

		String NamespaceRoot
		{
			get;
			set;
		}

		void ExternalEditTemplateRequest(Identifier id);

		void HandleEntityEditorTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem);
	}

	/// <summary>
	/// Through IPropertyEditorViewModel&lt;IEntityDefinition&gt; it also has the generic
	/// ModelDefinition property, which compiles only because IEntityDefinition meets that
	/// interface's class and IPropertiesProviderModelDefinition constraints.
	/// </summary>
	public interface IEntityPropertyEditorViewModel : IPropertyEditorViewModel<IEntityDefinition>, IPropertyEditorViewModelBase, IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		Renravel.UI.Common.UserControls.EntityEditorComponent.IEntityEditorComponentSource SourceEditor
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Event editor holding a ChangeMonitor, the entity definition and the event, each replaceable
	/// through a setter.
	/// </summary>
	public interface IEventEditorViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		ChangeMonitor ChangeMonitor
		{
			get;
			set;
		}

		IEntityDefinition EntityDefinition
		{
			get;
			set;
		}

		EventDefinition Event
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Every command takes the IEntityDataItem it acts on, so one command object serves all rows
	/// and the bound item arrives as the command parameter.
	/// </summary>
	public interface IEventListEditorViewModel : Renravel.UI.Common.UserControls.EntityEditorComponent.IEntityEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IEntityDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand<IEntityDataItem> DeleteCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> DeleteRedoCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> DeleteReversalCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> EditCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> NavigateToForwardProcessCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> NavigateToRedoProcessCommand
		{
			get;
			set;
		}

		DelegateCommand<IEntityDataItem> NavigateToReversalProcessCommand
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Process template editor; OwnerEntity is read-only, while the process name and input/output
	/// variables are settable.
	/// </summary>
	public interface IProcessTemplateEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IAcceptsParameters<ProcessTemplateEditorNavigationParameters>
	{
		DelegateCommand AddUpdateCommand
		{
			get;
			set;
		}

		DelegateCommand ClearCommand
		{
			get;
			set;
		}

		IEntityDefinition OwnerEntity
		{
			get;
		}

		/// <summary>
		/// Settable ObservableCollection: rows can change in place with collection notifications,
		/// or the whole list can be replaced with a property change.
		/// </summary>
		ObservableCollection<Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor.ProcessVariableData> ProcessInputOutputVariables
		{
			get;
			set;
		}

		String ProcessName
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Non-generic property editor members, so code can work with a property editor without knowing
	/// its model type; IPropertyEditorViewModel&lt;T&gt; adds only ModelDefinition on top.
	/// </summary>
	public interface IPropertyEditorViewModelBase : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		Boolean AllowRelationships
		{
			get;
		}

		/// <summary>
		/// DataTypes is get-only and SelectedDataType settable; nothing in the contract forces the
		/// selection to come from DataTypes or to be non-null.
		/// </summary>
		ObservableCollection<ITypeDefinition> DataTypes
		{
			get;
		}

		Boolean IsInherited
		{
			get;
			set;
		}

		Boolean IsList
		{
			get;
			set;
		}

		Boolean IsRelationship
		{
			get;
			set;
		}

		Boolean IsRequired
		{
			get;
			set;
		}

		String Name
		{
			get;
			set;
		}

		EntityDefinitionProperty Property
		{
			get;
			set;
		}

		ITypeDefinition SelectedDataType
		{
			get;
			set;
		}

		/// <summary>
		/// The Supports flags and AllowRelationships are get-only, so consumers read them and only
		/// the implementation determines them.
		/// </summary>
		Boolean SupportsContractName
		{
			get;
		}

		Boolean SupportsContractType
		{
			get;
		}

		Boolean SupportsDefaultValue
		{
			get;
		}
	}

	/// <summary>
	/// TModelDefinition must be a reference type implementing IPropertiesProviderModelDefinition;
	/// IEntityPropertyEditorViewModel, for example, closes it with IEntityDefinition.
	/// </summary>
	public interface IPropertyEditorViewModel<TModelDefinition> : IPropertyEditorViewModelBase, IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging where TModelDefinition : class, IPropertiesProviderModelDefinition
	{
		TModelDefinition ModelDefinition
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Tag editor over a Tag, its TagType, a TagCollection and a LibraryDco, with an AllowIcon
	/// switch, all settable.
	/// </summary>
	public interface ITagEditorViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		Boolean AllowIcon
		{
			get;
			set;
		}

		LibraryDco LibraryDco
		{
			get;
			set;
		}

		Tag Tag
		{
			get;
			set;
		}

		TagType TagType
		{
			get;
			set;
		}

		TagCollection Tags
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Add is the zero value, so an unassigned PropertyChangeType reads as Add; the values run 0, 1
	/// and 2 in declaration order.
	/// </summary>
	public enum PropertyChangeType
	{
		Add,
		Edit,
		Delete
	}
}
namespace Renravel.UI.View.EnumerationEntityEditor
{
	/// <summary>
	/// BaseEnumeration is typed as IEntityDefinition, the same type used for ordinary entities
	/// elsewhere in this file.
	/// </summary>
	public interface IEnumerationEntityEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<EnumerationEntityEditorNavigationParameters>
	{
		IEntityDefinition BaseEnumeration
		{
			get;
			set;
		}

		void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem);
	}

	public interface IEnumerationEntryListEditorViewModel : Renravel.UI.Common.UserControls.EntityEditorComponent.IEntityEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IEntityDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand<IEntityDataItem> DeleteCommand
		{
			get;
			set;
		}

		DelegateCommand ExpandCommand
		{
			get;
			set;
		}

		Boolean IsExpanded
		{
			get;
			set;
		}

		/// <summary>
		/// The signature matches the EventHandler delegate, so the method group can be subscribed
		/// directly to any event of type EventHandler as well as called.
		/// </summary>
		void SynchronizeEnumerations(Object sender, EventArgs eventArgs);
	}
}
namespace Renravel.UI.View.ExceptionPresenter
{
	/// <summary>
	/// All of its own members are get-only, so the view reads the text and stack trace and changes
	/// state only through ToggleDetailVisibilityCommand.
	/// </summary>
	public interface IExceptionViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		String DetailsButtonText
		{
			get;
		}

		String StackTrace
		{
			get;
		}

		DelegateCommand ToggleDetailVisibilityCommand
		{
			get;
		}
	}
}
namespace Renravel.UI.View.ExternalProcessEditor
{
	/// <summary>
	/// IsEditMode is get-only, fixed by the implementation rather than by the view.
	/// </summary>
	public interface IExternalProcessEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<ExternalProcessEditorNavigationParameters>
	{
		Boolean IsEditMode
		{
			get;
		}
	}
}
namespace Renravel.UI.View.ExternalProcessExplorer
{
	/// <summary>
	/// NavigateToModelCommand receives a CallableModelHierarchicalNode as its parameter, and
	/// DiagramModel can be replaced wholesale.
	/// </summary>
	public interface IExternalProcessExplorerViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<ExternalProcessExplorerNavigationParameters>
	{
		IHierarchicalDiagramModel DiagramModel
		{
			get;
			set;
		}

		DelegateCommand<CallableModelHierarchicalNode> NavigateToModelCommand
		{
			get;
			set;
		}
	}
}
namespace Renravel.UI.View.ExternalReferenceEditor
{
	/// <summary>
	/// Adding takes no parameter, while delete and navigate take the IDataTransferDefinition they
	/// act on.
	/// </summary>
	public interface IExternalReferenceDataTransferListEditorViewModel : Renravel.UI.View.ExternalReferenceEditor.IExternalReferenceEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IExternalReferenceDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand AddDataTransferCommand
		{
			get;
			set;
		}

		DelegateCommand<IDataTransferDefinition> DeleteDataTransferCommand
		{
			get;
			set;
		}

		DelegateCommand<IDataTransferDefinition> NavigateToDataTransferCommand
		{
			get;
			set;
		}
	}

	/// <summary>
	/// As with the data transfer editor, tab selection is pushed in through a method call rather
	/// than a bound property.
	/// </summary>
	public interface IExternalReferenceEditorViewModel : IEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<ExternalReferenceEditorNavigationParameters>
	{
		void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem);
	}
}
namespace Renravel.UI.View.ExternalReferenceEditor.ExternalBehaviorListEditor
{
	/// <summary>
	/// The add command takes no parameter, and the other three take the IExternalProcessDefinition
	/// they apply to.
	/// </summary>
	public interface IExternalReferenceBehaviorListEditorViewModel : Renravel.UI.View.ExternalReferenceEditor.IExternalReferenceEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IExternalReferenceDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand AddBehaviorCommand
		{
			get;
			set;
		}

		DelegateCommand<IExternalProcessDefinition> DeleteCommand
		{
			get;
			set;
		}

		DelegateCommand<IExternalProcessDefinition> EditExternalBehaviorCommand
		{
			get;
			set;
		}

		DelegateCommand<IExternalProcessDefinition> ProcessCallGraphCommand
		{
			get;
			set;
		}
	}
}
namespace Renravel.UI.View.ExternalReferenceEditor.ReferenceDetailEditor
{
	/// <summary>
	/// Edit and delete each receive the ExternalReferenceDependency as the command parameter.
	/// </summary>
	public interface IExternalReferenceDetailEditorViewModel : Renravel.UI.View.ExternalReferenceEditor.IExternalReferenceEditorComponentViewModel, Renravel.UI.Common.UserControls.IModelEditorComponentViewModel<IExternalReferenceDefinition>, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		DelegateCommand<ExternalReferenceDependency> DeleteDependencyCommand
		{
			get;
			set;
		}

		DelegateCommand<ExternalReferenceDependency> EditDependencyCommand
		{
			get;
			set;
		}
	}
}
namespace Renravel.UI.View.Home
{
	/// <summary>
	/// Beyond the shared editor base it adds only a settable CategoryName.
	/// </summary>
	public interface ICategoryEditorViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		String CategoryName
		{
			get;
			set;
		}
	}

	/// <summary>
	/// AvailableDependencies is get-only while LibraryDefinition can be reassigned; the contract
	/// does not link the list's contents to the chosen library.
	/// </summary>
	public interface IDependencyEditorViewModel : IDataEditorViewModel, IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		MiriRa.Project.ILibraryDefinition LibraryDefinition
		{
			get;
			set;
		}

		ObservableCollection<DependencyLibrary> AvailableDependencies
		{
			get;
		}
	}

	/// <summary>
	/// Project home contract: add, filter, open, close and delete commands, plus read-only project
	/// facts.
	/// </summary>
	public interface IImplementationHomeViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging, IProjectProviderViewModel
	{
		DelegateCommand AddCategoryCommand
		{
			get;
			set;
		}

		DelegateCommand AddEntityCommand
		{
			get;
			set;
		}

		DelegateCommand AddExternalReferenceCommand
		{
			get;
			set;
		}

		DelegateCommand AddQueryServiceCommand
		{
			get;
			set;
		}

		/// <summary>
		/// Prism's DelegateCommand&lt;T&gt; rejects non-nullable value types as T, so the ModelType
		/// enum is wrapped in Nullable; a null command parameter is therefore a possible input for
		/// the implementation.
		/// </summary>
		DelegateCommand<Nullable<ModelType>> ChangeFilteredModelTypesCommand
		{
			get;
			set;
		}

		DelegateCommand<CategoryTagViewItem> ClickCategoryCommand
		{
			get;
			set;
		}

		DelegateCommand CloseCategoryCommand
		{
			get;
			set;
		}

		DelegateCommand<IModelDefinition> DeleteModelCommand
		{
			get;
			set;
		}

		DelegateCommand EditLocaleCommand
		{
			get;
			set;
		}

		/// <summary>
		/// IsEntityPaneVisible, IsProjectUnderVersionControl, ProjectLocation and ProjectName are
		/// get-only; among these status members only IsLocationAvailable can be set from outside.
		/// </summary>
		Boolean IsEntityPaneVisible
		{
			get;
		}

		Boolean IsLocationAvailable
		{
			get;
			set;
		}

		Boolean IsProjectUnderVersionControl
		{
			get;
		}

		DelegateCommand<IModelDefinition> NavigateToModelCommand
		{
			get;
			set;
		}

		String ProjectLocation
		{
			get;
		}

		String ProjectName
		{
			get;
		}
	}
}
