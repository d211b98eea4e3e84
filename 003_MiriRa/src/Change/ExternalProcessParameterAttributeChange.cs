using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// A change to one attribute of an external process parameter; its id is the attribute's <see cref="ExternalProcessParameterAttributeChangeIdType"/> name.
    /// </summary>
    public class ExternalProcessParameterAttributeChange : ChangeItem
    {
        public ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        public ExternalProcessParameterAttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }
    }
}
