/*
 * A bindable view item for one REST service category: a category name, a collection of method
 * items and an optional service URL, each of which raises PropertyChanged when it changes so a
 * bound view can refresh. Setters return early when the new value equals the stored one, so
 * repeated assignments raise no events. DoesServiceUrlExist has no setter of its own and is
 * computed from ServiceUrl, so the ServiceUrl setter also announces it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ServiceExplorer
{
	public class RestServiceCategoryViewItem : INotifyPropertyChanged
	{
		private string _category;
		private ObservableCollection<RestServiceMethodViewItem> _methods;
		private string _serviceUrl;

		/// <summary>
		/// The Methods setter is private, so callers fill this one collection rather than replace
		/// it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RestServiceCategoryViewItem(string category)
		{
			Category = category;
			Methods = new ObservableCollection<RestServiceMethodViewItem>();
		}

		public string Category
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _category; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Ordinal comparison is case-sensitive: changing "Orders" to "orders" counts as a
				// change and notifies.
				if (string.Equals(_category, value, StringComparison.Ordinal))
					return;

				_category = value;
				OnPropertyChanged(nameof(Category));
			}
		}

		public ObservableCollection<RestServiceMethodViewItem> Methods
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _methods; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				// ObservableCollection does not override Equals, so this is a reference check.
				if (Equals(Methods, value))
					return;

				_methods = value;
				OnPropertyChanged(nameof(Methods));
			}
		}

		public string ServiceUrl
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _serviceUrl; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (string.Equals(_serviceUrl, value, StringComparison.Ordinal))
					return;

				_serviceUrl = value;
				// DoesServiceUrlExist is derived from ServiceUrl, so listeners must hear about it
				// whenever the URL changes.
				OnPropertyChanged(nameof(DoesServiceUrlExist));
				OnPropertyChanged(nameof(ServiceUrl));
			}
		}

		public bool DoesServiceUrlExist => ServiceUrl.IsNotEmpty();

		public event PropertyChangedEventHandler PropertyChanged;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the null-conditional call does nothing.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
