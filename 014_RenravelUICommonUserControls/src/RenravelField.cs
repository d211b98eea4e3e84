/*
 * A ContentControl that carries a string Label beside its content, registered as a dependency
 * property so styles and bindings can set it. The static constructor points the default style key
 * at this type so that its own style draws both.
 */
using System.Windows;
using System.Windows.Controls;

using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelField : ContentControl
    {
        static RenravelField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelField),
            new FrameworkPropertyMetadata(typeof(RenravelField)));
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label",
        typeof(string), typeof(RenravelField), new PropertyMetadata(null));

        public string Label
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
        	{
        		return (string)GetValue(LabelProperty);
        	}
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	set
        	{
        		SetValue(LabelProperty, value);
        	}
        }
    }
}
