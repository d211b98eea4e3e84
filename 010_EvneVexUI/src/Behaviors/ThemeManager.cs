using System;
using System.Windows;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Provides attached properties that can be used to register dependency properties that will be automatically
	/// unloaded/loaded when the hosting window's theme changes.
	/// </summary>
	public static class ThemeManager
	{
		#region public static readonly DependencyProperty ThemeProviderProperty
		/// <summary>
		/// Handlers are kept in static fields so each RemoveHandler matches the delegate that was
		/// added.
		/// </summary>
		private static readonly RoutedEventHandler LoadedHandler = OnLoaded;
		private static readonly RoutedEventHandler UnloadedHandler = OnUnloaded;
		/// <summary>
		/// Marks that an element has been unloaded, so that a later Loaded is treated as a reload
		/// rather than the first load.
		/// </summary>
		private static readonly DependencyProperty HasUnloadedAtLeastOnceProperty =
			DependencyProperty.RegisterAttached("HasUnloadedAtLeastOnce", typeof(bool), typeof(ThemeManager));

		/// <summary>
		/// Gets or sets the <see cref="IThemeProvider"/> whose themed resources follow the loading and unloading
		/// of a <see cref="FrameworkElement"/> or <see cref="FrameworkContentElement"/>.
		/// </summary>
		public static readonly DependencyProperty ThemeProviderProperty =
			DependencyProperty.RegisterAttached("ThemeProvider", typeof(IThemeProvider), typeof(ThemeManager),
				new FrameworkPropertyMetadata(OnThemeProviderChanged));

		private static void OnThemeProviderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var element = target as FrameworkElement;
			var contentElement = target as FrameworkContentElement;

			if (element == null && contentElement == null)
			{
				// Only these two types raise Loaded and Unloaded, which the provider depends on.
				throw new ArgumentException(
					"ThemeManager.ThemeProviderProperty can only be applied to FrameworkElement's and FrameworkContentElements");
			}

			if (e.NewValue != null)
			{
				// Handlers are added only on the null to non-null change, so swapping one provider
				// for another does not register them twice.
				if (e.OldValue == null)
				{
					if (element != null)
					{
						element.AddHandler(FrameworkElement.LoadedEvent, LoadedHandler, true);
						element.AddHandler(FrameworkElement.UnloadedEvent, UnloadedHandler, true);
					}
					else
					{
						contentElement.AddHandler(FrameworkContentElement.LoadedEvent, LoadedHandler, true);
						contentElement.AddHandler(FrameworkContentElement.UnloadedEvent, UnloadedHandler, true);
					}
				}
			}
			else
			{
				if (element != null)
				{
					element.RemoveHandler(FrameworkElement.LoadedEvent, LoadedHandler);
					element.RemoveHandler(FrameworkElement.UnloadedEvent, UnloadedHandler);
				}
				else
				{
					contentElement.RemoveHandler(FrameworkContentElement.LoadedEvent, LoadedHandler);
					contentElement.RemoveHandler(FrameworkContentElement.UnloadedEvent, UnloadedHandler);
				}
			}

			// The old provider releases its resources before the new one loads.
			if (e.OldValue is IThemeProvider oldProvider)
			{
				oldProvider.UnloadThemedResources();
				oldProvider.OnTargetUnloaded();
			}

			var newProvider = (IThemeProvider) e.NewValue;
			newProvider?.LoadThemedResources();
		}

		static void OnLoaded(object sender, RoutedEventArgs e)
		{
			var depObj = (DependencyObject) sender;
			// The first Loaded is skipped because the provider has already loaded its resources
			// when it was assigned.
			if (ThemeManager.GetHasUnloadedAtLeastOnce(depObj))
			{
				var loadableThemeProvider = GetThemeProvider(depObj);
				loadableThemeProvider?.OnTargetReloaded();
			}
		}

		static void OnUnloaded(object sender, RoutedEventArgs e)
		{
			var depObj = (DependencyObject) sender;

			// The flag is set before notifying the provider, so the next Loaded counts as a
			// reload.
			ThemeManager.SetHasUnloadedAtLeastOnce(depObj, true);
			GetThemeProvider(depObj)?.OnTargetUnloaded();
		}

		/// <summary>
		/// Helper for setting <see cref="ThemeProviderProperty"/> 
		/// on <paramref name="target"/>.
		/// </summary>
		/// <param name="target">
		/// <see cref="FrameworkElement"/> or <see cref="FrameworkContentElement"/> to set <see cref="ThemeProviderProperty"/> on.
		/// </param>
		/// <param name="value">Property value.</param>
		public static void SetThemeProvider(DependencyObject target, IThemeProvider value)
		{
			target.SetValue(ThemeProviderProperty, value);
		}

		/// <summary>
		/// Helper for getting <see cref="ThemeProviderProperty"/>
		/// from <paramref name="target"/>.
		/// </summary>
		/// <param name="target">
		/// <see cref="FrameworkElement"/> or <see cref="FrameworkContentElement"/>
		/// to read <see cref="ThemeProviderProperty"/> from.
		/// </param>
		/// <returns>Theme provider property value.</returns>
		public static IThemeProvider GetThemeProvider(DependencyObject target)
		{
			return (IThemeProvider) target.GetValue(ThemeProviderProperty);
		}

		#endregion
		
		#region HasUnloadedAtLeastOnce

		/// <summary>
		/// Gets whether the target has been unloaded at least once.
		/// </summary>
		private static bool GetHasUnloadedAtLeastOnce(DependencyObject target)
		{
			return (bool) target.GetValue(HasUnloadedAtLeastOnceProperty);
		}

		/// <summary>
		/// Sets whether the target has been unloaded at least once.
		/// </summary>
		public static void SetHasUnloadedAtLeastOnce(DependencyObject target, bool value)
		{
			target.SetValue(HasUnloadedAtLeastOnceProperty, value);
		}
		#endregion
	}
}
