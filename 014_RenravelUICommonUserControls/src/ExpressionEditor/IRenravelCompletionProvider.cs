/*
 * Extends the Actipro SyntaxEditor completion provider, with its key and ordering, by a method
 * that requests a completion session for a view, with flags for committing without a popup and for
 * enum context.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Text.Utility;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	public interface IRenravelCompletionProvider : ICompletionProvider, IKeyedObject, IOrderable
	{
		bool RequestSession(ActiproSoftware.Windows.Controls.SyntaxEditor.IEditorView view, bool canCommitWithoutPopup, bool isEnum);
	}
}
