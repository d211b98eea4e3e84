/*
 * Fades a window in when it loads and out when it closes, driven by three attached double
 * properties measured in seconds. FadeDuration only copies its value into FadeInDuration and
 * FadeOutDuration. Changes to those two properties subscribe the shared Loaded and Closing
 * handlers. The fade-in animates Opacity from 0 to 1. The fade-out cancels the first close
 * request, animates Opacity from 1 to 0, and closes the window again when the animation completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// Animates a window's opacity when opening with FadeInDuration
    /// and when closing with FadeOutDuration.
    /// </summary>
    public static class WindowFader
    {
        // FadeDuration

        private static readonly DependencyProperty FadeDurationProperty = DependencyProperty.RegisterAttached(
            "FadeDuration",
            typeof(Double),
            typeof(WindowFader),
            new FrameworkPropertyMetadata(OnFadeDurationPropertyChanged));

        public static Double GetFadeDuration(Window target)
        {
            return (Double)target.GetValue(FadeDurationProperty);
        }

        public static void SetFadeDuration(Window target, Double value)
        {
            target.SetValue(FadeDurationProperty, value);
        }

        private static void OnFadeDurationPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)target;
            // SetCurrentValue changes the effective values without replacing local values or
            // bindings. It fires their change callbacks when the value differs, so setting
            // FadeDuration to 0.4 gives both fades 0.4 seconds.
            window.SetCurrentValue(FadeInDurationProperty, e.NewValue);
            window.SetCurrentValue(FadeOutDurationProperty, e.NewValue);
        }

        // FadeInDuration

        private static readonly DependencyProperty FadeInDurationProperty = DependencyProperty.RegisterAttached(
            "FadeInDuration",
            typeof(Double),
            typeof(WindowFader),
            new FrameworkPropertyMetadata(OnFadeInDurationPropertyChanged));

        /// <summary>
        /// A single static delegate is shared by all windows, so RemoveHandler matches what
        /// AddHandler registered.
        /// </summary>
        private static RoutedEventHandler LoadedHandler = OnLoaded;

        public static Double GetFadeInDuration(Window target)
        {
            return (Double)target.GetValue(FadeInDurationProperty);
        }

        public static void SetFadeInDuration(Window target, Double value)
        {
            target.SetValue(FadeInDurationProperty, value);
        }

        private static void OnFadeInDurationPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)target;

            // Removing before adding keeps at most one subscription when the duration changes, for
            // example from 0.5 to 1.0. Adding with handledEventsToo lets the fade run even if
            // Loaded is marked handled.
            if (e.OldValue != null)
            {
                window.RemoveHandler(Window.LoadedEvent, LoadedHandler);
            }

            if (e.NewValue != null)
            {
                window.AddHandler(Window.LoadedEvent, LoadedHandler, true);
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            // Durations are in seconds, so 0.25 becomes a 250 ms animation. The animation holds
            // Opacity at 1 after it ends.
            var fadeInDuration = TimeSpan.FromSeconds(GetFadeInDuration(window));
            window.BeginAnimation(Window.OpacityProperty, new DoubleAnimation(0, 1, fadeInDuration));
        }

        // FadeOutDuration

        private static readonly DependencyProperty FadeOutDurationProperty = DependencyProperty.RegisterAttached(
            "FadeOutDuration",
            typeof(Double),
            typeof(WindowFader),
            new FrameworkPropertyMetadata(OnFadeOutDurationPropertyChanged));

        private static CancelEventHandler ClosingHandler = OnClosing;

        public static Double GetFadeOutDuration(Window target)
        {
            return (Double)target.GetValue(FadeOutDurationProperty);
        }

        public static void SetFadeOutDuration(Window target, Double value)
        {
            target.SetValue(FadeOutDurationProperty, value);
        }

        private static void OnFadeOutDurationPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)target;

            // Uses the same remove-then-add pattern, so a changed duration never leaves two
            // Closing subscriptions.
            if (e.OldValue != null)
            {
                window.Closing -= ClosingHandler;
            }

            if (e.NewValue != null)
            {
                window.Closing += ClosingHandler;
            }
        }

        private static void OnClosing(object sender, CancelEventArgs e)
        {
            var window = (Window)sender;
            // The handler unsubscribes first so that the Close call at the end of the animation
            // goes through, instead of being cancelled and restarting the fade. The original close
            // is cancelled so the window stays open while it fades.
            window.Closing -= ClosingHandler;
            e.Cancel = true;

            var FadeOutDuration = TimeSpan.FromSeconds(GetFadeOutDuration(window));

            // The fade always starts from 1, whatever the current opacity is. For example, a value
            // of 0.3 fades over 300 ms and then closes the window.
            DoubleAnimation animation = new DoubleAnimation(1, 0, FadeOutDuration);
            animation.Completed +=
                delegate
                {
                    // Close the window when the fade out animation completes.
                    window.Close();
                };

            window.BeginAnimation(Window.OpacityProperty, animation);
        }
    }
}
