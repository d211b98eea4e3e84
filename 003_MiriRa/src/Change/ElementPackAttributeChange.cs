using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of an element pack; its id is the attribute's <see cref="ElementPackAttributeChangeIdType"/> name.
    /// </summary>
    public class ElementPackAttributeChange : ChangeItem
    {
        public ElementPackAttributeChange(ElementPackAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ElementPackAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
