using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a process parameter; its id is the attribute's <see cref="ParameterAttributeChangeIdType"/> name.
    /// </summary>
    public class ParameterAttributeChange : ChangeItem
    {
        public ParameterAttributeChange(ParameterAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ParameterAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
