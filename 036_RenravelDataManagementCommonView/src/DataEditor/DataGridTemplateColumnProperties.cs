using System;
using System.Windows;

namespace Renravel.DataManagement.Common.View.DataEditor
{
    // IsEditModeEnabled lets you create an attached property that can be applied to other controls. Its primary use is 
    // prevent controls inside a template column from automatically going into edit mode when the cell gets the focus
    // see https://stackoverflow.com/a/22029651
    public class DataGridTemplateColumnProperties
    {
        /// <summary>
        /// Defaults to false, so a template cell stays out of edit mode unless this is set to true
        /// on the element.
        /// </summary>
        public static readonly DependencyProperty IsEditModeEnabledProperty = DependencyProperty.RegisterAttached("IsEditModeEnabled", typeof(bool), typeof(DataGridTemplateColumnProperties), new PropertyMetadata(false));

        /// <summary>
        /// Use this to set the IsEditModeEnabled property from XAML
        /// </summary>
        public static void SetIsEditModeEnabled(UIElement element, Boolean value)
        {
            // Takes a UIElement, so XAML can attach it only to UIElement types.
            element.SetValue(IsEditModeEnabledProperty, value);
        }

        /// <summary>
        /// Use this to get the IsEditModeEnabled property from XAML
        /// </summary>
        public static Boolean GetIsEditModeEnabled(UIElement element)
        {
            return (Boolean)element.GetValue(IsEditModeEnabledProperty);
        }
    }
}
