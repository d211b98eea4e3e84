using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a service process parameter; its id is the attribute's <see cref="ServiceParameterAttributeChangeIdType"/> name.
    /// </summary>
    public class ServiceParameterAttributeChange : ChangeItem
    {
        public ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ServiceParameterAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
