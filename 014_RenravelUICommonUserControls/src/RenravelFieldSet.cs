/*
 * A ListView subclass that adds a header (any object, shown through an optional DataTemplate) with
 * its own background, foreground, font and height settings, plus an item height and a brush for
 * selected items, all as dependency properties. The static constructor redirects the default style
 * key to this type, so rendering comes from the style defined for RenravelFieldSet, and that is
 * where these values take effect. The class has no code that reads them, and each CLR property is
 * a thin GetValue/SetValue wrapper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Deriving from ListView makes its item containers ListViewItems owned by a ListView, which is
    /// what IsLastItemConverter casts to when it marks the final visible field.
    /// </summary>
    public class RenravelFieldSet : ListView
    {
        static RenravelFieldSet()
        {
            // Redirecting the default style key means the template for RenravelFieldSet, not the
            // plain ListView one, lays out the header and the items.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelFieldSet),
            new FrameworkPropertyMetadata(typeof(RenravelFieldSet)));
        }

        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground",
        typeof(Brush), typeof(RenravelFieldSet), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderFontFamilyProperty = DependencyProperty.Register("HeaderFontFamily",
        typeof(FontFamily), typeof(RenravelFieldSet), new PropertyMetadata(null));

        /// <summary>
        /// HeaderFontSize starts at 0.0. It and the other header styling properties use plain
        /// PropertyMetadata with no layout options.
        /// </summary>
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize",
        typeof(double), typeof(RenravelFieldSet), new PropertyMetadata(0.0));

        public static readonly DependencyProperty HeaderFontWeightProperty = DependencyProperty.Register("HeaderFontWeight",
        typeof(FontWeight), typeof(RenravelFieldSet), new PropertyMetadata(new FontWeight()));

        public static readonly DependencyProperty HeaderForegroundProperty = DependencyProperty.Register("HeaderForeground",
        typeof(Brush), typeof(RenravelFieldSet), new PropertyMetadata(null));

        /// <summary>
        /// The two height properties use FrameworkPropertyMetadata with AffectsMeasure, so changing
        /// either one invalidates this control's measure and triggers a new layout pass. Their NaN
        /// default is how WPF represents an automatic size.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight",
        typeof(double), typeof(RenravelFieldSet), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Header accepts any object, and HeaderTemplate supplies the DataTemplate used to present
        /// it, the same content-plus-template pair that HeaderedItemsControl uses.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
        typeof(object), typeof(RenravelFieldSet), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate",
        typeof(DataTemplate), typeof(RenravelFieldSet), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight",
        typeof(double), typeof(RenravelFieldSet), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// SelectedBackground defaults to null and is only stored here for the style to use.
        /// </summary>
        public static readonly DependencyProperty SelectedBackgroundProperty = DependencyProperty.Register("SelectedBackground",
        typeof(Brush), typeof(RenravelFieldSet), new PropertyMetadata(null));

        public Brush HeaderBackground
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Brush)GetValue(HeaderBackgroundProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderBackgroundProperty, value);
        	}
        }

        public Brush SelectedBackground
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Brush)GetValue(SelectedBackgroundProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(SelectedBackgroundProperty, value);
        	}
        }

        public object Header
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		// No cast is needed because Header is registered as object.
        		return GetValue(HeaderProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderProperty, value);
        	}
        }

        public DataTemplate HeaderTemplate
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (DataTemplate)GetValue(HeaderTemplateProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderTemplateProperty, value);
        	}
        }

        /// <summary>
        /// LengthConverter lets XAML write this as "Auto" (NaN), a plain number, or a value with a
        /// unit such as "12pt", which becomes 12 × 96 / 72 = 16 device-independent pixels.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double HeaderHeight
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (double)GetValue(HeaderHeightProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		// No validation callback is registered, so zero or negative heights are stored as
        		// given.
        		SetValue(HeaderHeightProperty, value);
        	}
        }

        public Brush HeaderForeground
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Brush)GetValue(HeaderForegroundProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderForegroundProperty, value);
        	}
        }

        public FontWeight HeaderFontWeight
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (FontWeight)GetValue(HeaderFontWeightProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderFontWeightProperty, value);
        	}
        }

        public FontFamily HeaderFontFamily
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (FontFamily)GetValue(HeaderFontFamilyProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderFontFamilyProperty, value);
        	}
        }

        public double HeaderFontSize
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (double)GetValue(HeaderFontSizeProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderFontSizeProperty, value);
        	}
        }

        /// <summary>
        /// This uses the same converter as HeaderHeight, so ItemHeight="1in" becomes 96 and
        /// ItemHeight="Auto" becomes NaN.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double ItemHeight
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (double)GetValue(ItemHeightProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ItemHeightProperty, value);
        	}
        }
    }
}
