/*
 * Keeps a process editor view model in step with the debugger by listening for breakpoint-hit,
 * breakpoint-reset and diagnostics-status events. Each event raises a property change for
 * IsDebuggingActive or IsDebuggingEnabled so that bindings re-read those properties. The two
 * breakpoint handlers also mark or clear the IsDebugTarget flag on diagram nodes. The hit handler
 * then scrolls the marked node into view through the view model's command. The constructor
 * subscribes to the events and registers Dispose with the view model's CleanupActions, which
 * removes the subscriptions again.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Debugging;
using MiriRa.Events;
using MiriRa.Process;
using Renravel.UI.View.ProcessEditor;
using Mindscape.WpfDiagramming.Foundation;
using Prism.Events;

namespace Renravel.UI.View.ProcessEditor.Debugging
{
    internal class ProcessEditorDebugTracker : IDisposable
    {
        /// <summary>
        /// Tokens returned by SubscribeUsing, each kept so Dispose can unsubscribe the matching
        /// event.
        /// </summary>
        private readonly SubscriptionToken m_DebuggerBreakpointHitEvent;
        private readonly SubscriptionToken m_DebuggerBreakpointResetEventToken;
        private readonly SubscriptionToken m_ProcessDiagnosticsStatusChangedEvent;
        private readonly ProcessEditorViewModel m_ViewModel;

        /// <summary>
        /// Read through the view model on every access, so the handlers always use its current
        /// diagram model.
        /// </summary>
        private IProcessDiagramModel DiagramModel => m_ViewModel.DiagramModel;

        public ProcessEditorDebugTracker(ProcessEditorViewModel o)
        {
            m_ViewModel = o;

            // The handler runs on the UI thread because it changes node flags and raises a
            // property change that bindings observe.
            m_DebuggerBreakpointHitEvent = CompositeEventBase<DebuggerBreakpointHitEvent, DebuggerBreakpointHitEventData>.
                SubscribeUsing(eventData =>
                {
                    // This notification is raised even when the editor is inactive, so every open
                    // editor refreshes its debugging state.
                    m_ViewModel.OnPropertyChanged(m_ViewModel.GetPropertyName(viewModel => viewModel.IsDebuggingActive));
                    if (m_ViewModel.IsActive)
                    {
                        // Clears earlier targets first, so after a hit only the node matching the
                        // breakpoint stays marked.
                        foreach (var processNode in DiagramModel.Nodes.OfType<IProcessNode>().Where(processNode => processNode.IsDebugTarget))
                        {
                            processNode.IsDebugTarget = false;
                        }

                        // Matches by Id against this diagram's nodes. If no node has that Id, the
                        // handler returns with all targets cleared.
                        var item = DiagramModel.Nodes.OfType<IProcessNode>()
                            .FirstOrDefault(processNode => processNode.Id == eventData.Breakpoint.ProcessNode.Id);
                        if (item == null)
                        {
                            return;
                        }

                        item.IsDebugTarget = true;

                        if (item.IsDebugTarget)
                        {
                            ScrollToPoint(item);
                        }
                    }
                }, ThreadOption.UIThread);

            // On reset, the active editor only clears its target markers. Nothing is scrolled.
            m_DebuggerBreakpointResetEventToken = CompositeEventBase<DebuggerBreakpointResetEvent, DebuggerBreakpointResetEventData>.
                SubscribeUsing(eventData =>
                {
                    m_ViewModel.OnPropertyChanged(m_ViewModel.GetPropertyName(viewModel => viewModel.IsDebuggingActive));
                    if (m_ViewModel.IsActive)
                    {
                        foreach (var processNode in DiagramModel.Nodes.OfType<IProcessNode>().Where(instruction => instruction.IsDebugTarget))
                        {
                            processNode.IsDebugTarget = false;
                        }
                    }
                }, ThreadOption.UIThread);

            // Diagnostics changes only affect whether debugging is enabled, so this handler raises
            // just that one notification.
            m_ProcessDiagnosticsStatusChangedEvent = CompositeEventBase<ProcessDiagnosticsStatusChangedEvent, ProcessDiagnosticsStatusChangedEventData>.
                SubscribeUsing(eventData => m_ViewModel.OnPropertyChanged(m_ViewModel.GetPropertyName(viewModel => viewModel.IsDebuggingEnabled)));

            // Ties the lifetime of the subscriptions to the view model's cleanup, so they are
            // removed when the view model is cleaned up.
            m_ViewModel.CleanupActions.Add(Dispose);
        }

        public void Dispose()
        {
            CompositeEventBase<DebuggerBreakpointHitEvent, DebuggerBreakpointHitEventData>.UnsubscribeFrom(m_DebuggerBreakpointHitEvent);
            CompositeEventBase<DebuggerBreakpointResetEvent, DebuggerBreakpointResetEventData>.UnsubscribeFrom(m_DebuggerBreakpointResetEventToken);
            CompositeEventBase<ProcessDiagnosticsStatusChangedEvent, ProcessDiagnosticsStatusChangedEventData>.UnsubscribeFrom(m_ProcessDiagnosticsStatusChangedEvent);
        }

        public bool CanClose()
        {
            // Closing is refused only while debugging is active and the session's breakpoint
            // belongs to the process definition whose Id equals this editor's Id. In every other
            // case the method returns true.
            if (m_ViewModel.IsDebuggingActive &&
                DebuggerControlService.CurrentSession.BreakpointProcessDefinition.Id == m_ViewModel.Id)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Debugging in progress",
                    "This behavior is currently being debugged and cannot be closed.");
                return false;
            }

            return true;
        }

        public void RefreshDebugTarget()
        {
            // With a breakpoint node in the session, every node's flag is recomputed from an Id
            // comparison. Matching nodes are marked and scrolled to, and the rest are cleared.
            // Without one, only the currently marked nodes are cleared.
            if (DebuggerControlService.CurrentSession.BreakpointProcessNode != null)
            {
                var processId = DebuggerControlService.CurrentSession.BreakpointProcessNode.Id;
                foreach (var processNode in DiagramModel.Nodes.OfType<IProcessNode>())
                {
                    processNode.IsDebugTarget = processNode.Id == processId;

                    if (processNode.IsDebugTarget)
                    {
                        ScrollToPoint(processNode);
                    }
                }
            }
            else
            {
                foreach (var instruction in DiagramModel.Nodes.OfType<IProcessNode>().Where(node => node.IsDebugTarget))
                {
                    instruction.IsDebugTarget = false;
                }
            }
        }

        private void ScrollToPoint(IProcessNode processNode)
        {
            // The scroll is deferred at Background priority, so it runs after higher-priority
            // dispatcher work already queued. The null check skips it when no command is bound.
            Dispatcher.CurrentDispatcher.QueueAction(DispatcherPriority.Background, () =>
            {
                if (m_ViewModel.ScrollIntoViewCommand != null)
                {
                    m_ViewModel.ScrollIntoViewCommand.Execute(processNode);
                }
            });
        }
    }
}
