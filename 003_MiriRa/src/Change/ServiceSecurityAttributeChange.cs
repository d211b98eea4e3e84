using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a service security definition; its id is the attribute's <see cref="ServiceSecurityAttributeChangeIdType"/> name.
    /// </summary>
    public class ServiceSecurityAttributeChange : ChangeItem
    {
        public ServiceSecurityAttributeChange(ServiceSecurityAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ServiceSecurityAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
