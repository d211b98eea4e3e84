/*
 * Declares the view editor view model. It accepts ViewEditorNavigationParameters and provides the
 * edited view definition. It keeps a ViewDiagramModel per region, keyed by string, with node
 * selection, child insertion and diagram arrangement. It also tracks live preview loading and
 * raises an event requesting a preview update.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.View;
using Renravel.UI.View.ViewEditorCommon;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Renravel.Infrastructure.Navigation;
using MiriRa;
using MiriRa.Project;
using Renravel.UI.Common.UserControls;
using Prism.Commands;


namespace Renravel.UI.View.ViewEditor
{
    public interface IViewEditorViewModel : 
        IEditorViewModel,
        IAcceptsParameters<ViewEditorNavigationParameters>,
        IViewDefinitionProvider
    {
        Action AdditionalInitializationAction { get; set; }
        ChangeMonitor ChangeMonitor { get; }
        ICommand DeleteBehaviorCommand { get; }
        DelegateCommand<ProcessEntityDefinitionProperty> EditBehaviorCommand { get; }
        bool HasInitialPreviewLoaded { get; set; }
        bool HasRegions { get; }
        DelegateCommand PageSelectedCommand { get; set; }
        Action PostLoadViewAction { get; set; }
        bool PreviewLoading { get; set; }
        /// <summary>
        /// Maps a region key string to its diagram; HasRegions reports whether any regions exist.
        /// </summary>
        Dictionary<string, ViewDiagramModel> RegionDiagramModels { get; }
        DelegateCommand<string> RegionSelectedCommand { get; set; }
        IEnumerable<ViewDiagramNode> SelectedNodes { get; set; }

        /// <summary>
        /// Both AddChildToNode and InsertChildAfterNode take the diagram to change as well as the
        /// nodes, since each region has its own diagram model.
        /// </summary>
        void AddChildToNode(ViewDiagramModel viewDiagramModel, ViewDiagramNode targetNode, ViewDiagramNode childNode);
        void BeginArrangeDiagram();
		void InsertChildAfterNode(ViewDiagramModel viewDiagramModel, ViewDiagramNode targetNode, ViewDiagramNode childNode);

        /// <summary>
        /// Raised with WebViewNavigationRequestEventArgs when a live preview update is requested.
        /// </summary>
        event EventHandler<WebViewNavigationRequestEventArgs> LivePreviewUpdateRequested;
    }
}
