/*
 * Stands in for a REST service reference model that is known only by its identifier, library and
 * index. It reports itself as a missing model with a missing dependency, and never as a test
 * model. Most naming data comes from the base class's Name and ModelType, while the namespace and
 * library are derived from the library data carrier passed to the constructor. The namespace is
 * built once on first read and cached, so QualifiedName, ToString and later reads share it; the
 * other derived values are rebuilt on every access.
 */
using System;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System.ComponentModel;
using PropertyChanged;
using System.Linq;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Taxonomy;

namespace MiriRa.WebService
{
    public class MissingRestServiceReferenceDefinition : MissingModelDefinition, IRestServiceReferenceDefinition
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Library data carrier from the constructor; every library definition and namespace this
        /// object exposes is built from it, and Clone passes it on to the copy.
        /// </summary>
        private readonly LibraryDco _libraryDco;

        public bool IsClone { get; set; }
        public bool IsImmutable { get; set; }

        public string LocalizedQualifiedName => Name;
        public NamespaceInfo Namespace
        {
            // Created on first read and cached; the setter discards assigned values, so the
            // namespace always comes from the library and model type.
            get => _namespaceInfo ?? (_namespaceInfo = new NamespaceInfo(new LazyLibraryDefinition(_libraryDco), ModelType));
            set { }
        }

        /// <summary>
        /// Rebuilt on each read from the current Name, the library and the model type, instead of
        /// using the cached namespace.
        /// </summary>
        public NamespaceInfo PropertyNamespace => new NamespaceInfo(Name, LibraryDefinition, ModelType);

        public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;

        public ComponentType ComponentType => ComponentType.LogicalComponent;
        public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(_libraryDco);

        public PersistencePathDetailsDco PersistencePathDetails => null;

        /// <summary>
        /// Null when Tags is null or holds no tag of the category type; otherwise the first such
        /// tag in collection order.
        /// </summary>
        public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

        private NamespaceInfo _namespaceInfo;

        public string Description { get; set; }

        public bool HasMissingDependency => true;
        public bool IsMissingModel => true;
        public bool IsTestModel => false;

        public ServiceAddressCollection ServiceAddresses { get; set; }
        public ServiceAddressCollection ServiceAddressesToDelete { get; set; }
        public ServiceReferenceType ReferenceType
        {
            get => ServiceReferenceType.Rest;
            // Assignments are ignored, so the reference type stays Rest.
            set { }
        }
        public SecurityDefinitionCollection<BasicSecurityDefinition> BasicSecurityDefinitions { get; set; }
        public SecurityDefinitionCollection<ApiKeySecurityDefinition> ApiKeySecurityDefinitions { get; set; }
        public SecurityDefinitionCollection<IRestSecurityDefinition> MasterRestSecurityDefinitions => null;

        /// <summary>
        /// The model type handed to the base is fixed to RestServiceReference whatever the caller
        /// wants.
        /// </summary>
        public MissingRestServiceReferenceDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex) : base(modelId, ModelType.RestServiceReference, missingModelIndex)
        {
            _libraryDco = libraryDco;
        }

        public object Clone()
        {
            try
            {
                // The copy carries only the identifier, library carrier and index; settable
                // properties such as Description and the address and security collections start
                // unset on it.
                return new MissingRestServiceReferenceDefinition(Id, _libraryDco, MissingModelIndex) { IsClone = true };
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of missing rest service reference definition [{0}]", this);
                throw;
            }
        }

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
        }

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"creating type definition [{0}]",this);
                throw;
            }
        }

        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }

        public override string ToString()
        {
            // Reading Namespace here creates and caches it if no earlier call did.
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
        }
    }
}
