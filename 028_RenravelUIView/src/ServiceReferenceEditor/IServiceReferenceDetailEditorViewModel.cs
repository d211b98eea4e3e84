/*
 * Declares the detail editor for a service reference, exposing its name, address string and
 * IServiceAddress alongside the generic resource editor members.
 */
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceDetailEditorViewModel<TModelDefinition>
        : IResourceDataEditorViewModel<TModelDefinition>, IServiceReferenceDetailEditorViewModelBase
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        IServiceAddress ServiceAddress { get; set; }

        string Name { get; set; }

        string Address { get; set; }
    }
}
