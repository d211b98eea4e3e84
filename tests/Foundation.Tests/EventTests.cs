/*
 * Tests the static publish and subscribe helpers of a composite event. A SingleServiceLocator
 * holds an event manager built over a Prism EventAggregator. Each test then checks one
 * subscription feature: removal by token, a filter predicate, or gating by an IActiveAware owner.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism;
using Prism.Events;
using Renravel.Common.Events;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure.Utility;
using Xunit;

namespace Foundation.Tests
{
    public class SampleEventData : EventDataBase
    {
        public string Text { get; set; }
    }

    public class SampleEvent : CompositeEventBase<SampleEvent, SampleEventData> { }

    /// <summary>
    /// This locator returns the held object for any type that object is an instance of, and null
    /// otherwise. DoGetAllInstances yields that single answer, even when it is null.
    /// </summary>
    internal class SingleServiceLocator : ServiceLocatorImplBase
    {
        private readonly object _service;

        public SingleServiceLocator(object service) { _service = service; }

        protected override object DoGetInstance(Type serviceType, string key) => serviceType.IsInstanceOfType(_service) ? _service : null;

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) { yield return DoGetInstance(serviceType, null); }
    }

    public class EventTests
    {
        public EventTests()
        {
            // xUnit creates a new class instance for every test, so this setup reruns each time.
            // It replaces the locator provider, and the ServiceFactory.Current value, that an
            // earlier test may have left.
            ServiceLocator.SetLocatorProvider(() => new SingleServiceLocator(new EventManager(new EventAggregator())));
            ServiceFactory.Current = null;
        }

        [Fact]
        public void PublishedEventReachesSubscriberUntilUnsubscribed()
        {
            var received = new List<string>();
            var token = SampleEvent.SubscribeUsing(data => received.Add(data.Text));

            SampleEvent.PublishEvent(new SampleEventData { Text = "first" });
            // Unsubscribing with the token returned by SubscribeUsing must keep the second publish
            // from reaching the handler, so only "first" is recorded.
            SampleEvent.UnsubscribeFrom(token);
            SampleEvent.PublishEvent(new SampleEventData { Text = "second" });

            Assert.Equal(new[] { "first" }, received);
        }

        [Fact]
        public void FilteredAndInactiveSubscribersAreSkipped()
        {
            var filtered = new List<string>();
            var active = new ActiveAware();
            var whenActive = new List<string>();
            // The filter admits only texts starting with "a". Of apple and banana, only apple is
            // added to the filtered list.
            SampleEvent.SubscribeUsing(data => filtered.Add(data.Text), data => data.Text.StartsWith("a"));
            SampleEvent.SubscribeWhenActive(active, data => whenActive.Add(data.Text));

            SampleEvent.PublishEvent(new SampleEventData { Text = "apple" });
            SampleEvent.PublishEvent(new SampleEventData { Text = "banana" });
            // The active-aware subscriber was inactive for the first two publishes, and switching
            // IsActive on lets only cherry through. IsActiveChanged is never raised, so the flag
            // has to be read at publish time.
            active.IsActive = true;
            SampleEvent.PublishEvent(new SampleEventData { Text = "cherry" });

            Assert.Equal(new[] { "apple" }, filtered);
            Assert.Equal(new[] { "cherry" }, whenActive);
        }

        /// <summary>
        /// A bare IActiveAware whose flag the test sets directly; its IsActiveChanged event is
        /// never raised.
        /// </summary>
        private class ActiveAware : IActiveAware
        {
            public bool IsActive { get; set; }

            public event EventHandler IsActiveChanged;
        }
    }
}
