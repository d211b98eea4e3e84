/*
 * Control that carries a string Header and two Style properties, HeaderStyle and LineStyle, none
 * of which the code here reads. Its static constructor registers them and redirects the default
 * style key to this type, so the HeaderedSeparator theme style supplies the template that presents
 * the header and line.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Controls
{
    public class HeaderedSeparator : Control
    {
        public static DependencyProperty HeaderProperty;
        public static DependencyProperty HeaderStyleProperty;
        public static DependencyProperty LineStyleProperty;

        static HeaderedSeparator()
        {
            // Registered without metadata, so Header and both styles default to null.
            HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(String), typeof(HeaderedSeparator));
            HeaderStyleProperty = DependencyProperty.Register(nameof(HeaderStyle), typeof(Style), typeof(HeaderedSeparator));
            LineStyleProperty = DependencyProperty.Register(nameof(LineStyle), typeof(Style), typeof(HeaderedSeparator));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderedSeparator),
                new FrameworkPropertyMetadata(typeof(HeaderedSeparator)));
        }

        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }

        public Style LineStyle
        {
            get { return (Style)GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }
    }
}
