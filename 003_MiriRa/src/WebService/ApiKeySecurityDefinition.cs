/*
 * Holds an API-key security definition for a REST service: where the key travels, the parameter
 * name that carries it, and the key itself as a SecureString. It builds on SecurityDefinition,
 * whose OnPropertyChanged each setter calls only after the stored value actually changes.
 * RestSecurityType always reports ApiKey.
 */
using System;
using System.Security;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.RestService;

namespace MiriRa.WebService
{
    public class ApiKeySecurityDefinition : SecurityDefinition, IApiKeySecurityDefinition
    {
        #region Fields

        private ApiKeyLocationType _location;
        private string _parameterName;
        private SecureString _apiKey;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the Id, so Location stays at the enum's default value and ParameterName and
        /// ApiKey stay null.
        /// </summary>
        public ApiKeySecurityDefinition(Identifier id)
            : base(id)
        {
        }

        public ApiKeySecurityDefinition(string contractName, string name, ApiKeyLocationType location, string parameterName, Identifier id)
            : base(contractName, name, id)
        {
            Location = location;
            ParameterName = parameterName;
        }

        /// <summary>
        /// Runs the five-argument constructor first, so the base names, Location and ParameterName
        /// are set before the key.
        /// </summary>
        public ApiKeySecurityDefinition(string contractName, string name, ApiKeyLocationType location, string parameterName, SecureString apiKey, Identifier id)
            : this(contractName, name, location, parameterName, id)
        {
            ApiKey = apiKey;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The location of the api key.
        /// </summary>
        public ApiKeyLocationType Location
        {
            get { return _location; }
            set
            {
                if (_location == value)
                    return;

                _location = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The name of the parameter to use to pass the api key in the rest call.
        /// </summary>
        public string ParameterName
        {
            get { return _parameterName; }
            set
            {
                if (string.Equals(_parameterName, value, StringComparison.Ordinal))
                    return;

                _parameterName = value;
                OnPropertyChanged();
            }
        }

        public SecureString ApiKey
        {
            get { return _apiKey; }
            set
            {
                // Equals here falls back to SecureString's reference comparison, so assigning a
                // different instance that holds the same characters still raises a change.
                if (Equals(_apiKey, value))
                    return;

                _apiKey = value;
                OnPropertyChanged();
            }
        }

        public RestSecurityType RestSecurityType
        {
            get { return RestSecurityType.ApiKey; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps text to ApiKeyLocationType: empty input gives Unknown without any parsing, and any
        /// other text goes through ToEnum.
        /// </summary>
        private static ApiKeyLocationType EnumParser(string value)
        {
            var returnValue = ApiKeyLocationType.Unknown;
            if (value.IsNotEmpty())
            {
                returnValue = value.ToEnum<ApiKeyLocationType>();
            }
            return returnValue;
        }
        #endregion
    }
}
