/*
 * Extends the completion resolver with enum-aware overloads for reading the completion source and
 * retrieving items.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using MiriRa.BoundedContext;
using System.Collections.Generic;
using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.Common.UserControls
{
	public interface IVariableCompletionItemResolver : ICompletionItemResolver
	{
		/// <summary>
		/// isEnum is passed by ref, so the implementation can write the flag back to the caller.
		/// </summary>
		string GetCompletionSource( IEditorView editorView, ref bool isEnum );
		IEnumerable<IRenravelExpressionCompletionItem> RetrieveCompletionItems(string tokenText, bool isEnum, IOperatingContext operatingContext);
	}
}
