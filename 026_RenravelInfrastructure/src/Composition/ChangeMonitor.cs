#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Utility;

#endregion

namespace Renravel.Infrastructure.Composition
{
	public class ChangeMonitor
	{


		public event EventHandler ChangeDetected;
		public IViewModel ViewModel
		{
			get => viewModel;
			// Assigning the view model subscribes to its change events and turns monitoring on.
			private set
			{
				viewModel = value;

				viewModel.PropertyChanging += ViewModelPropertyChanging;
				viewModel.PropertyChanged += ViewModelPropertyChanged;

				isEnabled = true;
			}
		}
		private HashSet<INotifyCollectionChanged> CollectionsBeingMonitored { get; }
		private HashSet<string> PropertiesBeingMonitored { get; }

		private IViewModel viewModel;

		private bool isEnabled;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ChangeMonitor" /> class.
		/// </summary>
		/// <param name="viewModel">The view model to monitor.</param>
		public ChangeMonitor(IViewModel viewModel)
		{
			ViewModel = viewModel;
			PropertiesBeingMonitored = new HashSet<string>();
			CollectionsBeingMonitored = new HashSet<INotifyCollectionChanged>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Raises the change detected event.
		/// </summary>
		public void RaiseChangeDetectedEvent()
		{
			try
			{
				// This explicit raise checks only the pause flag and ignores IsInitializing.
				if (isEnabled)
				{
					OnChangeDetected();
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "raising the change detected event for view model [{0}]", viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		/// <summary>
		/// Pausing only mutes notifications; handlers stay attached and items added meanwhile are
		/// still hooked.
		/// </summary>
		public void Pause()
		{
			try
			{
				isEnabled = false;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "pausing change monitoring for view model [{0}]", viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		public void Resume()
		{
			try
			{
				isEnabled = true;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "resuming change monitoring for view model [{0}]", viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		/// <summary>
		/// Monitors the provided properties.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <param name="viewModel">The view model to monitor properties on.</param>
		/// <param name="propertiesToMonitor">The properties to monitor.</param>
		public void MonitorProperties<TSource>(TSource viewModel, params Expression<Func<TSource, object>>[] propertiesToMonitor)
		{
			try
			{
				foreach (var property in propertiesToMonitor)
				{
					// Each expression is turned into a property name; names are stored in a set,
					// so duplicates are ignored.
					AttachPropertyMonitor(viewModel.GetPropertyName(property));
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "starting property monitoring for view model [{0}]", this.viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		/// <summary>
		/// Monitors the provided collections.
		/// </summary>
		/// <typeparam name="TCollection">The type of the collection.</typeparam>
		/// <typeparam name="TItem">The type of the item.</typeparam>
		/// <param name="collectionToMonitor">The collection to monitor.</param>
		public void MonitorCollection<TCollection, TItem>(TCollection collectionToMonitor)
			where TCollection : IEnumerable<TItem>, INotifyCollectionChanged
		{
			MonitorCollection((INotifyCollectionChanged)collectionToMonitor);
		}

		/// <summary>
		/// Monitors the provided collection and those of its items that notify property changes.
		/// </summary>
		/// <param name="collectionToMonitor">The collection to monitor.</param>
		public void MonitorCollection(INotifyCollectionChanged collectionToMonitor)
		{
			try
			{
				// Removing the handler before adding it keeps repeated calls from subscribing
				// twice, so one collection edit raises one notification.
				collectionToMonitor.CollectionChanged -= ChildrenCollectionChanged;
				collectionToMonitor.CollectionChanged += ChildrenCollectionChanged;
				// Items are hooked only the first time a collection is registered; later calls
				// just re-subscribe the collection itself.
				if (!CollectionsBeingMonitored.Contains(collectionToMonitor))
				{
					CollectionsBeingMonitored.Add(collectionToMonitor);
					StartItemMonitoring((IEnumerable)collectionToMonitor, NotifyCollectionChangedAction.Add);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "starting collection monitoring for view model [{0}]", viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		/// <summary>
		/// Stops the monitoring on each monitored collection.
		/// </summary>
		public void StopMonitoring()
		{
			try
			{
				// Detaches the collection handlers and every current item's handler, then forgets
				// all registrations. The view model's own handlers and the pause flag are left as
				// they are.
				foreach (var collection in CollectionsBeingMonitored)
				{
					collection.CollectionChanged -= ChildrenCollectionChanged;
					StartItemMonitoring((IEnumerable)collection, NotifyCollectionChangedAction.Remove);
				}
				CollectionsBeingMonitored.Clear();
				PropertiesBeingMonitored.Clear();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "stopping collection monitoring for view model [{0}]", viewModel);
				//Needed to debug package tests
				throw;
			}
		}

		#endregion

		#region Private Methods

		private void AttachPropertyMonitor(string propertyName)
		{
			Guard.State(viewModel.GetType().GetProperty(propertyName) == null, string.Format("Cannot find property with name {0}", propertyName));
			PropertiesBeingMonitored.Add(propertyName);
		}

		private void StartItemMonitoring(IEnumerable collection, NotifyCollectionChangedAction action)
		{
			// OfType skips null entries and items that do not implement INotifyPropertyChanged, so
			// those are never watched.
			foreach (var item in collection.OfType<INotifyPropertyChanged>())
			{
				switch (action)
				{
					case NotifyCollectionChangedAction.Add:
						// Same remove-then-add pattern: an item already hooked, such as one
						// re-added to a list, stays subscribed exactly once.
						item.PropertyChanged -= ItemPropertyChanged;
						item.PropertyChanged += ItemPropertyChanged;
						break;

					case NotifyCollectionChangedAction.Remove:
						item.PropertyChanged -= ItemPropertyChanged;
						break;

				}
			}
		}

		private void OnChangeDetected()
		{
			ChangeDetected?.Invoke(this, EventArgs.Empty);
		}

		private void RaiseChangeDetectedEventForChange()
		{
			// Automatic notifications are suppressed while the view model is initializing or
			// monitoring is paused.
			if (!viewModel.IsInitializing && isEnabled)
			{
				OnChangeDetected();
			}
		}

		private void ChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaiseChangeDetectedEventForChange();

			// Replace, Move and Reset still raise the notification but attach or detach no item
			// handlers.
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				//New item was added so let's add to that item.
				StartItemMonitoring(e.NewItems, e.Action);
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
			{
				//Items were removed so stop monitoring those.
				StartItemMonitoring(e.OldItems, e.Action);
			}
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaiseChangeDetectedEventForChange();
		}

		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (PropertiesBeingMonitored.Contains(e.PropertyName))
			{
				// When a watched property holds a collection, the items in its current value get
				// item handlers.
				if (ReflectionUtil.RetrieveProperty(ViewModel, e.PropertyName) is INotifyCollectionChanged collection)
				{
					StartItemMonitoring((IList)collection, NotifyCollectionChangedAction.Add);
				}
			}
		}

		private void ViewModelPropertyChanging(object sender, PropertyChangingEventArgs e)
		{
			if (PropertiesBeingMonitored.Contains(e.PropertyName))
			{
				// The notification fires on PropertyChanging, before the new value is stored, and
				// only for property names registered through MonitorProperties.
				RaiseChangeDetectedEventForChange();
			}
		}

		#endregion
	}
}
