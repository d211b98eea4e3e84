/*
 * Presents a library data carrier as an observable library definition. Name, description,
 * read-only flag and carrier raise PropertyChanged only when their value really changes. Each
 * component collection is rebuilt on every read: it asks a global definition service for all
 * definitions and keeps those whose owning library has this Id. Dependencies, localization
 * libraries and the parent are looked up lazily through LibraryDefinitionService and then cached.
 * AddAdditionalDependencies and RefreshDependencies clear those caches so the next read recomputes
 * them. Equality and hashing depend only on Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Project
{
    public class LibraryDefinition : IdentifierProvider, ILibraryDefinition, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IOperatingContext Context
        {
            // Built on the first read and reused afterwards, so every caller shares one context
            // bound to this library.
            get { return context ?? (context = new LibraryDependencyContext(this, true)); }
        }

        public string Name
        {
            get { return name; }
            private set
            {
                // Ordinal comparison means a change in letter case still counts as a change and
                // raises the event. Two equal values, including two nulls, return early without
                // notifying.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<IRestServiceReferenceDefinition> RestServiceReferenceDefinitions
        {
            get
            {
                // Nothing is cached here: each read calls the service again, and the Where is
                // deferred, so the filter runs against whatever the service holds at enumeration
                // time. Every returned definition must implement IEditableComponent for the cast
                // to succeed.
                return RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IRestServiceProcessDefinition> RestServiceProcessDefinitions
        {
            get
            {
                return RestServiceProcessDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<ISoapServiceReferenceDefinition> SoapServiceReferenceDefinitions
        {
            get
            {
                return SoapServiceReferenceDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<ISoapServiceProcessDefinition> SoapServiceProcessDefinitions
        {
            get
            {
                return SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IGrpcServiceReferenceDefinition> GrpcServiceReferenceDefinitions
        {
            get
            {
                return GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IGrpcServiceProcessDefinition> GrpcServiceProcessDefinitions
        {
            get
            {
                return GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IDataTransferDefinition> DataTransferDefinitions
        {
            get
            {
                return DataTransferDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                // Same ordinal no-change guard as Name, so listeners are notified only on a real
                // edit.
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<IEntityDefinition> EntityDefinitions
        {
            get
            {
                return EntityDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IExternalReferenceDefinition> ExternalReferenceDefinitions
        {
            get
            {
                return ExternalReferenceDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IExternalProcessDefinition> ExternalProcessDefinitions
        {
            get
            {
                return ExternalProcessDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IViewElementDefinition> ViewElementDefinitions
        {
            get
            {
                return ViewElementDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IViewElementPackDefinition> ViewElementPackDefinitions
        {
            get
            {
                return ViewElementPackDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IProcessDefinition> ProcessDefinitions
        {
            get
            {
                return ProcessDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(definition => ((IEditableComponent)definition).LibraryDefinition.Id == Id);
            }
        }

        public IEnumerable<IChangeLog> ChangeHistories
        {
            get
            {
                // Change logs are filtered the same way as definitions, by the Id of their owning
                // library.
                return ChangeHistoryService.Current.RetrieveDefinitions(GlobalContext.Current)
                    .Where(changeLog => ((IEditableComponent)changeLog).LibraryDefinition.Id == Id);
            }
        }

        public LibraryDco LibraryDco
        {
            get { return libraryDco; }
            set
            {
                // Static object.Equals, so the carrier type's own equality decides, and null
                // against null counts as unchanged.
                if (Equals(libraryDco, value))
                {
                    return;
                }

                libraryDco = value;
                // LibraryType is read through the carrier, so its change is announced too, before
                // the event for LibraryDco itself. Name, description and the cached dependency ids
                // were copied in the constructor and are not refreshed here.
                OnPropertyChanged(nameof(LibraryType));
                OnPropertyChanged();
            }
        }

        public LibraryType LibraryType
        {
            // Reads straight from the carrier, so a null LibraryDco makes this throw
            // NullReferenceException.
            get { return LibraryDco.LibraryType; }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly == value)
                {
                    return;
                }

                isReadOnly = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ILibraryDefinition> Dependencies
        {
            get
            {
                // Memoized until AddAdditionalDependencies or RefreshDependencies clears it. Each
                // direct dependency contributes its own Dependencies recursively, which yields
                // transitive closure. For example, if A depends on B and B on C, A gets {B, C}.
                // For LibraryDefinition instances, Union merges entries with the same Id, because
                // Equals and GetHashCode use Id.
                if (dependencies == null)
                {
                    var directAndTransitive = DirectDependencies
                        .Union(DirectDependencies.SelectMany(libraryDefinition => libraryDefinition.Dependencies))
                        .ToList();
                    // Adds the localization libraries of every dependency except this library's
                    // parent. A localized library that depends on its parent therefore does not
                    // pull in its sibling localizations. Only the inner list is materialized; this
                    // outer Union is re-evaluated on each enumeration.
                    dependencies = directAndTransitive.Union(directAndTransitive
                        .Where(dependency => ParentLibrary == null || ParentLibrary.Id != dependency.Id)
                        .SelectMany(dependency => dependency.LocalizationLibraries.Values));
                }

                return dependencies;
            }
        }

        public IEnumerable<ILibraryDefinition> DirectDependencies
        {
            get
            {
                // Identifiers that FindById cannot resolve (null) are dropped. The resolved list
                // is materialized once and cached.
                return directDependencies ?? (directDependencies = dependentUponLibraryIdsCache
                    .Select(libraryId => LibraryDefinitionService.Current.FindById(libraryId))
                    .Where(library => library != null)
                    .ToList());
            }
        }

        public Dictionary<string, ILibraryDefinition> LocalizationLibraries
        {
            get
            {
                // Scans every known library for localized children of this one, keyed by country
                // code. If two children share a code, ToDictionary throws ArgumentException.
                return localizationLibraries ?? (localizationLibraries = LibraryDefinitionService.Current.RetrieveLibraries()
                    .Where(library => library.ProvidesLocalizedModels && library.ParentLibrary != null && library.ParentLibrary.Id == Id)
                    .ToDictionary(libraryDefinition => libraryDefinition.LocalizationCountryCode));
            }
        }

        public ILibraryDefinition ParentLibrary
        {
            get
            {
                // With no parent id, null is returned without any lookup. A failed lookup returns
                // null and is not cached, so the lookup is repeated on the next read.
                if (parentLibraryId != null)
                {
                    return parentLibrary ?? (parentLibrary = LibraryDefinitionService.Current.FindById(parentLibraryId));
                }

                return null;
            }
        }

        public string LocalizationCountryCode
        {
            get { return localizationCountryCode; }
        }

        public bool ProvidesLocalizedModels
        {
            // A library counts as localized only if its parent resolves and it has a country code.
            get { return ParentLibrary != null && LocalizationCountryCode.IsNotEmpty(); }
        }

        public IEnumerable<IModelDefinition> ModelDefinitions
        {
            get
            {
                // Gathers models from every registered model service, then keeps those owned by
                // this library.
                return ModelDefinitionServicesUtil.Services
                    .SelectMany(service => service.Models)
                    .Where(model => ((IEditableComponent)model).LibraryDefinition.Id == Id);
            }
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public void AddAdditionalDependencies(IEnumerable<Identifier> additionalDependencies)
        {
            try
            {
                // Starts from the carrier's stored ids, not the current cache, so each call
                // replaces earlier additions instead of adding to them. For example, with carrier
                // {X}, a call with {Y} gives {X,Y}, and a later call with {Z} gives {X,Z}. The
                // carrier itself is left unchanged.
                var dependentUponLibraryIds = new List<Identifier>(LibraryDco.DependentUponLibraryIds);
                dependentUponLibraryIds.AddRange(additionalDependencies);
                dependentUponLibraryIdsCache = dependentUponLibraryIds;
                // Clears both memos so the next read rebuilds them from the new ids. The cached
                // localization libraries are kept.
                dependencies = null;
                directDependencies = null;
            }
            catch (Exception ex)
            {
                // Logs with context, then uses a bare throw so the caller sees the original
                // exception and stack.
                ExceptionLogger.LogException(ex, "adding additional dependencies");
                throw;
            }
        }

        public ILibraryDefinition TryGetLocalizedLibrary(string localizationCountryCode)
        {
            try
            {
                // With no entry for the code, the library returns itself. For example, asking for
                // a code no child provides gives this instance back, and so does a null code,
                // since dictionary keys are never null.
                if (LocalizationLibraries.Any(entry => entry.Key == localizationCountryCode))
                {
                    var localizedLibrary = LocalizationLibraries.First(entry => entry.Key == localizationCountryCode).Value;
                    return localizedLibrary;
                }

                return this;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "attempting to get localized library for localization [{0}]", localizationCountryCode);
                throw;
            }
        }

        public ILibraryDefinition Unwrap()
        {
            try
            {
                // This class is its own inner definition, so unwrapping returns this instance.
                return this;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "unwrapping the inner library definition");
                throw;
            }
        }

        public void RefreshDependencies()
        {
            try
            {
                // Null means keep the current ids and only drop the cached results.
                RefreshDependencies(null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the dependencies");
                throw;
            }
        }

        public void RefreshDependencies(IEnumerable<Identifier> dependentUponLibraryIds)
        {
            try
            {
                if (dependentUponLibraryIds != null)
                {
                    // Materialized once so the carrier and the cache hold the same list.
                    var dependentUponLibraryIdsList = dependentUponLibraryIds.ToList();
                    // Unlike AddAdditionalDependencies, the new ids are written into the carrier
                    // as well, so they persist with it. Any earlier additional dependencies are
                    // discarded.
                    LibraryDco.DependentUponLibraryIds = dependentUponLibraryIdsList;
                    dependentUponLibraryIdsCache = dependentUponLibraryIdsList;
                }

                // All three memos are cleared, including localization libraries. The parent
                // library and context stay cached.
                localizationLibraries = null;
                directDependencies = null;
                dependencies = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the dependencies");
                throw;
            }
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Any ILibraryDefinition with the same Id compares equal, whatever its concrete type.
            return other is ILibraryDefinition provider && Equals(provider);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which fits Equals, where two null Ids compare equal.
            if (Id == null)
            {
                return 0;
            }

            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return $"Name: {Name}, Description: {Description}, IsReadOnly: {IsReadOnly}, LocalizationCountryCode: {LocalizationCountryCode}, Id: {Id}";
        }

        protected bool Equals(ILibraryDefinition other)
        {
            // The object override has already excluded null. A direct call with null throws on
            // other.Id.
            return Equals(Id, other.Id);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers, the null-conditional makes this a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The library a library DCO describes.
        /// </summary>
        public LibraryDefinition(LibraryDco libraryDco)
            : base(libraryDco.Id)
        {
            // The base call reads libraryDco.Id first, so a null carrier throws before any field
            // is set.
            this.libraryDco = libraryDco;
            name = libraryDco.Name;
            description = libraryDco.Description;
            localizationCountryCode = libraryDco.LocalizationCountryCode;
            parentLibraryId = libraryDco.ParentLibraryId;
            // The carrier's own sequence becomes the initial source for DirectDependencies, until
            // a later call replaces it.
            dependentUponLibraryIdsCache = libraryDco.DependentUponLibraryIds;
        }

        private readonly string localizationCountryCode;
        private readonly Identifier parentLibraryId;
        /// <summary>
        /// Memo for Dependencies; null means it will be recomputed on the next read.
        /// </summary>
        private IEnumerable<ILibraryDefinition> dependencies;
        /// <summary>
        /// Library ids that DirectDependencies resolves. This can differ from the carrier's list
        /// after AddAdditionalDependencies.
        /// </summary>
        private IEnumerable<Identifier> dependentUponLibraryIdsCache;
        private IEnumerable<ILibraryDefinition> directDependencies;
        private IOperatingContext context;
        /// <summary>
        /// Memo for LocalizationLibraries, keyed by country code and cleared only by
        /// RefreshDependencies.
        /// </summary>
        private Dictionary<string, ILibraryDefinition> localizationLibraries;
        private ILibraryDefinition parentLibrary;
        private string name;
        private string description;
        private LibraryDco libraryDco;
        private bool isReadOnly;
    }
}
