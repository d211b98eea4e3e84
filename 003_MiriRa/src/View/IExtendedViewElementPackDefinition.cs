using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Describes an object which represents a user-defined extension of a view element pack
    /// </summary>
    public interface IExtendedViewElementPackDefinition : IViewElementPackDefinition, INamespaceProvider
    {
        /// <summary>
        /// Refreshes the properties on this view element pack definition
        /// </summary>
        void RefreshProperties();

        /// <summary>
        /// Gets the last known name
        /// </summary>
        string LastKnownName { get; set; }

        /// <summary>
        /// The pack this extension was merged from, and its id. Calling UpdateMergeSource with a
        /// new id changes the source.
        /// </summary>
        IViewElementPackDefinition MergedFrom { get; }
        Identifier MergedFromId { get; }

        /// <summary>
        /// Updates the merge source by id
        /// </summary>
        /// <param name="mergeSourceId">The merge source id</param>
        void UpdateMergeSource(Identifier mergeSourceId);
    }
}
