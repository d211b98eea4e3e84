using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using MiriRa.BoundedContext;
using MiriRa.Utility;
using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.Common.UserControls.NamespaceEditor
{
    /// <summary>
    /// The class representing the autocomplete suggestion support for namespace completion.
    /// </summary>
    /// <seealso cref="ICompletionItemResolver" />
    public class NamespaceCompletionItemResolver : ICompletionItemResolver
    {
        /// <summary>
        /// Backing field for the namespace processor.
        /// </summary>
        private readonly NamespaceProcessor namespaceProcessor;

        /// <summary>
        /// Gets or sets the namespace root.
        /// </summary>
        public string NamespaceRoot { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceCompletionItemResolver"/> class.
        /// </summary>
        public NamespaceCompletionItemResolver()
        {
            namespaceProcessor = new NamespaceProcessor();
        }

        /// <summary>
        /// Determines whether this instance [can complete statement] for the specified token indicating whether to complete with namespace suggestions.
        /// </summary>
        /// <param name="tokenText">The token test.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A boolean indicating whether the token text represents a defined namespace.</returns>
        public bool CanCompleteStatement(string tokenText, IOperatingContext operatingContext)
        {
            // The true argument is passed through unchanged to the processor. The answer depends
            // only on whether the token names a defined namespace in the given context.
            return namespaceProcessor.IsNamespaceDefined(tokenText, operatingContext, true);
        }

        /// <summary>
        /// Gets the completion source.
        /// </summary>
        /// <param name="editorView">The editor view.</param>
        /// <returns>The current line text from the source the used to trigger the completion suggestions.</returns>
        public string GetCompletionSource(IEditorView editorView)
        {
            // The source is the whole text of the line under the reader, not just the token at the
            // caret.
            return editorView.GetReader().SnapshotLine.Text;
        }

        /// <summary>
        /// Retrieves the completion items.
        /// </summary>
        /// <param name="tokenText">The token text to match completions for.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The collection of available completion entries.</returns>
        public IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, IOperatingContext operatingContext)
        {
            // The root is joined to the token by plain concatenation with no separator, so
            // NamespaceRoot must carry its own trailing separator if one is needed. A null root
            // adds nothing.
            return namespaceProcessor.GetNamespaceSuggestions(NamespaceRoot + tokenText, operatingContext).Select(CompletionItems.Namespace);
        }
    }
}
