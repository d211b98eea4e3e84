/*
 * Declares a Control that holds a selected BooleanOperatorType and three flags that turn groups of
 * options on or off; only the dependency properties are defined here, with no template or logic.
 * SelectedOperator is stored as the enum value but exposed through its CLR property as the member
 * name. It binds two-way by default, so a choice made inside the control flows back to the bound
 * source.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using MiriRa.Expression;

    public class BooleanOperatorChooser : Control
    {
        public static readonly DependencyProperty SelectedOperatorProperty;
        public static readonly DependencyProperty ShowErrorOptionsProperty;
        public static readonly DependencyProperty ShowLoopOptionsProperty;
        public static readonly DependencyProperty ShowTypeCheckOptionsProperty;

        public bool ShowTypeCheckOptions
        {
            get => (bool)GetValue(ShowTypeCheckOptionsProperty);
            set => SetValue(ShowTypeCheckOptionsProperty, value);
        }

        public bool ShowErrorOptions
        {
            get => (bool)GetValue(ShowErrorOptionsProperty);
            set => SetValue(ShowErrorOptionsProperty, value);
        }

        public bool ShowLoopOptions
        {
            get => (bool)GetValue(ShowLoopOptionsProperty);
            set => SetValue(ShowLoopOptionsProperty, value);
        }

        /// <summary>
        /// The getter returns the enum member's name and the setter takes such a name; Enum.Parse
        /// throws for null or for a name that is not a member. Bindings read and write the
        /// dependency property directly, so they see the enum value, not this string.
        /// </summary>
        public string SelectedOperator
        {
            get => ((BooleanOperatorType)GetValue(SelectedOperatorProperty)).ToString();
            set => SetValue(SelectedOperatorProperty, (BooleanOperatorType)Enum.Parse(typeof(BooleanOperatorType), value));
        }

        static BooleanOperatorChooser()
        {
            // Starts at BooleanOperatorType.None; BindsTwoWayByDefault makes a binding without an
            // explicit Mode push changes made by the control back to its source.
            SelectedOperatorProperty =
                DependencyProperty.Register(
                    "SelectedOperator",
                    typeof(BooleanOperatorType),
                    typeof(BooleanOperatorChooser),
                    new FrameworkPropertyMetadata(BooleanOperatorType.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // All three Show flags default to false, so each stays off unless a user of the
            // control sets it.
            ShowErrorOptionsProperty =
                DependencyProperty.Register("ShowErrorOptions", typeof(bool), typeof(BooleanOperatorChooser), new PropertyMetadata(false));

            ShowLoopOptionsProperty =
                DependencyProperty.Register("ShowLoopOptions", typeof(bool), typeof(BooleanOperatorChooser), new PropertyMetadata(false));

            ShowTypeCheckOptionsProperty =
                DependencyProperty.Register("ShowTypeCheckOptions", typeof(bool), typeof(BooleanOperatorChooser), new PropertyMetadata(false));
        }
    }
}
