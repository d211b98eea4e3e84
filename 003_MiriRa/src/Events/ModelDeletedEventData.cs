/*
 * Carries a ModelType and a model Identifier, both taken by the constructor; their setters are
 * public, so handlers can change them afterwards.
 */
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
    public class ModelDeletedEventData : EventDataBase
    {
        public ModelType ModelType { get; set; }

        public Identifier ModelIdentifier { get; set; }

        public ModelDeletedEventData(ModelType modelType, Identifier modelIdentifier)
        {
            ModelType = modelType;
            ModelIdentifier = modelIdentifier;
        }
    }
}
