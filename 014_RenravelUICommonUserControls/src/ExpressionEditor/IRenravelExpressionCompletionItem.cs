using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
	/// <summary>
	/// A completion item offered by the expression, IL and namespace editors.
	/// </summary>
	public interface IRenravelExpressionCompletionItem : ICompletionItem
	{
	}
}
