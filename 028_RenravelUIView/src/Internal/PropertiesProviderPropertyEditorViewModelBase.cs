/*
 * Abstract base for internal property editor view models bound to an
 * IPropertiesProviderModelDefinition model, passing the view to its base.
 */
using MiriRa.Entity;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.Internal
{
    internal abstract class PropertiesProviderPropertyEditorViewModelBase : PropertyEditorViewModel<IPropertiesProviderModelDefinition>
    {
        protected PropertiesProviderPropertyEditorViewModelBase(IPropertyEditorView view) : base(view)
        {
        }
    }
}
