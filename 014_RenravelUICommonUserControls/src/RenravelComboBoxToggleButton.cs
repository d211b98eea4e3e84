/*
 * Supplies a toggle button type that holds arrow and highlight values for the drop-down arrow and
 * has no behaviour of its own. Its five dependency properties are plain GetValue and SetValue
 * wrappers with null or zero-thickness defaults, and both constructors are empty. Any effect these
 * values have comes from a template or style that binds them, typically to the owning combo box.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Toggle button that carries the arrow styling for the drop-down. Its dependency properties
    /// have the same names and types as the arrow properties on RenravelComboBox. This lets a
    /// template bind each one straight to the matching property of the owning combo box.
    /// </summary>
    public class RenravelComboBoxToggleButton : ToggleButton
    {
        /// <summary>
        /// Null by default, so the arrow shows nothing special while disabled until a template or
        /// binding supplies a brush.
        /// </summary>
        public static readonly DependencyProperty ArrowDisabledForegroundProperty = DependencyProperty.Register("ArrowDisabledForeground", typeof(Brush), typeof(RenravelComboBoxToggleButton), new PropertyMetadata((object)null));
        public static readonly DependencyProperty ArrowForegroundProperty = DependencyProperty.Register("ArrowForeground", typeof(Brush), typeof(RenravelComboBoxToggleButton), new PropertyMetadata((object)null));
        /// <summary>
        /// Null by default; a template drawing the arrow from this geometry draws nothing until one
        /// is bound or set.
        /// </summary>
        public static readonly DependencyProperty ArrowGeometryProperty = DependencyProperty.Register("ArrowGeometry", typeof(Geometry), typeof(RenravelComboBoxToggleButton), new PropertyMetadata((object)null));
        /// <summary>
        /// Defaults to a zero Thickness on every side, so the arrow gets no spacing unless a value
        /// is given.
        /// </summary>
        public static readonly DependencyProperty ArrowPaddingProperty = DependencyProperty.Register("ArrowPadding", typeof(Thickness), typeof(RenravelComboBoxToggleButton), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// Like the arrow brushes, this is only a value holder; whether it paints anything on hover
        /// or press depends entirely on the template that reads it.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.Register("HighlightBackground", typeof(Brush), typeof(RenravelComboBoxToggleButton), new PropertyMetadata((object)null));

        public Thickness ArrowPadding
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (Thickness) GetValue(ArrowPaddingProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowPaddingProperty, value);
            }
        }

        public Brush ArrowDisabledForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ArrowDisabledForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowDisabledForegroundProperty, value);
            }
        }

        public Brush ArrowForeground
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(ArrowForegroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowForegroundProperty, value);
            }
        }

        public Geometry ArrowGeometry
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (Geometry) GetValue(ArrowGeometryProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetValue(ArrowGeometryProperty, value);
            }
        }

        public Brush HighlightBackground
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (Brush) GetValue(HighlightBackgroundProperty);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetValue(HighlightBackgroundProperty, value);
            }
        }

        /// <summary>
        /// No setup is done here, so every value comes from styles, templates or bindings applied
        /// from outside.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RenravelComboBoxToggleButton()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static RenravelComboBoxToggleButton()
        {
        }
    }
}
