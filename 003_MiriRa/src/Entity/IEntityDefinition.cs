using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.View;

namespace MiriRa.Entity
{
    /// <summary>
    /// The attribute ties this interface to the Entity model type.
    /// </summary>
    [ModelTypeAssociation(ModelType.Entity)]
    public interface IEntityDefinition : IPropertiesProviderModelDefinition, IInheritanceModel
    {
        /// <summary>
        /// The base entity; null means it has no base.
        /// </summary>
        IEntityDefinition BasedOn { get; set; }

        /// <summary>
        /// Sets the base entity explicitly, in addition to the BasedOn setter.
        /// </summary>
        void SetBasedOn(IEntityDefinition value);

        /// <summary>
        /// The child entities.
        /// </summary>
        IEnumerable<IEntityDefinition> Children { get; }

        /// <summary>
        /// Data stored for this entity.
        /// </summary>
        DataEntryCollection DataEntries { get; }

        /// <summary>
        /// The enumeration values; HasEnumerationEntries reports whether there are any.
        /// </summary>
        EnumerationEntryCollection EnumerationEntries { get; set; }

        /// <summary>
        /// Returns a collection of events for this entity.
        /// </summary>
        EventCollection Events { get; }

        bool HasEnumerationEntries { get; }

        /// <summary>
        /// The top of the BasedOn chain.
        /// </summary>
        IEntityDefinition InheritanceRoot { get; }

        /// <summary>
        /// Indicates whether the entity definition is derived or not.
        /// </summary>
        bool IsDerived { get; }

        /// <summary>
        ///     Gets a flag indicating whether the model is different from its base definition.
        /// </summary>
        bool IsDifferentFromParent { get; }

        /// <summary>
        /// The description taken from the root of the chain.
        /// </summary>
        string RootDescription { get; }

        /// <summary>
        ///     A reference to the matching Entity definition in the target change set.
        /// </summary>
        Identifier TargetChangeSetId { get; set; }

        /// <summary>
        /// Rebuilds derived state after the base changes.
        /// </summary>
        void Refresh();

        void RefreshProperties();

        /// <summary>
        /// Rebuilds a single property by identifier.
        /// </summary>
        void RefreshProperty(Identifier propertyId);

        /// <summary>
        /// Returns the event linked to the given view.
        /// </summary>
        EventDefinition RetrieveAssociatedEvent(IViewDefinition viewDefinition);
    }
}
