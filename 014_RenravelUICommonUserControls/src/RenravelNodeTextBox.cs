using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Basic Renravel Text Box that key word highlights.
    /// </summary>
    public class RenravelNodeTextBox : RenravelExpressionTextBox
    {
    }
}
