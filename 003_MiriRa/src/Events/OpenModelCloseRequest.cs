/*
 * Pairs a self-typed composite event with a data class naming one model definition; its private
 * setter keeps that model fixed once constructed.
 */
using Renravel.Common.Events;
using MiriRa.Common;
using MiriRa.Entity;

namespace MiriRa.Events
{
    public class OpenModelCloseRequest : CompositeEventBase<OpenModelCloseRequest, OpenModelCloseRequestData>
    {
    }

    public class OpenModelCloseRequestData : EventDataBase
    {
        public IModelDefinition ModelDefinition { get; private set; }

        public OpenModelCloseRequestData(IModelDefinition modelDefinition)
        {
            ModelDefinition = modelDefinition;
        }
    }
}
