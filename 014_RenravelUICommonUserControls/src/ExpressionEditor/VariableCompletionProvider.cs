using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using MiriRa.BoundedContext;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
  /// <summary>
  /// Provides variable completion items to the syntax editor.
  /// </summary>
  public class VariableCompletionProvider : CompletionProvider, IRenravelCompletionProvider
  {
    private readonly IVariableCompletionItemResolver _completionItemResolver;

    public VariableCompletionProvider(IVariableCompletionItemResolver completionItemResolver, IOperatingContext operatingContext) :
      base(completionItemResolver, operatingContext)
    {
      _completionItemResolver = completionItemResolver;
    }

    /// <summary>
    /// Requests display of an <see cref="ICompletionSession"/>.
    /// </summary>
    /// <param name="view">The view for which the completion session is requested.</param>
    /// <param name="canCommitWithoutPopup">Whether to commit the statement completion if there is only one visible completion item.</param>
    /// <returns>
    /// <c>True</c> if a statement completion session is requestd; otherwise, <c>false</c>.
    /// </returns>
    public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
    {
      // Plain requests from the base provider are always treated as not being enum completions.
      return RequestSession(view, canCommitWithoutPopup, false);
    }
    /// <summary>
    /// Requests display of an <see cref="ICompletionSession"/>.
    /// </summary>
    /// <param name="view">The view for which the completion session is requested.</param>
    /// <param name="canCommitWithoutPopup">Whether to commit the statement completion if there is only one visible completion item.</param>
    /// <param name="isEnum">Whether to commit the enum statement completion if type entered is an enumerator.</param>
    /// <returns>
    /// <c>True</c> if a statement completion session is requestd; otherwise, <c>false</c>.
    /// </returns>
    public bool RequestSession(IEditorView view, bool canCommitWithoutPopup, bool isEnum)
    {
      CompletionSession session = new CompletionSession()
      {
        CanCommitWithoutPopup = canCommitWithoutPopup,
        CanFilterUnmatchedItems = true,
        CanHighlightMatchedText = false
      };

      // isEnum is passed by ref, so the resolver's decision here also controls which items are
      // retrieved.
      string completionSource = _completionItemResolver.GetCompletionSource(view, ref isEnum);
      IEnumerable<IRenravelExpressionCompletionItem> completionItems = _completionItemResolver.RetrieveCompletionItems(completionSource, isEnum, OperatingContext);
      // A null item list is treated as empty, and then no session is opened.
      if (completionItems != null)
      {
        foreach (IRenravelExpressionCompletionItem item in completionItems)
        {
          session.Items.Add(item);
        }
      }

      // Session must have a non zero item count; given their are no scenarios where you would want
      // code completion but no completion options.
      bool open = session.Items.Count > 0;
      if (open)
      {
        // Sorting only happens once there is something to show, just before opening.
        session.SortItems();
        session.Open(view);
      }

      return open;
    }
  }
}
