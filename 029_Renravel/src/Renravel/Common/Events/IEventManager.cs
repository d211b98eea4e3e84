/*
 * Wraps Prism event aggregation: each method names a PubSubEvent type and a payload type that must
 * derive from EventDataBase. Subscribe and SubscribeWhenActive hand back a SubscriptionToken,
 * which Unsubscribe later takes with the same event type.
 */
namespace Renravel.Common.Events
{
    public interface IEventManager
    {
        void Publish<TEvent, TPayload>(TPayload payload) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase;

        Prism.Events.SubscriptionToken Subscribe<TEvent, TPayload>(System.Action<TPayload> eventHandler, System.Predicate<TPayload> filter, Prism.Events.ThreadOption threadOption) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase;

        Prism.Events.SubscriptionToken SubscribeWhenActive<TEvent, TPayload>(Prism.IActiveAware activeAwareObject, System.Action<TPayload> eventHandler, System.Predicate<TPayload> filter) where TEvent : Prism.Events.PubSubEvent<TPayload>, new() where TPayload : EventDataBase;

        void Unsubscribe<TEvent>(Prism.Events.SubscriptionToken token) where TEvent : Prism.Events.EventBase, new();
    }
}
