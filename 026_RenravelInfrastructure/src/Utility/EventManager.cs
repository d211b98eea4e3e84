namespace Renravel.Infrastructure.Utility
{
	// Imports
	using System;
	using Common;
	using Common.Attribute;
	using Common.Events;
	using Prism.Events;
	using Prism;

	/// <summary>
	/// Declares an event manager object that subscribe and publish events to other objects.
	/// </summary>
	[Singleton]
	public class EventManager : IEventManager
	{
		// Declarations
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Initializes an instance of <see cref="EventManager"/>.
		/// </summary>
		public EventManager(IEventAggregator eventAggregator)
		{
			// Initializations
			this._eventAggregator = eventAggregator;
		}

		#region IEventManager implementation ............................................
		/// <summary>
		/// Publishes an event of type <see cref="TEvent"/>.
		/// </summary>
		public void Publish<TEvent, TPayload>(TPayload payload)
			where TEvent : PubSubEvent<TPayload>, new()
			where TPayload : EventDataBase
		{
			// The error is logged with the event type name and then rethrown with `throw;`, so
			// callers still see the original exception and stack trace.
			try
			{
				this._eventAggregator.GetEvent<TEvent>().Publish(payload);
			}
			catch (Exception ex)
			{
				var eventType = ExceptionLogger.Try(() => typeof(TEvent).Name);
				ExceptionLogger.LogException(ex, "publishing [{0}]", eventType);
				throw;
			}
		}

		/// <summary>
		/// Subscribes the <see cref="eventHandler"/> to an event of type <see cref="TEvent"/>.
		/// </summary>
		public SubscriptionToken Subscribe<TEvent, TPayload>(Action<TPayload> eventHandler, Predicate<TPayload> filter, ThreadOption threadOption)
			where TEvent : PubSubEvent<TPayload>, new()
			where TPayload : EventDataBase
		{
			// Declarations
			SubscriptionToken subscriptionToken = null;

			try
			{
				// Subscribe to the event
				var pubSubEvent = this._eventAggregator.GetEvent<TEvent>();
				
				// Passing true keeps a strong reference to the handler, so it stays alive and
				// keeps receiving events until Unsubscribe is called with the returned token.
				subscriptionToken = pubSubEvent.Subscribe(eventHandler, threadOption, true, filter);

				// Return the subscription token
				return subscriptionToken;
			}
			catch (Exception ex)
			{
				var eventType = ExceptionLogger.Try(() => typeof(TEvent).Name);
				ExceptionLogger.LogException(ex, "subscribing to [{0}]", eventType);
				throw;
			}
		}

		/// <summary>
		/// Only publish to <see cref="eventHandler"/> when the target <see cref="activeAwareObject"/> is active.
		/// </summary>
		public SubscriptionToken SubscribeWhenActive<TEvent, TPayload>(IActiveAware activeAwareObject, Action<TPayload> eventHandler, Predicate<TPayload> filter)
			where TEvent : PubSubEvent<TPayload>, new()
			where TPayload : EventDataBase
		{
			// This catch only covers failures while subscribing; exceptions thrown by the handler
			// surface through the publisher's call instead.
			try
			{
				// Always runs on the publisher thread, so IsActive is read at the moment each
				// event is delivered.
				return this.Subscribe<TEvent, TPayload>(payload =>
				{
					// Events that arrive while the object is inactive are dropped, not queued for
					// later delivery.
					if (activeAwareObject.IsActive)
					{
						eventHandler(payload);
					}
				}, filter, ThreadOption.PublisherThread);
			}
			catch (Exception ex)
			{
				var eventType = ExceptionLogger.Try(() => typeof(TEvent).Name);
				ExceptionLogger.LogException(ex, "subscribing to [{0}]", eventType);
				throw;
			}
		}

		/// <summary>
		/// Un-Subscribes to an event of type <see cref="TEvent"/>.
		/// </summary>
		public void Unsubscribe<TEvent>(SubscriptionToken token) where TEvent : EventBase, new()
		{
			// The token must come from a subscription to the same TEvent, because it is looked up
			// only on that event.
			try
			{
				this._eventAggregator.GetEvent<TEvent>().Unsubscribe(token);
			}
			catch (Exception ex)
			{
				var eventType = ExceptionLogger.Try(() => typeof(TEvent).Name);
				ExceptionLogger.LogException(ex, "unsubscribing from [{0}]", eventType);
				throw;
			}
		}
		#endregion .......................................................................
	}
}
