/*
 * Declares the viewmodel contract for a view element pack editor. It accepts
 * ViewEditorNavigationParameters, provides a library and a project, and exposes a diagram model
 * and the pack definition. It also holds two settable Action callbacks.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.View;
using Renravel.UI.View.ViewEditorCommon;
using System;

namespace Renravel.UI.View.ViewElementPackEditor
{
    public interface IViewElementPackEditorViewModel : IViewModel, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<ViewEditorNavigationParameters>
    {
        Action AdditionalInitializationAction { get; set; }
        ViewDiagramModel DiagramModel { get; }
        Action PostLoadViewAction { get; set; }
        IViewElementPackDefinition ViewElementPackDefinition { get; set; }
    }
}
