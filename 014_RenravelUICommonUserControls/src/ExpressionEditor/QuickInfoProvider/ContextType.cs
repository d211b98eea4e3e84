/*
 * Three kinds of quick-info context: default, function call and identifier.
 */
namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
	public enum ContextType
	{
		Default,
		FunctionCall,
		Identifier
	}
}
