/*
 * Pairs a self-typed composite event with data naming a model definition and a batch change
 * Identifier; both have private setters, so the constructor alone fixes them.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;

namespace MiriRa.Events
{
    public class OpenModelUpdateRequest : CompositeEventBase<OpenModelUpdateRequest, OpenModelUpdateRequestData>
    {
    }

    public class OpenModelUpdateRequestData : EventDataBase
    {
        public IModelDefinition ModelDefinition { get; private set; }

        /// <summary>
        /// Passed in beside the model so that subscribers can tie this update request to the batch
        /// of changes that produced it.
        /// </summary>
        public Identifier BatchChangeId { get; private set; }

        public OpenModelUpdateRequestData(IModelDefinition modelDefinition, Identifier batchChangeId)
        {
            ModelDefinition = modelDefinition;
            BatchChangeId = batchChangeId;
        }
    }
}
