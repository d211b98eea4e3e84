/*
 * Abstract view model that fixes the model definition type to IPropertiesProviderModelDefinition
 * and hands the view to the base constructor.
 */
using System.Windows;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.EntityEditor
{
    abstract class BehaviorListEditorViewInterface : BehaviorListEditorViewModel<MiriRa.Entity.IPropertiesProviderModelDefinition>
    {
        protected BehaviorListEditorViewInterface(IBehaviorListEditorView view) : base(view) { }
    }
}
