using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a service address; its id is the attribute's <see cref="ServiceAddressAttributeChangeIdType"/> name.
    /// </summary>
    public class ServiceAddressAttributeChange : ChangeItem
    {
        public ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ServiceAddressAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
