/*
 * Gives typed, read-only views of an identity token DCO: each identifier property passes the DCO's
 * value straight through, and every member copes with a null DCO. Identifiers then come back null,
 * Type falls back to DataTransfer and IsDefaultUser is false.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;

namespace MiriRa.Project
{
    /// <summary>
    /// The project's identity token settings: the model that holds the user's identity and the properties and
    /// behaviors that load it, read from the project's identity token DCO.
    /// </summary>
    public class IdentityTokenSetting
    {
        public IdentityTokenSetting(IdentityTokenDco identityTokenDco, IOperatingContext operatingContext)
        {
            IdentityTokenDco = identityTokenDco;
            OperatingContext = operatingContext;
        }

        public IdentityTokenDco IdentityTokenDco { get; }

        public IOperatingContext OperatingContext { get; }

        /// <summary>
        /// The DCO's type string is matched against the enum names ignoring case, so "datatransfer"
        /// gives DataTransfer. A null DCO, a null string or an unmatched name also gives
        /// DataTransfer.
        /// </summary>
        public IdentityType Type => Enum.TryParse(IdentityTokenDco?.Type, true, out IdentityType type) ? type : IdentityType.DataTransfer;

        public Identifier ModelDefinitionId => IdentityTokenDco?.ModelId;

        public Identifier IdentifierPropertyId => IdentityTokenDco?.IdentifierPropertyId;

        public Identifier LoadIdentifierBehaviorId => IdentityTokenDco?.LoadIdentifierBehaviorId;

        public Identifier LoadSystemIdentifierBehaviorId => IdentityTokenDco?.LoadSystemIdentifierBehaviorId;

        public Identifier UsernamePropertyId => IdentityTokenDco?.UsernamePropertyId;

        public Identifier LoadUsernameBehaviorId => IdentityTokenDco?.LoadUsernameBehaviorId;

        public Identifier GetSecurityGroupsBehaviorId => IdentityTokenDco?.GetSecurityGroupsBehaviorId;

        /// <summary>
        /// False when no DCO was given, so callers need no null check before reading the flag.
        /// </summary>
        public bool IsDefaultUser => IdentityTokenDco != null && IdentityTokenDco.IsDefaultUser;
    }
}
