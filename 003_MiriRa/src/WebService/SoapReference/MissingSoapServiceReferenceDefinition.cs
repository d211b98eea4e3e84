/*
 * Stands in for a SOAP service reference definition whose model is missing: the base is built with
 * the missing SOAP model type and an index, and the flags report a missing model with a missing
 * dependency. It answers the SOAP service reference interface with fixed values (Service component
 * type, SOAP reference type, no persistence path, no type adapter). It also keeps editable state
 * (clone and immutable flags, description, address collections) whose setters raise
 * PropertyChanged only on real changes. Namespace, QualifiedName and ToString rely on a namespace
 * built lazily from the library data carrier passed to the constructor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.Debugging;
using MiriRa.DataTransfer;

namespace MiriRa.WebService.SoapReference
{
    public class MissingSoapServiceReferenceDefinition : MissingModelDefinition, ISoapServiceReferenceDefinition
    {
        #region Private Fields

        /// <summary>
        /// Library data carrier from the constructor; LibraryDefinition and the first Namespace
        /// read each wrap it in a new LazyLibraryDefinition.
        /// </summary>
        private readonly LibraryDco _libraryDco;
        /// <summary>
        /// Stays null until the Namespace getter first runs and caches its result.
        /// </summary>
        private NamespaceInfo _namespace;
        private bool _isClone;
        private bool _isImmutable;
        private string _description;
        private ServiceAddressCollection _serviceAddresses;
        private ServiceAddressCollection _serviceAddressesToDelete;

        #endregion Private Fields

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised only when at least one handler is attached, through the null-conditional
            // call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        #region Public Properties

        public bool IsClone
        {
            get { return _isClone; }
            set
            {
                // An unchanged value returns early, so repeated assignments of the same flag
                // notify once.
                if (_isClone == value)
                    return;
                _isClone = value;
                OnPropertyChanged(EditableComponentProperty.IsClone);
            }
        }

        public bool IsImmutable
        {
            get { return _isImmutable; }
            set
            {
                if (_isImmutable == value)
                    return;
                _isImmutable = value;
                OnPropertyChanged(EditableComponentProperty.IsImmutable);
            }
        }

        public string LocalizedQualifiedName
        {
            get { return Name; }
        }

        public NamespaceInfo Namespace
        {
            // Lazy creation: the first read builds and caches the namespace, and later reads
            // return that instance.
            get { return _namespace ?? (_namespace = new NamespaceInfo(new LazyLibraryDefinition(_libraryDco), ModelType)); }
            set
            {
                // Comparing through the getter may create the cached namespace first;
                // QualifiedName is notified before Namespace since it derives from it.
                if (Namespace == value)
                    return;
                OnPropertyChanged(ModelIdentifierProperty.QualifiedName);
                OnPropertyChanged(ModelIdentifierProperty.Namespace);
            }
        }

        public NamespaceInfo PropertyNamespace
        {
            // A new NamespaceInfo is built on each read from Name, a fresh lazy library wrapper
            // and ModelType.
            get { return new NamespaceInfo(Name, LibraryDefinition, ModelType); }
        }

        public string QualifiedName
        {
            // Uses Namespace.QualifyName on Name, falling back to Name alone when Namespace is
            // null.
            get { return (Namespace == null) ? Name : Namespace.QualifyName(Name); }
        }

        #endregion Public Properties

        public MissingSoapServiceReferenceDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex)
            : base(modelId, ModelType.MissingSoapServiceReferenceDefinition, missingModelIndex)
        {
            _libraryDco = libraryDco;
        }

        #region ICloneable Implementation

        public object Clone()
        {
            try
            {
                // The clone gets the same id, library carrier and missing index, while
                // description, addresses, the immutable flag and the cached namespace are not
                // copied.
                return new MissingSoapServiceReferenceDefinition(Id, _libraryDco, MissingModelIndex)
                {
                    IsClone = true
                };
            }
            catch (Exception e)
            {
                // Logs using this instance's ToString text, then rethrows with the stack trace
                // kept.
                ExceptionLogger.LogException(e, "creating clone of missing soap service reference definition [{0}]", this);
                throw;
            }
        }

        #endregion ICloneable Implementation

        #region IProjectModelDefinition Implementation

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {

        }

        #endregion IProjectModelDefinition Implementation

        #region ITypeDefinition Implementation

        public ComponentType ComponentType { get { return ComponentType.Service; } }

        public ILibraryDefinition LibraryDefinition
        {
            get { return new LazyLibraryDefinition(_libraryDco); }
        }

        public PersistencePathDetailsDco PersistencePathDetails { get { return null; } }

        public Tag Category
        {
            // First tag of type Category, or null when Tags is null or holds no such tag.
            get { return Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category); }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // Ordinal comparison, so a change only in letter case, such as "Svc" to "svc",
                // still notifies.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged(ModelTaxonomyProperty.Description);
            }
        }

        public bool HasMissingDependency
        {
            get { return true; }
        }

        public bool IsMissingModel
        {
            get { return true; }
        }

        public bool IsTestModel
        {
            get { return false; }
        }

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // Callers receive null here instead of an adapter.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating type definition [{0}]", this);
                throw;
            }
        }
        #endregion ITypeDefinition Implementation

        #region IModelDefinition Implementation

        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }

        #endregion IModelDefinition Implementation

        #region IServiceReferenceDefinition Implementation

        public ServiceAddressCollection ServiceAddresses
        {
            get { return _serviceAddresses; }
            set
            {
                // The null-aware static Equals means reassigning the same collection, or null over
                // null, raises no event.
                if (Equals(_serviceAddresses, value))
                    return;
                _serviceAddresses = value;
                OnPropertyChanged(ModelServiceProperty.ServiceAddresses);
            }
        }

        public ServiceAddressCollection ServiceAddressesToDelete
        {
            get { return _serviceAddressesToDelete; }
            set
            {
                if (Equals(_serviceAddressesToDelete, value))
                    return;
                _serviceAddressesToDelete = value;
                OnPropertyChanged(ModelServiceProperty.ServiceAddressesToDelete);
            }
        }
        public ServiceReferenceType ReferenceType
        {
            // The getter's value stays Soap whatever is assigned; the setter only notifies when
            // the given value is not Soap.
            get { return ServiceReferenceType.Soap; }
            set
            {
                if (ReferenceType == value)
                    return;
                OnPropertyChanged(ModelServiceProperty.ReferenceType);
            }
        }
        #endregion IServiceReferenceDefinition Implementation

        #region Object Overrides

        public override string ToString()
        {
            // This text appears in the exception log messages, and reading Namespace here may
            // create the cached namespace.
            return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
        }

        #endregion Object Overrides

        #region Protected Methods

        /// <summary>
        /// Overload that raises PropertyChanged with event args the caller has already built.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion Protected Methods
    }
}
