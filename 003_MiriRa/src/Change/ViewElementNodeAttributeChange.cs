using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a view element node; its id is the attribute's <see cref="ViewElementNodeAttributeChangeIdType"/> name.
    /// </summary>
    public class ViewElementNodeAttributeChange : ChangeItem
    {
        public ViewElementNodeAttributeChange(ViewElementNodeAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ViewElementNodeAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
