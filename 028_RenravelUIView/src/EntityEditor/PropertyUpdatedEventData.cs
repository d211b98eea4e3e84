/*
 * Carries event data for a changed entity property: which entity, the property before and after
 * the change, and the kind of change. The constructor sets all four values, and afterwards only
 * EntityId can be reassigned from outside.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using MiriRa.Entity;


namespace Renravel.UI.View.EntityEditor
{
    public class PropertyUpdatedEventData : EventDataBase
    {
        #region Public Properties
        public Identifier EntityId { get; set; }
        public EntityDefinitionProperty NewEntityDefinitionProperty { get; private set; }
        public PropertyChangeType PropertyChangeType { get; private set; }
        /// <summary>
        /// Paired with NewEntityDefinitionProperty so that a handler can compare the state before
        /// and after the change.
        /// </summary>
        public EntityDefinitionProperty OldEntityDefinitionProperty { get; private set; }
        #endregion Public Properties


        #region CTOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyUpdatedEventData(Identifier entityId, EntityDefinitionProperty oldEntityDefinitionProperty, EntityDefinitionProperty newEntityDefinitionProperty, PropertyChangeType propertyChangeType)
        {
            EntityId = entityId;
            OldEntityDefinitionProperty = oldEntityDefinitionProperty;
            NewEntityDefinitionProperty = newEntityDefinitionProperty;
            PropertyChangeType = propertyChangeType;
        }
        #endregion CTOR

    }
}
