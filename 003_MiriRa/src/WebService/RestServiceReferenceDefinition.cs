/*
 * Holds a REST service reference model's basic and API key security definitions on top of the
 * shared service reference behaviour of its base class. The two typed collections are the stored
 * state, and a combined view is rebuilt from them on every read. Each setter raises change
 * notifications for both itself and that combined view. Cloning goes through an XML serializer
 * obtained lazily from the service factory, round-tripping the object into a new instance that is
 * then marked editable and as a clone. Updating from another definition lets the base copy shared
 * data first, then takes over the source's two security collections.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using PropertyChanged;
using Renravel.Common.ServiceLocation;

namespace MiriRa.WebService
{
    public class RestServiceReferenceDefinition : ServiceReferenceDefinition, IRestServiceReferenceDefinition
    {
        private IRestServiceReferenceDefinitionXmlSerializer _xmlSerializer;
        private SecurityDefinitionCollection<BasicSecurityDefinition> _basicSecurityDefinitions;
        private SecurityDefinitionCollection<ApiKeySecurityDefinition> _apiKeySecurityDefinitions;

        public override ModelType ModelType => ModelType.RestServiceReference;
        public ServiceReferenceType ReferenceType => ServiceReferenceType.Rest;

        public SecurityDefinitionCollection<BasicSecurityDefinition> BasicSecurityDefinitions
        {
            get { return _basicSecurityDefinitions; }
            set
            {
                // Static Equals handles null on either side; when the value equals the current one
                // nothing is stored and no notification is raised.
                if (Equals(BasicSecurityDefinitions, value)) return;
                _basicSecurityDefinitions = value;
                // The combined view is built from this collection, so its listeners are told as
                // well.
                OnPropertyChanged(nameof(MasterRestSecurityDefinitions));
                OnPropertyChanged(nameof(BasicSecurityDefinitions));
            }
        }

        public SecurityDefinitionCollection<ApiKeySecurityDefinition> ApiKeySecurityDefinitions
        {
            get { return _apiKeySecurityDefinitions; }
            set
            {
                if (Equals(ApiKeySecurityDefinitions, value)) return;
                _apiKeySecurityDefinitions = value;
                // The combined view also depends on this collection, so it is notified before the
                // property itself.
                OnPropertyChanged(nameof(MasterRestSecurityDefinitions));
                OnPropertyChanged(nameof(ApiKeySecurityDefinitions));
            }
        }

        public SecurityDefinitionCollection<IRestSecurityDefinition> MasterRestSecurityDefinitions
        {
            get
            {
                // A new collection on every read, basic definitions first and API key ones after,
                // so adding to or removing from it leaves the stored collections unchanged.
                var masterDefinitions = new SecurityDefinitionCollection<IRestSecurityDefinition>();
                masterDefinitions.AddRange(BasicSecurityDefinitions);
                masterDefinitions.AddRange(ApiKeySecurityDefinitions);
                return masterDefinitions;
            }
        }

        /// <summary>
        /// Created through the service factory on first use and reused by every later clone of this
        /// instance.
        /// </summary>
        private IRestServiceReferenceDefinitionXmlSerializer XmlSerializer => _xmlSerializer ?? (_xmlSerializer = ServiceFactory.Current.Create<IRestServiceReferenceDefinitionXmlSerializer>());

        public RestServiceReferenceDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo) : base(name, identifier, ServiceReferenceType.Rest, libraryDco, namespaceInfo)
        {
            // Both collections start as new empty instances; each assignment goes through its
            // setter and raises change notifications.
            ApiKeySecurityDefinitions=new SecurityDefinitionCollection<ApiKeySecurityDefinition>();
            BasicSecurityDefinitions=new SecurityDefinitionCollection<BasicSecurityDefinition>();
        }

        public override object Clone()
        {
            try
            {
                // Serializing this object and deserializing it against the same library carrier
                // yields a separate instance rather than a shared reference.
                var copyOfReference = (RestServiceReferenceDefinition)XmlSerializer.Deserialize(XmlSerializer.Serialize(this), LibraryDefinition.LibraryDco);
                // The copy is made editable whatever the source's immutability.
                copyOfReference.SetImmutability(false);
                copyOfReference.IsClone = true;
                return copyOfReference;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of rest service reference [{0}]",this);
                throw;
            }
        }

        /// <inheritdoc />
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition");
                throw;
            }
        }

        public override string ToString()
        {
            return $"ModelType: {ModelType}, Name: {Name}, Id: {Id}, ReferenceType: {ReferenceType}";
        }

        protected override void PerformModelSpecificUpdateFrom(IServiceReferenceDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Shared service reference data is updated before the REST-specific collections.
            base.PerformModelSpecificUpdateFrom(sourceModelDefinition, operatingContext);

            // A source that isn't a REST service reference definition makes this cast throw
            // InvalidCastException.
            var sourceRestServiceReferenceDefinition = (IRestServiceReferenceDefinition)sourceModelDefinition;

            // The source's collections are stored as returned, with no copy made here, and each
            // setter raises its notifications only when the value differs.
            ApiKeySecurityDefinitions = sourceRestServiceReferenceDefinition.ApiKeySecurityDefinitions;
            BasicSecurityDefinitions = sourceRestServiceReferenceDefinition.BasicSecurityDefinitions;
        }

    }
}
