using MiriRa.Common;
using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Project
{
	/// <summary>
	/// Stands for the library of a library DCO while models are being loaded; the loaded library definition is
	/// looked up by the DCO's id on first use and every member is read from it.
	/// </summary>
	[PropertyChanged.DoNotNotify]
	public class LazyLibraryDefinition : ILibraryDefinition
	{
		/// <summary>
		/// Supplies the id used for the lookup and the members that are answered without loading.
		/// </summary>
		private readonly LibraryDco libraryDco;
		/// <summary>
		/// Stays null until the first successful lookup.
		/// </summary>
		private ILibraryDefinition inner;

		public LazyLibraryDefinition(LibraryDco libraryDco)
		{
			this.libraryDco = libraryDco;
		}

		/// <summary>
		/// If FindById returns null, nothing is cached and the lookup runs again on every access.
		/// Members that dereference Inner then throw NullReferenceException; only Unwrap tolerates
		/// the null.
		/// </summary>
		private ILibraryDefinition Inner => inner ?? (inner = LibraryDefinitionService.Current.FindById(libraryDco.Id));

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Adding or removing a handler forces the load and attaches the handler to the inner
			// definition's event rather than to this object.
			add { Inner.PropertyChanged += value; }
			remove { Inner.PropertyChanged -= value; }
		}

		/// <summary>
		/// The id comes from the DCO, so Equals and GetHashCode never trigger a load.
		/// </summary>
		public Identifier Id => libraryDco.Id;
		public IOperatingContext Context => Inner.Context;
		public IEnumerable<IDataTransferDefinition> DataTransferDefinitions => Inner.DataTransferDefinitions;
		public IEnumerable<ILibraryDefinition> Dependencies => Inner.Dependencies;
		public string Description { get => Inner.Description; set => Inner.Description = value; }
		public IEnumerable<ILibraryDefinition> DirectDependencies => Inner.DirectDependencies;
		public IEnumerable<IEntityDefinition> EntityDefinitions => Inner.EntityDefinitions;
		public IEnumerable<IExternalReferenceDefinition> ExternalReferenceDefinitions => Inner.ExternalReferenceDefinitions;
		public IEnumerable<IExternalProcessDefinition> ExternalProcessDefinitions => Inner.ExternalProcessDefinitions;
		public bool IsReadOnly { get => Inner.IsReadOnly; set => Inner.IsReadOnly = value; }
		/// <summary>
		/// The getter does not force a load: it returns the loaded definition's DCO if one is
		/// cached, and otherwise the DCO given at construction. The setter does force a load.
		/// </summary>
		public LibraryDco LibraryDco { get => inner?.LibraryDco ?? libraryDco; set => Inner.LibraryDco = value; }
		public LibraryType LibraryType => libraryDco.LibraryType;
		public string LocalizationCountryCode => libraryDco.LocalizationCountryCode;
		public Dictionary<string, ILibraryDefinition> LocalizationLibraries => Inner.LocalizationLibraries;
		public IEnumerable<IModelDefinition> ModelDefinitions => Inner.ModelDefinitions;
		public string Name => libraryDco.Name;
		public ILibraryDefinition ParentLibrary => Inner.ParentLibrary;
		public IEnumerable<IProcessDefinition> ProcessDefinitions => Inner.ProcessDefinitions;
		public bool ProvidesLocalizedModels => Inner.ProvidesLocalizedModels;
		public IEnumerable<IRestServiceReferenceDefinition> RestServiceReferenceDefinitions => Inner.RestServiceReferenceDefinitions;
		public IEnumerable<IRestServiceProcessDefinition> RestServiceProcessDefinitions => Inner.RestServiceProcessDefinitions;
		public IEnumerable<ISoapServiceReferenceDefinition> SoapServiceReferenceDefinitions => Inner.SoapServiceReferenceDefinitions;
		public IEnumerable<ISoapServiceProcessDefinition> SoapServiceProcessDefinitions => Inner.SoapServiceProcessDefinitions;
		public IEnumerable<IGrpcServiceReferenceDefinition> GrpcServiceReferenceDefinitions => Inner.GrpcServiceReferenceDefinitions;
		public IEnumerable<IGrpcServiceProcessDefinition> GrpcServiceProcessDefinitions => Inner.GrpcServiceProcessDefinitions;
		public IEnumerable<IViewElementDefinition> ViewElementDefinitions => Inner.ViewElementDefinitions;
		public IEnumerable<IViewElementPackDefinition> ViewElementPackDefinitions => Inner.ViewElementPackDefinitions;

		public void AddAdditionalDependencies(IEnumerable<Identifier> additionalDependencies) => Inner.AddAdditionalDependencies(additionalDependencies);
		public void RefreshDependencies() => Inner.RefreshDependencies();
		public void RefreshDependencies(IEnumerable<Identifier> dependentUponLibraryIds) => Inner.RefreshDependencies(dependentUponLibraryIds);
		public ILibraryDefinition TryGetLocalizedLibrary(string localizationCountryCode) => Inner.TryGetLocalizedLibrary(localizationCountryCode);
		// null while its library is not loaded (ModelDefinitionServiceBase tests Unwrap() for null)
		public ILibraryDefinition Unwrap() => Inner?.Unwrap();

		public bool Equals(IIdentifierProvider other) => other != null && Id == other.Id;

		public override bool Equals(object obj) => Equals(obj as IIdentifierProvider);

		/// <summary>
		/// A null id hashes to 0, which matches Equals, where two null ids compare equal.
		/// </summary>
		public override int GetHashCode() => Id?.GetHashCode() ?? 0;

		public override string ToString() => Name;
	}
}
