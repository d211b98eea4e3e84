/*
 * Supplies quick info for contexts that are neither identifiers nor function calls but carry an
 * error, as plain text rather than HTML markup.
 */
using System.Runtime.CompilerServices;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
    public class DefaultContentProvider : IContentProvider
    {
        private readonly string _errorMessage;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DefaultContentProvider(string errorMessage)
        {
            _errorMessage = errorMessage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetContent()
        {
            // A null message yields just "Error: ".
            return "Error: " + _errorMessage;
        }
    }
}
