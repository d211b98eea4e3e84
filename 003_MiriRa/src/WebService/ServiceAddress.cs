namespace MiriRa.WebService
{
    using System;

    using Renravel.Common;
    using Renravel.Common.Utility;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.BoundedContext;
    using MiriRa.Common;

    using modelcommon = MiriRa.Common;

    /// <summary>
    /// This Web service address definition.
    /// </summary>
    public class ServiceAddress : ModelDefinitionResource<IServiceAddress>, IServiceAddress
    {
         private string _content;
         private string _fileExtension;
         private string _address;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return base.Name; }
            set
            {
                // Skipping unchanged names matters because each change schedules a file rename
                // through ChangeFileName.
                if (string.Equals(Name, value, StringComparison.Ordinal)) return;

                base.Name = value;
                // The rename is scheduled before the event is raised, so subscribers already see
                // RequiresNameChange set.
                ChangeFileName(value);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address
        {
            get { return _address; }
            set
            {
                if (string.Equals(_address, value, StringComparison.Ordinal)) return;
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// Gets the service content
        /// </summary>
        /// <value>The service content.</value>
        public override string Content
        {
            get
            {
                // Null or empty content is loaded lazily from the persisted file. If the file is
                // missing, the value stays null or empty and the file is checked again on the next
                // read.
                if (string.IsNullOrEmpty(_content))
                {
                    string filename = PersistencePathDetails.GetPersistencePath();
                    if (FileSystemAccessService.Current.FileExists(filename))
                    {
                        _content = FileSystemAccessService.Current.ReadAllText(filename);
                    }
                }
                return _content;
            }
            protected set
            {
                // An empty value never sticks, because the getter reloads it from disk.
                if (string.Equals(_content, value, StringComparison.Ordinal)) return;
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        public override ModelResourceType ModelResourceType { get { return ModelResourceType.ServiceAddressDefinition; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAddress"/> class.
        /// </summary>
        /// <param name="name">The WSDL name.</param>
        /// <param name="address">The WSDL address.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="modelType">The model type of the owning service reference.</param>
        /// <param name="libraryDco">The library.</param>
        /// <param name="owner">The owner.</param>
        public ServiceAddress(string name, string address, Identifier id, ModelType modelType, LibraryDco libraryDco, modelcommon.IModelDefinition owner)
            : base(libraryDco, id, name, owner)
        {
            // Going through the setter calls ChangeFileName, which reads LibraryDefinition, so the
            // base constructor must already have set it up.
            Name = name;
            Address = address;

            // An unrecognised model type gives an empty extension, and that empty extension then
            // goes into the persistence path.
            _fileExtension = GetExtension(modelType);

            // PersistencePathDetails is assigned after Name, so the name change flagged during
            // construction refers to the same path.
            PersistencePathDetails = new ServiceAddressPersistencePathDetailsDco(MiriRa.Project.ProjectDefinition.Current.ProjectDco, LibraryDefinition.LibraryDco, id, _fileExtension, name);
        }

        /// <summary>
        /// This constructor is used when loading from persistence. The owner is not passed in; it
        /// is looked up by name across the REST, SOAP and gRPC services, and is null if none of
        /// them claims it.
        /// </summary>
        public ServiceAddress(string fileExtension, Identifier id, string name, LibraryDco libraryDco) : base(libraryDco, id, name)
        {
            _fileExtension = fileExtension;
            PersistencePathDetails = new ServiceAddressPersistencePathDetailsDco(MiriRa.Project.ProjectDefinition.Current.ProjectDco, LibraryDefinition.LibraryDco, id, _fileExtension, name);

            Owner = GetServiceReferenceDefinitionForServiceAddress(name);
        }

        /// <summary>
        /// Sets the content.
        /// </summary>
        /// <param name="address">The address.</param>
        public void SetContent(string address)
        {
            try
            {
                // RequiresSave is set only when new, non-empty content that differs from the
                // current content is fetched.
                if (LoadContent(address))
                {
                    RequiresSave = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "setting service address content");
                throw;
            }
        }

        /// <summary>
        /// Tries to refresh web service content.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>True if web service content has been refreshed, otherwise false.</returns>
        public bool TryRefreshContent(string address)
        {
            try
            {
                if (LoadContent(address))
                {
                    RequiresSave = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing service address content");
                throw;
            }
        }

        /// <summary>
        /// Converts the service address to a string.
        /// </summary>
        /// <returns>The service address as a string.</returns>
        public override string ToString()
        {
            try
            {
                return Name;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "converting service address to string");
                throw;
            }
        }

        /// <summary>
        /// Defines a way for the object to clone itself and return a new instance.
        /// </summary>
        /// <returns>A new instance of the object as a clone.</returns>
        public override object Clone()
        {
            try
            {
                // Owner must be non-null here, or Clone throws NullReferenceException and the
                // exception is logged and rethrown.
                var newModel = new ServiceAddress(Name, Address, Id,
                    Owner.ModelType, LibraryDefinition.LibraryDco, Owner)
                {
                    IsImmutable = false,
                    IsClone = true,
                };

                return newModel;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex,
                    "creating clone of service address [{0}]", this);

                throw;
            }
        }

        /// <summary>
        /// Changes the name of the file.
        /// </summary>
        /// <param name="name">The name.</param>
        internal void ChangeFileName(string name)
        {
            RequiresNameChange = true;
            // The new path keeps the Id and extension and changes only the name, so the rename
            // stays within the same library.
            NameChangePersistencePathDetailsDco = new ServiceAddressPersistencePathDetailsDco(MiriRa.Project.ProjectDefinition.Current.ProjectDco, LibraryDefinition.LibraryDco, Id, _fileExtension, name);
        }

        /// <summary>
        /// Performs the model specific update.
        /// </summary>
        /// <param name="sourceModelDefinitionResource">The source model definition resource.</param>
        /// <param name="operatingContext">The operating context.</param>
        protected override void PerformModelSpecificUpdateFrom(IServiceAddress sourceModelDefinitionResource, IOperatingContext operatingContext)
        {
            Name = sourceModelDefinitionResource.Name;
            Address = sourceModelDefinitionResource.Address;
            // Reading the source's Content can trigger its lazy load from disk.
            Content = sourceModelDefinitionResource.Content;
        }

        private string GetExtension(ModelType modelType)
        {
            switch (modelType)
            {
                case ModelType.RestServiceReference:
                    return "json";

                case ModelType.SoapServiceReference:
                    return "wsdl";

                case ModelType.GrpcServiceReference:
                    return "proto";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>True if new content found, otherwise false.</returns>
        private bool LoadContent(string address)
        {
            // An empty fetch result never replaces existing content, so a failed fetch keeps the
            // cached copy.
            var content = UriService.Current.GetServiceContent(address);

            // Reading Content here can load it from disk first, so the comparison is against the
            // persisted copy and a fetch that matches it is not treated as new.
            if (!string.IsNullOrEmpty(content) && Content != content)
            {
                Content = content;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the service reference definition owner for this SvcFile type.
        /// </summary>
        private IModelDefinition GetServiceReferenceDefinitionForServiceAddress(string fileName)
        {
            IRestServiceReferenceDefinition restSRD;

            // The owners are tried in a fixed order: REST, then SOAP, then gRPC. If several claim
            // the same name, the first one wins.
            if (RestServiceReferenceDefinitionService.Current.TryGetServiceReferenceOwner(fileName, out restSRD))
            {
                return restSRD;
            }

            ISoapServiceReferenceDefinition soapsSRD;

            if (SoapServiceReferenceDefinitionService.Current.TryGetServiceReferenceOwner(fileName, out soapsSRD))
            {
                return soapsSRD;
            }

            IGrpcServiceReferenceDefinition protoSRD;

            if (GrpcServiceReferenceDefinitionService.Current.TryGetServiceReferenceOwner(fileName, out protoSRD))
            {
                return protoSRD;
            }

            return null;
        }
    }
}
