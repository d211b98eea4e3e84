#region

using System;
using Renravel.Common.Identifiers;

#endregion

namespace MiriRa.Entity
{
    /// <summary>
    /// An entity that extends another entity and keeps a reference to its source.
    /// </summary>
    public interface IExtendedEntityDefinition : IEntityDefinition
    {
        /// <summary>
        /// The entity definition that this derived definition extends.
        /// </summary>
        IEntityDefinition ExtendedEntity { get; }

        /// <summary>
        /// The name at the time it was last within the change set.
        /// </summary>
        string LastKnownName { get; set; }

        /// <summary>
        /// The entity definition that this derived definition extends.
        /// </summary>
        /// <remarks>
        /// This property is obsolete. See <see cref="ExtendedEntity"/>.
        /// </remarks>
        [Obsolete("Consider using ExtendedEntity instead.")]
        IEntityDefinition MergedFrom { get; }

        /// <summary>
        /// Helper method for retrieving the Identifier from MergedFrom
        /// </summary>
        /// <remarks>
        /// This property is obsolete. See <see cref="UpdateMergeSource"/> and <see cref="ExtendedEntity"/>.
        /// </remarks>
        [Obsolete("Consider using ExtendedEntity instead.")]
        Identifier MergedFromId { get; }

        /// <summary>
        /// Request that the ExtendedEntity be refreshed on next access.
        /// </summary>
        void InvalidateExtendedEntityCache();

        /// <summary>
        /// Update the source model reference.
        /// </summary>
        void UpdateMergeSource(Identifier mergeSourceId);
    }
}
