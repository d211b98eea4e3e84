/*
 * Tracks the password length of a PasswordBox in an attached int property, because the box's own
 * Password is not exposed as a dependency property. When ShowWatermarkText becomes true, a
 * PasswordChanged handler is attached that writes the current length into PasswordLength; when it
 * becomes false, the handler is detached. WatermarkText and WatermarkForeground are only stored
 * for other code to read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    /// <summary>
    /// Property attached containing properties of <see cref="PasswordBox"/>.
    /// </summary>
    public static class PasswordBoxProperties
    {
        public static readonly DependencyProperty PasswordLengthProperty;
        public static readonly DependencyProperty ShowWatermarkTextProperty;
        public static readonly DependencyProperty WatermarkForegroundProperty;
        public static readonly DependencyProperty WatermarkTextProperty;

        static PasswordBoxProperties()
        {
            ShowWatermarkTextProperty =
                DependencyProperty.RegisterAttached("ShowWatermarkText", typeof(bool), typeof(PasswordBoxProperties),
                    new UIPropertyMetadata(false, OnShowWatermarkTextChanged));
            WatermarkTextProperty =
                DependencyProperty.RegisterAttached("WatermarkText", typeof(string), typeof(PasswordBoxProperties), new PropertyMetadata(null));
            WatermarkForegroundProperty =
                DependencyProperty.RegisterAttached("WatermarkForeground", typeof(Brush), typeof(PasswordBoxProperties), new PropertyMetadata(null));
            // The default is 0, and the value is updated only on PasswordChanged while
            // ShowWatermarkText is true. A password set before the flag was turned on therefore
            // reads as 0 until the next change.
            PasswordLengthProperty =
                DependencyProperty.RegisterAttached("PasswordLength", typeof(int), typeof(PasswordBoxProperties), new UIPropertyMetadata(0));
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetShowWatermarkText(DependencyObject element, bool value)
        {
            element.SetValue(ShowWatermarkTextProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetShowWatermarkText(DependencyObject element)
        {
            // Convert.ToBoolean unboxes the stored bool; the value is never null here, because the
            // default is false.
            return Convert.ToBoolean(element.GetValue(ShowWatermarkTextProperty));
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetWatermarkText(DependencyObject element, string value)
        {
            element.SetValue(WatermarkTextProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetWatermarkText(DependencyObject element)
        {
            return (string)element.GetValue(WatermarkTextProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetPasswordLength(DependencyObject element, int value)
        {
            element.SetValue(PasswordLengthProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetPasswordLength(DependencyObject element)
        {
            return (int)element.GetValue(PasswordLengthProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetWatermarkForeground(DependencyObject element, Brush value)
        {
            element.SetValue(WatermarkForegroundProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Brush GetWatermarkForeground(DependencyObject element)
        {
            return (Brush)element.GetValue(WatermarkForegroundProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnShowWatermarkTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a PasswordBox are ignored without error. The callback fires
            // only on a real change, so the handler is never subscribed twice.
            if (o is PasswordBox passwordBox)
            {
                if ((bool)e.NewValue)
                {
                    passwordBox.PasswordChanged += OnPasswordChanged;
                }
                else
                {
                    passwordBox.PasswordChanged -= OnPasswordChanged;
                }
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnPasswordChanged(object o, RoutedEventArgs e)
        {
            if (o is PasswordBox passwordBox)
            {
                // The length is written back onto the same box, which raises change notifications
                // for anything bound to PasswordLength.
                SetPasswordLength(passwordBox, passwordBox.Password.Length);
            }
        }
    }
}
