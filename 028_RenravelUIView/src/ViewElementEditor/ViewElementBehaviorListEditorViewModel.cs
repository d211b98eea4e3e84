/*
 * Specializes the generic behavior list editor for view element definitions; everything else comes
 * from the base class.
 */
using MiriRa.View;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.ViewElementEditor
{
  public class ViewElementBehaviorListEditorViewModel : BehaviorListEditorViewModel<IViewElementDefinition>, IViewElementBehaviorListEditorViewModel
  {
    public ViewElementBehaviorListEditorViewModel(IBehaviorListEditorView view)
      : base(view)
    {
    }
  }
}
