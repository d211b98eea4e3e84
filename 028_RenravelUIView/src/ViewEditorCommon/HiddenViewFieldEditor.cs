/*
 * Editor for display fields that must stay out of the properties editor. It reports itself as not
 * displayed and builds no control for the field.
 */
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.View;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class HiddenViewFieldEditor : ViewFieldEditorBase
    {
        public override bool IsDisplayed => false;

        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            // Returns null without adding anything to the container.
            return null;
        }
    }
}
