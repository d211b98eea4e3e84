/*
 * Holds one deployment environment's configuration: database connection details, currency and web
 * server limits, REST, SOAP and gRPC endpoints, CORS origins, custom settings and web config
 * entries. Subclasses supply how the deployment type and database authentication type are stored.
 * Constructors start every collection empty, and Clone builds a copy whose collections are new
 * instances filled with each item's own Clone result. None of the properties raises
 * PropertyChanged by itself; it fires only when a subclass calls OnPropertyChanged.
 */
using Renravel.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Renravel.Common.Configuration
{
    public abstract class DeploymentEnvironment : IdentifierProvider, ICloneable, INotifyPropertyChanged
    {
        #region PropertyChanged EventHandler
        /// <summary>
        /// Cleared on each clone, so handlers attached to the source never receive the clone's
        /// notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        protected DeploymentEnvironment() : this(null)
        {
        }

        /// <summary>
        /// Every collection starts empty rather than null, so callers can add items right away;
        /// setters are public, though, so a caller may still assign null later.
        /// </summary>
        protected DeploymentEnvironment(Identifier identifier) : base(identifier)
        {
            CustomSettings = new ObservableCollection<DeploymentEnvironmentSetting>();
            CorsOrigins = new ObservableCollection<string>();
            RestServiceEndpoints = new ObservableCollection<ServiceEndpointSetting>();
            SoapServiceEndpoints = new ObservableCollection<ServiceEndpointSetting>();
            GrpcServiceEndpoints = new ObservableCollection<ServiceEndpointSetting>();
            ViewElementWebConfigParameters = new List<EnvironmentWebConfigParameter>();
            ViewElementWebConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>();
        }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            // MemberwiseClone copies every field by reference, including the event delegate and
            // the collection instances, so the steps below replace those shared references.
            var clone = (DeploymentEnvironment) MemberwiseClone();
            clone.PropertyChanged = null;

            // Deep Copies
            clone.RestInformationSettings = RestInformationSettings != null ? RestInformationSettings.Clone() as RestInformationSettings : null;

            // A null collection needs no special handling here: the memberwise copy already left
            // the clone's property null.
            if (CustomSettings != null)
            {
                // The `as` cast yields a null entry if an item's Clone returns some other type.
                clone.CustomSettings = CustomSettings.Select(environmentSetting => environmentSetting.Clone() as DeploymentEnvironmentSetting).ToObservable();
            }

            if (CorsOrigins != null)
            {
                // String.Clone returns the same instance, so the new collection holds the same
                // strings; that is sufficient because strings are immutable.
                clone.CorsOrigins = CorsOrigins.Select(origin => origin.Clone() as string).ToObservable();
            }

            if (RestServiceEndpoints != null)
            {
                clone.RestServiceEndpoints = RestServiceEndpoints.Select(endpoint => endpoint.Clone() as ServiceEndpointSetting).ToObservable();
            }

            if (SoapServiceEndpoints != null)
            {
                clone.SoapServiceEndpoints = SoapServiceEndpoints.Select(endpoint => endpoint.Clone() as ServiceEndpointSetting).ToObservable();
            }

            if (GrpcServiceEndpoints != null)
            {
                clone.GrpcServiceEndpoints = GrpcServiceEndpoints.Select(endpoint => endpoint.Clone() as ServiceEndpointSetting).ToObservable();
            }

            if (ViewElementWebConfigParameters != null)
            {
                // These two stay List rather than ObservableCollection, matching the property
                // types, so their copies raise no collection change events.
                clone.ViewElementWebConfigParameters = ViewElementWebConfigParameters.Select(configParameter => configParameter.Clone() as EnvironmentWebConfigParameter).ToList();
            }

            if (ViewElementWebConfigMimeMaps != null)
            {
                clone.ViewElementWebConfigMimeMaps = ViewElementWebConfigMimeMaps.Select(mimeMap => mimeMap.Clone() as EnvironmentWebConfigMimeMap).ToList();
            }

            return clone;
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            // Id comes from the identifier base class; Name may be null, which interpolates as an
            // empty string.
            return $"Id: {Id}, Name: {Name}, DeploymentType: {DeploymentType}";
        }

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// Does nothing when no handler is attached; subclasses call it from their own setters, for
        /// example those of the abstract properties.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        #region Standard settings

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsShared { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseServerName { get; set; }
        public string DatabaseUserName { get; set; }
        public string EncryptedDatabasePassword { get; set; }
        /// <summary>
        /// Abstract, so each subclass decides how the value is stored and whether its setter
        /// notifies.
        /// </summary>
        public abstract DeploymentType DeploymentType { get; set; }
        public abstract DatabaseAuthenticationType DatabaseAuthenticationType { get; set; }
        public DateTime? SystemDate { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// This and the limit values below are stored as strings; nothing here parses or checks
        /// their ranges.
        /// </summary>
        public string CurrencyDecimalCount { get; set; }
        public string SessionTimeout { get; set; }
        public string MaxRequestLength { get; set; }
        public string ExecutionTimeout { get; set; }

        #endregion

        #region Collections

        public ObservableCollection<DeploymentEnvironmentSetting> CustomSettings { get; set; }
        public ObservableCollection<string> CorsOrigins { get; set; }
        public ObservableCollection<ServiceEndpointSetting> RestServiceEndpoints { get; set; }
        public ObservableCollection<ServiceEndpointSetting> SoapServiceEndpoints { get; set; }
        public ObservableCollection<ServiceEndpointSetting> GrpcServiceEndpoints { get; set; }

        #endregion

        #region Rest Settings

        public RestInformationSettings RestInformationSettings { get; set; }

        #endregion

        #region Azure Settings

        /// <summary>
        /// Clone does not replace this reference, so a clone and its source share the same
        /// AzureSettings instance.
        /// </summary>
        public AzureSettings AzureSettings { get; set; }

        #endregion

        #region Server Specific Settings

        public string MaxJsonLength { get; set; }
        public bool UseSingleSignOn { get; set; }

        public List<EnvironmentWebConfigParameter> ViewElementWebConfigParameters { get; set; }
        public List<EnvironmentWebConfigMimeMap> ViewElementWebConfigMimeMaps { get; set; }

        #endregion

        #endregion
    }
}
