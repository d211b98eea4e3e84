using Renravel.Common.Identifiers;
using System;

namespace MiriRa.Change
{
    /// <summary>A change base.</summary>
    public abstract class ChangeBase : IdentifierProvider
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeBase" /> class.
        /// </summary>
        /// <param name="identifier">The unique identifier.</param>
        /// <param name="changeType">Type of the change.</param>
        protected ChangeBase(Identifier identifier, ChangeType changeType)
            : base(identifier)
        {
            // Fixed at construction; the private setter keeps it constant for the change's
            // lifetime.
            ChangeType = changeType;
        }

        #endregion

        public ChangeType ChangeType { get; private set; }
    }
}
