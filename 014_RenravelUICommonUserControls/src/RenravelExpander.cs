/*
 * Extends Expander with dependency properties for the toggle arrow (fills, collapsed and expanded
 * geometries, margin, docking side) and the header margin, plus a ToggleEnabled flag. The static
 * constructor redirects the default style key to this type, so the control is drawn by the style
 * defined for RenravelExpander, and that template is where these values take effect. Nothing in
 * this class reads them or reacts when they change. Each CLR property is a GetValue/SetValue
 * wrapper over its registered field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelExpander : Expander
    {
        static RenravelExpander()
        {
            // Without this override, WPF would keep applying the base Expander style, and none of
            // the arrow or header properties would reach the screen.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelExpander),
            new FrameworkPropertyMetadata(typeof(RenravelExpander)));
        }

        /// <summary>
        /// Both brushes start as null, so a value has to come from a style setter, a binding or a
        /// local assignment.
        /// </summary>
        public static readonly DependencyProperty ArrowActiveFillProperty = DependencyProperty.Register("ArrowActiveFill",
        typeof(Brush), typeof(RenravelExpander), new PropertyMetadata(null));

        public static readonly DependencyProperty ArrowDefaultFillProperty = DependencyProperty.Register("ArrowDefaultFill",
        typeof(Brush), typeof(RenravelExpander), new PropertyMetadata(null));

        /// <summary>
        /// The geometries also default to null, so the arrow shapes have to be supplied in the same
        /// way.
        /// </summary>
        public static readonly DependencyProperty ArrowDefaultGeometryProperty = DependencyProperty.Register("ArrowDefaultGeometry",
        typeof(Geometry), typeof(RenravelExpander), new PropertyMetadata(null));

        public static readonly DependencyProperty ArrowExpandedGeometryProperty = DependencyProperty.Register("ArrowExpandedGeometry",
        typeof(Geometry), typeof(RenravelExpander), new PropertyMetadata(null));

        /// <summary>
        /// Both margins default to a zero Thickness on all four sides.
        /// </summary>
        public static readonly DependencyProperty ArrowMarginProperty = DependencyProperty.Register("ArrowMargin",
        typeof(Thickness), typeof(RenravelExpander), new PropertyMetadata(new Thickness()));

        /// <summary>
        /// The arrow docks on the right unless ArrowPosition names another Dock side.
        /// </summary>
        public static readonly DependencyProperty ArrowPositionProperty = DependencyProperty.Register("ArrowPosition",
        typeof(Dock), typeof(RenravelExpander), new PropertyMetadata(Dock.Right));

        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register("HeaderMargin",
        typeof(Thickness), typeof(RenravelExpander), new PropertyMetadata(new Thickness()));

        /// <summary>
        /// Registered with plain PropertyMetadata and a default of false, so no callback runs when
        /// it changes.
        /// </summary>
        public static readonly DependencyProperty ToggleEnabledProperty = DependencyProperty.Register("ToggleEnabled",
        typeof(bool), typeof(RenravelExpander), new PropertyMetadata(false));

        public bool ToggleEnabled
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (bool)GetValue(ToggleEnabledProperty);
        	}
        	// SetValue stores a local value, which outranks style setters. XAML bindings and
        	// styles write the dependency property directly without calling this setter, so any
        	// logic added here would be skipped for them.
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ToggleEnabledProperty, value);
        	}
        }

        public Thickness HeaderMargin
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Thickness)GetValue(HeaderMarginProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(HeaderMarginProperty, value);
        	}
        }

        public Thickness ArrowMargin
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Thickness)GetValue(ArrowMarginProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowMarginProperty, value);
        	}
        }

        public Brush ArrowActiveFill
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Brush)GetValue(ArrowActiveFillProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowActiveFillProperty, value);
        	}
        }

        public Brush ArrowDefaultFill
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Brush)GetValue(ArrowDefaultFillProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowDefaultFillProperty, value);
        	}
        }

        public Geometry ArrowExpandedGeometry
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Geometry)GetValue(ArrowExpandedGeometryProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowExpandedGeometryProperty, value);
        	}
        }

        public Geometry ArrowDefaultGeometry
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (Geometry)GetValue(ArrowDefaultGeometryProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowDefaultGeometryProperty, value);
        	}
        }

        public Dock ArrowPosition
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		// The unboxing cast matches the registered Dock type, which SetValue enforces, so
        		// a value of the wrong type is rejected when it is set rather than here.
        		return (Dock)GetValue(ArrowPositionProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(ArrowPositionProperty, value);
        	}
        }
    }
}
