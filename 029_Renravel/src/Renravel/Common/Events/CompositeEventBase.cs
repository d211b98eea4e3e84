using Renravel.Common.ServiceLocation;
using Prism;
using Prism.Events;
using System;

namespace Renravel.Common.Events
{
	using Exception = System.Exception;
	/// <summary>
	/// This class provides subscription/publishing facilities for events based around Prism event aggregation framework. By deriving from this class you can create subclasses 
	/// for each event you want to use in your application.
	/// </summary>
	public class CompositeEventBase<TEvent, TEventData> : PubSubEvent<TEventData>
		where TEvent : PubSubEvent<TEventData>, new()
		where TEventData : EventDataBase
	{
		/// <summary>
		/// Resolved from the service factory on every access rather than cached, so each call uses
		/// whatever singleton is registered at that moment.
		/// </summary>
		private static IEventManager _eventManager => ServiceFactory.Current.GetSingleton<IEventManager>();

		/// <summary>
		/// Publish an event with its data.
		/// </summary>
		/// <param name="eventData">The eventData containing the information to be passed to event subscribers.</param>
		public static void PublishEvent( TEventData eventData )
		{
			// Every failure is logged with the event name and then rethrown, so callers still see
			// the original exception and stack trace.
			try
			{
				_eventManager.Publish<TEvent, TEventData>( eventData );
			}
			catch ( Exception ex )
			{
				// The name lookup is wrapped in ExceptionLogger.Try so that building the log
				// message cannot raise a second exception inside the handler.
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "publishing event [{0}]", eventNameString );
				// A bare throw keeps the original stack trace; throw ex would reset it.
				throw;
			}
		}

		/// <summary>
		/// Publish an event with its data.
		/// </summary>
		public static void PublishEvent()
		{
			try
			{
				// Publishes a default instance of the event data, so TEventData needs a public
				// parameterless constructor or this throws at run time; that failure is logged and
				// rethrown like a publish failure.
				TEventData eventData = Activator.CreateInstance<TEventData>();
				_eventManager.Publish<TEvent, TEventData>( eventData );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "publishing event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published.
		/// </summary>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeUsing( Action<TEventData> eventHandler )
		{
			try
			{
				// Defaults to the publisher's thread, so the handler runs synchronously inside
				// PublishEvent and any exception it throws surfaces there.
				return SubscribeUsing( eventHandler, ThreadOption.PublisherThread );
			}
			catch ( Exception ex )
			{
				// This overload delegates to one that already logs, so a failure is logged twice,
				// once for each level.
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published.
		/// </summary>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeUsing( Action<TEventData> eventHandler, ThreadOption threadOption )
		{
			try
			{
				// A null filter is passed for the unfiltered case, leaving the event manager to
				// deliver every notification.
				return _eventManager.Subscribe<TEvent, TEventData>( eventHandler, null, threadOption );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published.
		/// </summary>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <param name="filter">Delegate that filters which event notifications are sent to the subscriber.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeUsing( Action<TEventData> eventHandler, Predicate<TEventData> filter )
		{
			try
			{
				// Like the unfiltered overload, this defaults to the publisher's thread.
				return SubscribeUsing( eventHandler, filter, ThreadOption.PublisherThread );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published.
		/// </summary>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <param name="filter">Delegate that filters which event notifications are sent to the subscriber.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeUsing( Action<TEventData> eventHandler, Predicate<TEventData> filter, ThreadOption threadOption )
		{
			try
			{
				return _eventManager.Subscribe<TEvent, TEventData>( eventHandler, filter, threadOption );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published, this adds in UI awareness to the subscription, in that if the 
		/// delegate being subscribed is a method on an object that derives from IActiveAware, the active aware object will be checked.
		/// If the active aware object is not active it will not get the event otherwise it will.
		/// </summary>
		/// <param name="activeAwareObject">IActiveAware object used to determine the Active state.</param>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeWhenActive( IActiveAware activeAwareObject, Action<TEventData> eventHandler )
		{
			try
			{
				// Passes a null filter, so only the active state of the object limits delivery.
				return SubscribeWhenActive( activeAwareObject, eventHandler, null );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Subscribe to receive notifications when an event is published, this adds in UI awareness to the subscription, in that if the 
		/// delegate being subscribed is a method on an object that derives from IActiveAware, the active aware object will be checked.
		/// If the active aware object is not active it will not get the event otherwise it will.
		/// </summary>
		/// <param name="activeAwareObject">IActiveAware object used to determine the Active state.</param>
		/// <param name="eventHandler">Delegate that handles the event execution.</param>
		/// <param name="filter">Delegate that filters which event notifications are sent to the subscriber.</param>
		/// <returns><see cref="SubscriptionToken"/>, which can can be used to unsubscribe from the event.</returns>
		public static SubscriptionToken SubscribeWhenActive( IActiveAware activeAwareObject, Action<TEventData> eventHandler, Predicate<TEventData> filter )
		{
			try
			{
				// No thread option is passed here; the event manager decides which thread the
				// handler runs on.
				return _eventManager.SubscribeWhenActive<TEvent, TEventData>( activeAwareObject, eventHandler, filter );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "subscribing to event [{0}]", eventNameString );
				throw;
			}
		}

		/// <summary>
		/// Unsubscribe from an event.
		/// </summary>
		public static void UnsubscribeFrom( SubscriptionToken subscriptionToken )
		{
			try
			{
				// The token must come from a subscription to this same TEvent, because the
				// unsubscribe is scoped to that event type.
				_eventManager.Unsubscribe<TEvent>( subscriptionToken );
			}
			catch ( Exception ex )
			{
				string eventNameString = ExceptionLogger.Try( () => typeof( TEvent ).Name );

				ExceptionLogger.LogException( ex, "unsubscribing from event [{0}]", eventNameString );
				throw;
			}
		}
	}
}
