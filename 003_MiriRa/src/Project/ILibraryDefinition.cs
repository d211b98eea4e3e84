using System.Collections.Generic;
using System.ComponentModel;

using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for a library definition.
	/// </summary>
	public interface ILibraryDefinition : INotifyPropertyChanged, IIdentifierProvider
	{
		#region Public Properties

		/// <summary>
		/// Gets the operating context for this library.
		/// </summary>
		IOperatingContext Context { get; }

		/// <summary>
		/// Gets the data transfer objects defined in this library.
		/// </summary>
		IEnumerable<IDataTransferDefinition> DataTransferDefinitions { get; }

		/// <summary>
		/// Gets the library definitions on which this library depends on.
		/// </summary>
		IEnumerable<ILibraryDefinition> Dependencies { get; }

		/// <summary>
		/// Gets or sets a description for this library.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets the direct dependencies.
		/// </summary>
		IEnumerable<ILibraryDefinition> DirectDependencies { get; }

		/// <summary>
		/// Gets the entities defined in this library.
		/// </summary>
		IEnumerable<IEntityDefinition> EntityDefinitions { get; }

		/// <summary>
		/// Gets the external references defined in this library.
		/// </summary>
		IEnumerable<IExternalReferenceDefinition> ExternalReferenceDefinitions { get; }

		/// <summary>
		/// Gets the external processes defined in this library.
		/// </summary>
		IEnumerable<IExternalProcessDefinition> ExternalProcessDefinitions { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this library can be edited.
		/// </summary>
		bool IsReadOnly { get; set; }

		/// <summary>
		/// Gets or sets the library data carrier object.
		/// </summary>
		LibraryDco LibraryDco { get; set; }

		/// <summary>
		/// Gets the type of the library.
		/// </summary>
		LibraryType LibraryType { get; }

		/// <summary>
		/// Gets the library localization country code.
		/// </summary>
		string LocalizationCountryCode { get; }

		/// <summary>
		/// Gets the dictionary of localized libraries.
		/// </summary>
		Dictionary<string, ILibraryDefinition> LocalizationLibraries { get; }

		/// <summary>
		/// Gets the model definitions defined in this library.
		/// </summary>
		IEnumerable<IModelDefinition> ModelDefinitions { get; }

		/// <summary>
		/// Gets the library name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the parent library.
		/// </summary>
		ILibraryDefinition ParentLibrary { get; }

		/// <summary>
		/// Gets the processes defined in this library.
		/// </summary>
		IEnumerable<IProcessDefinition> ProcessDefinitions { get; }

		/// <summary>
		/// Gets a value indicating whether this library provides localized models.
		/// </summary>
		bool ProvidesLocalizedModels { get; }

		/// <summary>
		/// Gets the REST service reference definitions defined in this library.
		/// </summary>
		IEnumerable<IRestServiceReferenceDefinition> RestServiceReferenceDefinitions { get; }

		/// <summary>
		/// Gets the REST service process definitions defined in this library.
		/// </summary>
		IEnumerable<IRestServiceProcessDefinition> RestServiceProcessDefinitions { get; }

		/// <summary>
		/// Gets the SOAP service reference definitions defined in this library.
		/// </summary>
		IEnumerable<ISoapServiceReferenceDefinition> SoapServiceReferenceDefinitions { get; }

		/// <summary>
		/// Gets the SOAP service process definitions defined in this library.
		/// </summary>
		IEnumerable<ISoapServiceProcessDefinition> SoapServiceProcessDefinitions { get; }

		/// <summary>
		/// Gets the gRPC service reference definitions defined in this library.
		/// </summary>
		IEnumerable<IGrpcServiceReferenceDefinition> GrpcServiceReferenceDefinitions { get; }

		/// <summary>
		/// Gets the gRPC service process definitions defined in this library.
		/// </summary>
		IEnumerable<IGrpcServiceProcessDefinition> GrpcServiceProcessDefinitions { get; }

		/// <summary>
		/// Gets the view element definitions defined in this library.
		/// </summary>
		IEnumerable<IViewElementDefinition> ViewElementDefinitions { get; }

		/// <summary>
		/// Gets the view element pack definitions defined in this library.
		/// </summary>
		IEnumerable<IViewElementPackDefinition> ViewElementPackDefinitions { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Adds additional dependent on libraries.
		/// </summary>
		/// <param name="additionalDependencies">The library identifiers.</param>
		void AddAdditionalDependencies(IEnumerable<Identifier> additionalDependencies);

		/// <summary>
		/// Refreshes the dependencies.
		/// </summary>
		void RefreshDependencies();

		/// <summary>
		/// Refreshes the dependencies.
		/// </summary>
		void RefreshDependencies(IEnumerable<Identifier> dependentUponLibraryIds);

		/// <summary>
		/// Tries to get a localized version of this library.
		/// </summary>
		/// <param name="localizationCountryCode">The localization country code.</param>
		/// <returns>A <see cref="ILibraryDefinition"/> if a localized library exists, otherwise <c>null</c>.</returns>
		ILibraryDefinition TryGetLocalizedLibrary(string localizationCountryCode);

		/// <summary>
		/// Unwraps this library definition instance.
		/// </summary>
		/// <returns>The unwrapped library definition.</returns>
		ILibraryDefinition Unwrap();

		#endregion Public Methods
	}
}
