/*
 * Adds an IsVisible switch to a Grid row that hides the row and everything placed in it. Changing
 * IsVisible sets Visibility on each Grid child whose Grid.Row equals this row's index, then
 * re-coerces Height, which is forced to zero while the row is hidden. The Loaded handler repeats
 * the visibility pass, because a row whose parent Grid is not yet set cannot find its children.
 */
namespace Renravel.UI.Common.UserControls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    [SuppressMessage(category: "StyleCop.CSharp.DocumentationRules",
                     checkId: "SA1650:ElementDocumentationMustBeSpelledCorrectly",
                     Justification = "Controls don't have title or description.")]
    public class RenravelRowDefinition : RowDefinition
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible",
                                        typeof(bool),
                                        typeof(RenravelRowDefinition),
                                        new PropertyMetadata(true, IsVisiblePropertyChanged));

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        static RenravelRowDefinition()
        {
            // The default height is one star. The coerce callback runs each time Height is
            // evaluated, so a hidden row stays at zero even if Height is set again.
            HeightProperty.OverrideMetadata(typeof(RenravelRowDefinition),
                                            new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star),
                                                                          null,
                                                                          HeightCoerceValueCallback));
        }

        public RenravelRowDefinition()
        {
            Loaded += SetManualVisibility;
        }

        private static void IsVisiblePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            SetManualVisibility((RenravelRowDefinition)o);
            o.CoerceValue(HeightProperty);
        }

        private static void SetManualVisibility(object o, RoutedEventArgs args)
        {
            SetManualVisibility((RenravelRowDefinition)o);
        }

        private static void SetManualVisibility(RenravelRowDefinition o)
        {
            // The row must belong to a Grid; a row with no Grid parent yet is skipped here and
            // handled when it is loaded.
            var grid = o.Parent as Grid;
            if (grid == null)
            {
                return;
            }

            // Children are matched only by their starting row, so an element that spans in from an
            // earlier row keeps its visibility.
            var rowIndex = grid.RowDefinitions.IndexOf(o);

            foreach (var element in grid.Children.Cast<UIElement>().Where(element => Grid.GetRow(element) == rowIndex))
            {
                element.Visibility = o.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static object HeightCoerceValueCallback(DependencyObject o, object value)
        {
            // Coercion keeps the base value, so a hidden 2* row shows 0 and returns to 2* when it
            // is shown again.
            return ((RenravelRowDefinition)o).IsVisible ? value : new GridLength(0);
        }
    }
}
