using System;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
    /// <summary>
    /// Change item recorded for one attribute, keyed by its identifier and change kind.
    /// </summary>
    public class AttributeChange : ChangeItem
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeChange" /> class.
        /// </summary>
        /// <param name="attributeChangeId">The unique identifier for the attribute change.</param>
        /// <param name="changeType">Type of the change.</param>
        public AttributeChange(Identifier attributeChangeId, ChangeType changeType)
            : base(attributeChangeId, changeType)
        {
        }

        public AttributeChange(AttributeChangeIdType attributeChangeIdType, ChangeType changeType)
            : base(new StringIdentifier(Convert.ToString(attributeChangeIdType)), changeType)
        {
        }

        #endregion
    }
}
