/*
 * Grid column that can be hidden through a bindable IsVisible flag. Hiding it coerces its width to
 * zero and collapses every grid child placed in its column. Showing it restores the stored width
 * and makes those children visible again. The same child update runs again on Loaded, once the
 * column has a parent grid.
 */
namespace Renravel.UI.Common.UserControls;

#region

using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

public class RenravelColumnDefinition : ColumnDefinition
{
    public static readonly DependencyProperty IsVisibleProperty;

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    static RenravelColumnDefinition()
    {
        IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(RenravelColumnDefinition), new PropertyMetadata(true, IsVisibleChanged));

        // Width defaults to 1*, and every width passes through CoerceWidth so that the IsVisible
        // flag can override it.
        WidthProperty.OverrideMetadata(typeof(RenravelColumnDefinition),
                                       new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
    }

    public bool IsVisible
    {
        get => (bool)this.GetValue(IsVisibleProperty);
        set => this.SetValue(IsVisibleProperty, value);
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    public RenravelColumnDefinition()
    {
        this.Loaded += OnLoaded;
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private static void IsVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        SetChildrenVisibility((RenravelColumnDefinition)o);

        // Re-coercing recomputes the effective width from the stored base value. For example, a 2*
        // column becomes 0 when hidden and returns to 2* when shown again.
        o.CoerceValue(WidthProperty);
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    [SuppressMessage("ReSharper", "VariableHidesOuterVariable")]
    private static void OnLoaded(object? sender, RoutedEventArgs e) => SetChildrenVisibility((RenravelColumnDefinition)sender!);

    [SuppressMessage("ReSharper", "VariableHidesOuterVariable")]
    private static void SetChildrenVisibility(RenravelColumnDefinition o)
    {
        // A column that is not yet in a Grid has no children to update; the Loaded handler runs
        // this step again later.
        if (o.Parent is not Grid parentGrid)
        {
            return;
        }

        var thisColumnDefinitionIndex = parentGrid.ColumnDefinitions.IndexOf(o);

        // Only children whose start column is exactly this one match, so elements spanning into
        // this column from an earlier one keep their visibility.
        var children = parentGrid.Children.Cast<UIElement>()
                                 .Where(element => Grid.GetColumn(element) == thisColumnDefinitionIndex);

        foreach (var element in children)
        {
            element.Visibility = o.IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private static object? CoerceWidth(DependencyObject o, object? baseValue) => ((RenravelColumnDefinition)o).IsVisible ? baseValue : new GridLength(0);
}
