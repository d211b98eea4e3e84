/*
 * Converts identity token settings between an IdentityTokenDco and an IdentityTokenSettings child
 * of a provider XML element. Deserialize reads each setting from an optional child element and
 * turns identifier texts into Identifier values through ParseIdentifier. Serialize appends the
 * same element names. It skips null identifiers and a Type that fails IsNotEmpty, but writes
 * IsDefaultUser every time, so any element it produces carries that flag.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    public class IdentityTokenSettingDao : IIdentityTokenDao
    {
        /// <summary>
        /// Returns null when the provider has no IdentityTokenSettings child, so callers must treat
        /// null as no settings rather than expect an empty object.
        /// </summary>
        public IdentityTokenDco Deserialize(XElement identityTokenProvider)
        {
            IdentityTokenDco identityTokenDco = null;
            // XElement.Element looks only at direct children and takes the first match, so a
            // second IdentityTokenSettings element, or one nested deeper, is ignored.
            var identityTokenElement = identityTokenProvider.Element("IdentityTokenSettings");
            if (identityTokenElement != null)
            {
                identityTokenDco = new IdentityTokenDco
                {
                    Type = identityTokenElement.OptionalElement<string>("Type"),
                    ModelId = ParseIdentifier(identityTokenElement, "ModelId"),
                    IdentifierPropertyId = ParseIdentifier(identityTokenElement, "IdentifierPropertyId"),
                    LoadIdentifierBehaviorId = ParseIdentifier(identityTokenElement, "LoadIdentifierBehaviorId"),
                    LoadSystemIdentifierBehaviorId = ParseIdentifier(identityTokenElement, "LoadSystemIdentifierBehaviorId"),
                    GetSecurityGroupsBehaviorId = ParseIdentifier(identityTokenElement, "GetSecurityGroupsBehaviorId"),
                    UsernamePropertyId = ParseIdentifier(identityTokenElement, "UsernamePropertyId"),
                    LoadUsernameBehaviorId = ParseIdentifier(identityTokenElement, "LoadUsernameBehaviorId"),
                    IsDefaultUser = identityTokenElement.OptionalElement<bool>("IsDefaultUser") 
                };
            }

            return identityTokenDco;
        }

        /// <summary>
        /// A null Dco adds nothing to the provider, not even an empty IdentityTokenSettings
        /// element. Otherwise each call appends a new one, so serializing twice into the same
        /// provider leaves two, and Deserialize reads only the first.
        /// </summary>
        public void Serialize(IdentityTokenDco identityTokenDco, XElement identityTokenProvider)
        {
            if (identityTokenDco == null)
            {
                return;
            }

            var identityTokenElement = new XElement("IdentityTokenSettings");
            // The container is attached before its children are built; because XElement is a
            // reference type, the children added below still end up inside the provider's tree.
            identityTokenProvider.Add(identityTokenElement);
            if (identityTokenDco.Type.IsNotEmpty())
            {
                var typeElement = new XElement("Type", identityTokenDco.Type);
                identityTokenElement.Add(typeElement);
            }

            if (identityTokenDco.ModelId != null)
            {
                // Passing the Identifier as content makes XLinq store its string form as the
                // element text, which ParseIdentifier later hands back to Identifier.Parse when
                // reading.
                var modelIdElement = new XElement("ModelId", identityTokenDco.ModelId);
                identityTokenElement.Add(modelIdElement);
            }

            if (identityTokenDco.IdentifierPropertyId != null)
            {
                var identifierPropertyIdElement = new XElement("IdentifierPropertyId", identityTokenDco.IdentifierPropertyId);
                identityTokenElement.Add(identifierPropertyIdElement);
            }

            if (identityTokenDco.LoadIdentifierBehaviorId != null)
            {
                var loadIdentifierBehaviorIdElement = new XElement("LoadIdentifierBehaviorId", identityTokenDco.LoadIdentifierBehaviorId);
                identityTokenElement.Add(loadIdentifierBehaviorIdElement);
            }

            if (identityTokenDco.LoadSystemIdentifierBehaviorId != null)
            {
                var loadSystemIdentifierBehaviorIdElement = new XElement("LoadSystemIdentifierBehaviorId", identityTokenDco.LoadSystemIdentifierBehaviorId);
                identityTokenElement.Add(loadSystemIdentifierBehaviorIdElement);
            }

            if (identityTokenDco.GetSecurityGroupsBehaviorId != null)
            {
                var getSecurityGroupsBehaviorIdElement = new XElement("GetSecurityGroupsBehaviorId", identityTokenDco.GetSecurityGroupsBehaviorId);
                identityTokenElement.Add(getSecurityGroupsBehaviorIdElement);
            }

            if (identityTokenDco.UsernamePropertyId != null)
            {
                var usernamePropertyIdElement = new XElement("UsernamePropertyId", identityTokenDco.UsernamePropertyId);
                identityTokenElement.Add(usernamePropertyIdElement);
            }

            if (identityTokenDco.LoadUsernameBehaviorId != null)
            {
                var loadUsernameBehaviorIdElement = new XElement("LoadUsernameBehaviorId", identityTokenDco.LoadUsernameBehaviorId);
                identityTokenElement.Add(loadUsernameBehaviorIdElement);
            }

            // Unlike the identifiers, this element has no guard and is added for every non-null
            // Dco.
            var isDefaultUserElement = new XElement("IsDefaultUser", identityTokenDco.IsDefaultUser);
            identityTokenElement.Add(isDefaultUserElement);
        }

        /// <summary>
        /// Reads the child as an optional string and passes it to Identifier.Parse through
        /// IfNotNull, with null given as the alternative result for an absent value.
        /// </summary>
        private Identifier ParseIdentifier(XElement element, string name)
            => element.OptionalElement<string>(name).IfNotNull(Identifier.Parse, null);
    }
}
