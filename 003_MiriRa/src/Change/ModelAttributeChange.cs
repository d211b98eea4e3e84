using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of a model; its id is the attribute's <see cref="ModelAttributeChangeIdType"/> name.
    /// </summary>
    public class ModelAttributeChange : ChangeItem
    {
        public ModelAttributeChange(ModelAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ModelAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
