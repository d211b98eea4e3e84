/*
 * Stands in for a data transfer model whose master data is missing, so code that holds only its
 * identifier and library record still gets a full IDataTransferDefinition. The constructor builds
 * an inner entity definition from the same identifier and library record, and the property
 * collections are read through it. Namespace is built from the library record on first read and
 * cached; QualifiedName, PropertyNamespace and ToString all go through it. Refresh, update and
 * library methods do nothing, the missing flags are fixed to true, and a clone carries over only
 * BasedOn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.DataTransfer
{
    /// <summary>
    ///     Implements a <see cref="IDataTransferDefinition" /> object that is created on master data missing.
    /// </summary>
    public class MissingDataTransferDefinition : MissingModelDefinition, IDataTransferDefinition
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so ProcessProperties and Properties
        /// always return this definition's collections.
        /// </summary>
        [NotNull] private readonly IEntityDefinition _innerEntityDefinition;
        [NotNull] private readonly LibraryDco _libraryDco;
        /// <summary>
        /// Stays null until Namespace is first read, which fills it; the Namespace setter never
        /// changes it.
        /// </summary>
        private NamespaceInfo _namespace;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MissingDataTransferDefinition" /> class.
        /// </summary>
        [DebuggerNonUserCode]
        public MissingDataTransferDefinition(Identifier modelId, [NotNull] LibraryDco libraryDco, int missingModelIndex)
            : base(modelId, ModelType.DataTransfer, missingModelIndex)
        {
            // Built from the same identifier and library record as this object, so the inner
            // entity and this definition refer to the same model id.
            _innerEntityDefinition = new EntityDefinition(modelId, libraryDco);
            _libraryDco = libraryDco;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #region IDataTransferDefinition Members

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public object Clone()
        {
            try
            {
                // The clone gets its own new inner entity definition and only BasedOn is copied;
                // Description, contract fields, Originator, InheritanceRoot and IsImmutable start
                // at their defaults, and IsClone is set to true.
                return new MissingDataTransferDefinition(Id, _libraryDco, MissingModelIndex) {BasedOn = BasedOn, IsClone = true};
            }
            catch (Exception anException)
            {
                // The failure is logged with this instance's ToString text, then rethrown
                // unchanged so callers still see the original exception.
                ExceptionLogger.LogException(anException, "creating clone of missing data transfer definition [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public bool HasMissingDependency => true;

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public bool IsMissingModel => true;

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public bool IsClone { get; set; }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public bool IsImmutable { get; set; }

        /// <inheritdoc />
        public string LocalizedQualifiedName => Name;

        /// <inheritdoc />
        public NamespaceInfo Namespace
        {
            // On the first read a NamespaceInfo is built from a LazyLibraryDefinition over the
            // library record and cached; later reads return that same instance.
            [DebuggerNonUserCode]
            get { return _namespace ?? (_namespace = new NamespaceInfo(new LazyLibraryDefinition(_libraryDco), ModelType)); }

            // Assignments are discarded, so the getter keeps returning the namespace derived from
            // the library record.
            [DebuggerNonUserCode]
            set { }
        }

        /// <inheritdoc />
        public string QualifiedName
        {
            // Qualifies Name through the namespace and falls back to the bare Name if Namespace is
            // null.
            [DebuggerNonUserCode]
            get { return Namespace != null ? Namespace.QualifyName(Name) : Name; }
        }

        /// <inheritdoc />
        public ComponentType ComponentType => ComponentType.MessageDataTransferModel;

        /// <inheritdoc />
        public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(_libraryDco);

        /// <inheritdoc />
        public PersistencePathDetailsDco PersistencePathDetails => null;

        /// <inheritdoc />
        public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

        /// <inheritdoc />
        public string Description { get; set; }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public bool IsTestModel => false;

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public IModelDefinition BaseModel => BasedOn;

        /// <inheritdoc />
        public IDataTransferDefinition BasedOn { get; set; }

        /// <inheritdoc />
        public IDataTransferDefinition InheritanceRoot { get; set; }

        /// <inheritdoc />
        public IEntityDefinition InnerEntityDefinition => _innerEntityDefinition;

        /// <inheritdoc />
        public ProcessPropertyCollection ProcessProperties => _innerEntityDefinition.ProcessProperties;

        /// <inheritdoc />
        public EntityDefinitionPropertyCollection Properties => _innerEntityDefinition.Properties;

        /// <inheritdoc />
        public NamespaceInfo PropertyNamespace
        {
            [DebuggerNonUserCode]
            get
            {
                // Built fresh on every read and not cached.
                var namespaceString = Name;
                // For example, an extension "Orders" and Name "Invoice" give "Orders.Invoice";
                // with an empty extension the result is just "Invoice".
                if (Namespace.NamespaceExtension.IsNotEmpty())
                {
                    namespaceString = $"{Namespace.NamespaceExtension}.{Name}";
                }

                // LibraryDefinition creates a new LazyLibraryDefinition on each access, so each
                // result wraps its own library wrapper.
                return new NamespaceInfo(namespaceString, LibraryDefinition, ModelType);
            }
        }

        /// <inheritdoc />
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
        }

        /// <inheritdoc />
        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // A missing model is treated as having no descendants, so callers always get an
                // empty sequence.
                return Enumerable.Empty<IInheritanceModel>();
            }
            catch (Exception anException)
            {
                ExceptionLogger.LogException(anException, $"finding descendants [{this}]");
                throw;
            }
        }

        /// <inheritdoc />
        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // The adapter is built only from Id and the operating context; nothing else from
                // this definition is passed on.
                return new MissingDataTransferTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (Exception anException)
            {
                ExceptionLogger.LogException(anException, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public void Refresh()
        {
        }

        /// <inheritdoc />
        public void RefreshProperties()
        {
        }

        /// <inheritdoc />
        public void RefreshProperty(Identifier propertyId)
        {
        }

        /// <inheritdoc />
        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }

        /// <inheritdoc />
        public string ContractName { get; set; }

        /// <inheritdoc />
        public string ContractType { get; set; }

        /// <inheritdoc />
        public string ServiceTargetNamespace { get; set; }

        /// <inheritdoc />
        public IDataTransferOriginatorDefinition Originator { get; set; }

        /// <inheritdoc />
        public ModelType OriginatorModelType { get; set; }

        #endregion

        /// <inheritdoc />
        [DebuggerNonUserCode]
        public override string ToString()
        {
            // Reading Namespace here builds and caches it if it has not been read yet.
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
        }
    }
}
