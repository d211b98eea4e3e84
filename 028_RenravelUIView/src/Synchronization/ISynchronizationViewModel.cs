/*
 * Declares the synchronization view model, with get-only commands to expand a batch of pending
 * changes and to open the model behind a pending change item.
 */
using Renravel.Infrastructure.Composition;
using Prism.Commands;
using MiriRa.Common;



namespace Renravel.UI.View.Synchronization
{
    public interface ISynchronizationViewModel : 
        IViewModel
    {
        DelegateCommand<PendingChangeViewItem> ExpandBatchCommand { get; }
        DelegateCommand<PendingChangeViewItem> NavigateToModelCommand { get; }
    }

}
