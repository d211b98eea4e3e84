/*
 * Holds a basic-authentication security definition, a username and a SecureString password, on top
 * of the names and Id that SecurityDefinition keeps. Both setters skip unchanged values and
 * otherwise raise PropertyChanged through the base class, and RestSecurityType always reports
 * Basic.
 */
using System;
using System.Security;

using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.RestService;

namespace MiriRa.WebService
{
    public class BasicSecurityDefinition : SecurityDefinition, IBasicSecurityDefinition
    {
        #region Fields

        private string _username;
        private SecureString _password;

        #endregion

        #region Constructors

        public BasicSecurityDefinition(string contractName, string name, Identifier id)
            : base(contractName, name, id)
        {
        }

        /// <summary>
        /// Chains to the three-argument constructor, then assigns through the properties so each
        /// value passes the same change check.
        /// </summary>
        public BasicSecurityDefinition(string contractName, string name, string username, SecureString password, Identifier id)
            : this(contractName, name, id)
        {
            Username = username;
            Password = password;
        }

        #endregion

        #region Properties

        public string Username
        {
            get { return _username; }
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                    return;

                _username = value;
                OnPropertyChanged();
            }
        }

        public SecureString Password
        {
            get { return _password; }
            set
            {
                // SecureString compares by reference here, so a new instance holding the same
                // password still counts as a change.
                if (Equals(_password, value))
                    return;

                _password = value;
                OnPropertyChanged();
            }
        }

        public RestSecurityType RestSecurityType
        {
            get { return RestSecurityType.Basic; }
        }

        #endregion
    }
}
