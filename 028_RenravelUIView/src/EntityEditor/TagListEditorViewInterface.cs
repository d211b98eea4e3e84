/*
 * Abstract tag list view model closed over IPropertiesProviderModelDefinition that passes the view
 * unchanged to the base constructor.
 */
using System.Windows;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.EntityEditor
{
    abstract class TagListEditorViewInterface : TagListEditorViewModel<MiriRa.Entity.IPropertiesProviderModelDefinition>
    {
        protected TagListEditorViewInterface(ITagListEditorView view) : base(view) { }
    }
}
