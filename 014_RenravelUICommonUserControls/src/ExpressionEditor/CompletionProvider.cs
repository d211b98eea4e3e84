using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Renravel.Build;
using MiriRa;
using MiriRa.BoundedContext;
using System;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
    /// <summary>
    /// Provides completion offerings in the IDE.
    /// </summary>
    public class CompletionProvider : CompletionProviderBase
    {
        private readonly ICompletionItemResolver provider;

        private readonly IOperatingContext context;

        protected IOperatingContext OperatingContext => this.context;

        /// <summary>
        /// "Simple" is the key passed to the base provider.
        /// </summary>
        public CompletionProvider(ICompletionItemResolver completionItemResolver, IOperatingContext operatingContext) : base("Simple")
        {
            provider = completionItemResolver;
            context = operatingContext;
        }

        /// <summary>
        /// Requests a <see cref="CompletionSession" /> instance to either fill with items that are applicable for
        /// the completion context or to discard when there are no applicable completions items.
        /// </summary>
        /// <param name="canCommitWithoutPopup">Whether the session allows commit operations while the popup is not visible.</param>
        /// <param name="view">The <see cref="T:ActiproSoftware.Windows.Controls.SyntaxEditor.IEditorView" /> for which a
        /// session instance is being requested.</param>
        /// <returns>
        /// Whether a <see cref="CompletionSession" /> instance was
        /// generated with completion items for the specified view and cursor position.
        /// </returns>
        public override Boolean RequestSession(IEditorView view, Boolean canCommitWithoutPopup)
        {
            // Unmatched items are filtered out while typing, and matched text is not highlighted
            // in the list.
            CompletionSession session = new CompletionSession
            {
                CanCommitWithoutPopup = canCommitWithoutPopup,
                CanFilterUnmatchedItems = true,
                CanHighlightMatchedText = false
            };

            string source = provider.GetCompletionSource(view);
            var items = provider.RetrieveCompletionItems(source, OperatingContext);
            // A null result from the resolver is treated the same as an empty list.
            if (items != null)
            {
                foreach(var item in items)
                    session.Items.Add(item);
            }

            // With no items the session is never opened and false is returned, so no empty popup
            // appears.
            if (session.Items.Count > 0)
            {
                // Items are sorted before opening so the list shows in order regardless of the
                // resolver's ordering.
                session.SortItems();
                session.Open(view);
                return true;
            }
            return false;
        }
    }
}
