/*
 * Holds the settings for a C# build as a plain mutable bag: each value sits in a private field
 * behind a get/set property with no validation, conversion or change tracking. Numeric- and
 * time-like settings such as timeouts, request and JSON lengths and currency decimal count are
 * kept as strings, so whoever reads them must parse them. Service, reference and endpoint
 * collections are held by reference as sequences, while the two web config collections are
 * concrete lists that callers can edit in place. No field has an initializer, so every
 * reference-typed setting starts null and every flag false until assigned.
 */
namespace Renravel.Build
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography;
    using Renravel.Common.Configuration;
    using MiriRa.ExternalService;
    using MiriRa.Process;
    using MiriRa.WebService;

    /// <summary>
    /// Has only the implicit parameterless constructor, so a new instance carries no configuration
    /// until properties are assigned. Assignment order does not matter, because no setter reads
    /// another field.
    /// </summary>
    public class CSharpBuildSettings
    {
        private string _csharpProjectName;
        private DeploymentEnvironment _deploymentEnvironment;
        /// <summary>
        /// Stored exactly as assigned, including null or empty; nothing in this class checks its
        /// length or format.
        /// </summary>
        private string _projectEncryptionKey;
        private bool _debugMode;
        private string _debuggingLogFilePath;
        private bool _testMode;
        private bool _databaseMode;
        private bool _buildEntity;
        /// <summary>
        /// These sequence fields keep the reference passed to their setters. If a caller assigns a
        /// deferred query, each later enumeration runs it again and can see different items.
        /// </summary>
        private IEnumerable<ISoapServiceProcessDefinition> _soapServiceProcessDefinitions;
        /// <summary>
        /// Both endpoint collections are typed as the general IProcessDefinition rather than a
        /// protocol-specific definition interface, so any process definition can be placed in them.
        /// </summary>
        private IEnumerable<IProcessDefinition> _grpcServiceEndPoints;
        private IEnumerable<IProcessDefinition> _restServiceEndPoints;
        private IEnumerable<IExternalReferenceDefinition> _externalReferenceDefinitions;
        private IEnumerable<IRestServiceProcessDefinition> _restServiceProcessDefinitions;
        private IEnumerable<IRestServiceReferenceDefinition> _restServiceReferenceDefinitions;
        private IEnumerable<IGrpcServiceProcessDefinition> _grpcServiceProcessDefinitions;
        private IEnumerable<IGrpcServiceReferenceDefinition> _grpcServiceReferenceDefinitions;
        /// <summary>
        /// This and the string settings below are kept as raw text; a value that is not a valid
        /// date, number or duration is accepted here without complaint.
        /// </summary>
        private string _systemDate;
        private string _currencyCode;
        private string _currencySymbol;
        private string _currencyDecimalCount;
        private string _sessionTimeout;
        private string _defaultViewUrl;
        private bool _useSingleSignOn;
        private string _maxRequestLength;
        private string _executionTimeout;
        private string _maxJsonLength;
        /// <summary>
        /// Unlike the sequence settings above, these two are concrete lists. The getter hands out
        /// the stored list itself, so adding or removing items through it changes these settings
        /// directly.
        /// </summary>
        private List<EnvironmentWebConfigParameter> _viewElementWebConfigParameters;
        private List<EnvironmentWebConfigMimeMap> _viewElementWebConfigMimeMaps;

        public string CSharpProjectName
        {
            get
            {
                return this._csharpProjectName;
            }
            set
            {
                this._csharpProjectName = value;
            }
        }

        /// <summary>
        /// Returns the type's default value until a caller assigns an environment.
        /// </summary>
        public DeploymentEnvironment DeploymentEnvironment
        {
            get
            {
                return this._deploymentEnvironment;
            }
            set
            {
                this._deploymentEnvironment = value;
            }
        }

        public string ProjectEncryptionKey
        {
            get
            {
                return this._projectEncryptionKey;
            }
            set
            {
                this._projectEncryptionKey = value;
            }
        }

        /// <summary>
        /// DebugMode and DebuggingLogFilePath are independent: setting one neither sets nor checks
        /// the other, so a path can be present while the flag is false and vice versa.
        /// </summary>
        public bool DebugMode
        {
            get
            {
                return this._debugMode;
            }
            set
            {
                this._debugMode = value;
            }
        }

        public string DebuggingLogFilePath
        {
            get
            {
                return this._debuggingLogFilePath;
            }
            set
            {
                this._debuggingLogFilePath = value;
            }
        }

        /// <summary>
        /// TestMode, DatabaseMode and BuildEntity are separate flags with no interplay enforced
        /// here, so any combination of the three can be stored.
        /// </summary>
        public bool TestMode
        {
            get
            {
                return this._testMode;
            }
            set
            {
                this._testMode = value;
            }
        }

        public bool DatabaseMode
        {
            get
            {
                return this._databaseMode;
            }
            set
            {
                this._databaseMode = value;
            }
        }

        public bool BuildEntity
        {
            get
            {
                return this._buildEntity;
            }
            set
            {
                this._buildEntity = value;
            }
        }

        /// <summary>
        /// Null is accepted and returned as null, and a foreach over that null value throws.
        /// </summary>
        public IEnumerable<ISoapServiceProcessDefinition> SoapServiceProcessDefinitions
        {
            get
            {
                return this._soapServiceProcessDefinitions;
            }
            set
            {
                this._soapServiceProcessDefinitions = value;
            }
        }

        public IEnumerable<IProcessDefinition> GrpcServiceEndPoints
        {
            get
            {
                return this._grpcServiceEndPoints;
            }
            set
            {
                this._grpcServiceEndPoints = value;
            }
        }

        public IEnumerable<IProcessDefinition> RestServiceEndPoints
        {
            get
            {
                return this._restServiceEndPoints;
            }
            set
            {
                this._restServiceEndPoints = value;
            }
        }

        /// <summary>
        /// The external, REST and gRPC reference and process collections are independent of one
        /// another. The same definition object may appear in several of them, since nothing checks
        /// for duplicates.
        /// </summary>
        public IEnumerable<IExternalReferenceDefinition> ExternalReferenceDefinitions
        {
            get
            {
                return this._externalReferenceDefinitions;
            }
            set
            {
                this._externalReferenceDefinitions = value;
            }
        }

        public IEnumerable<IRestServiceProcessDefinition> RestServiceProcessDefinitions
        {
            get
            {
                return this._restServiceProcessDefinitions;
            }
            set
            {
                this._restServiceProcessDefinitions = value;
            }
        }

        public IEnumerable<IRestServiceReferenceDefinition> RestServiceReferenceDefinitions
        {
            get
            {
                return this._restServiceReferenceDefinitions;
            }
            set
            {
                this._restServiceReferenceDefinitions = value;
            }
        }

        public IEnumerable<IGrpcServiceProcessDefinition> GrpcServiceProcessDefinitions
        {
            get
            {
                return this._grpcServiceProcessDefinitions;
            }
            set
            {
                this._grpcServiceProcessDefinitions = value;
            }
        }

        public IEnumerable<IGrpcServiceReferenceDefinition> GrpcServiceReferenceDefinitions
        {
            get
            {
                return this._grpcServiceReferenceDefinitions;
            }
            set
            {
                this._grpcServiceReferenceDefinitions = value;
            }
        }

        public string SystemDate
        {
            get
            {
                return this._systemDate;
            }
            set
            {
                this._systemDate = value;
            }
        }

        public string CurrencyCode
        {
            get
            {
                return this._currencyCode;
            }
            set
            {
                this._currencyCode = value;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return this._currencySymbol;
            }
            set
            {
                this._currencySymbol = value;
            }
        }

        /// <summary>
        /// Although this describes a count, it holds text, so a value like "2" must be converted by
        /// the reader. A non-numeric string is stored just the same.
        /// </summary>
        public string CurrencyDecimalCount
        {
            get
            {
                return this._currencyDecimalCount;
            }
            set
            {
                this._currencyDecimalCount = value;
            }
        }

        public string SessionTimeout
        {
            get
            {
                return this._sessionTimeout;
            }
            set
            {
                this._sessionTimeout = value;
            }
        }

        public string DefaultViewUrl
        {
            get
            {
                return this._defaultViewUrl;
            }
            set
            {
                this._defaultViewUrl = value;
            }
        }

        public bool UseSingleSignOn
        {
            get
            {
                return this._useSingleSignOn;
            }
            set
            {
                this._useSingleSignOn = value;
            }
        }

        /// <summary>
        /// MaxRequestLength, ExecutionTimeout and MaxJsonLength are likewise strings stored without
        /// range checks, so negative or empty text passes through unchanged.
        /// </summary>
        public string MaxRequestLength
        {
            get
            {
                return this._maxRequestLength;
            }
            set
            {
                this._maxRequestLength = value;
            }
        }

        public string ExecutionTimeout
        {
            get
            {
                return this._executionTimeout;
            }
            set
            {
                this._executionTimeout = value;
            }
        }

        public string MaxJsonLength
        {
            get
            {
                return this._maxJsonLength;
            }
            set
            {
                this._maxJsonLength = value;
            }
        }

        /// <summary>
        /// Setting this replaces the whole list reference. A caller still holding the old list no
        /// longer affects these settings, while one holding the new list does.
        /// </summary>
        public List<EnvironmentWebConfigParameter> ViewElementWebConfigParameters
        {
            get
            {
                return this._viewElementWebConfigParameters;
            }
            set
            {
                this._viewElementWebConfigParameters = value;
            }
        }

        /// <summary>
        /// Follows the same sharing rule as the parameter list: the returned list is the stored
        /// instance, and it is null until assigned.
        /// </summary>
        public List<EnvironmentWebConfigMimeMap> ViewElementWebConfigMimeMaps
        {
            get
            {
                return this._viewElementWebConfigMimeMaps;
            }
            set
            {
                this._viewElementWebConfigMimeMaps = value;
            }
        }
    }
}
