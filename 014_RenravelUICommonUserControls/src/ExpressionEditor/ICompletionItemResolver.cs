/*
 * Contract for expression-editor completion: read the completion source string from an editor
 * view, then fetch completion items for a token, or test whether that token can complete a
 * statement, in an operating context.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using MiriRa.BoundedContext;
using System.Collections.Generic;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	public interface ICompletionItemResolver
	{
		string GetCompletionSource(IEditorView editorView);
		IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, IOperatingContext operatingContext);
		bool CanCompleteStatement(string tokenText, IOperatingContext operatingContext);

	}  // ICompletionItemResolver
}  // ExpressionEditor
