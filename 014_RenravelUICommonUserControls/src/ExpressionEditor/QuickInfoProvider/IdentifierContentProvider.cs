/*
 * Renders quick info for an identifier as HTML: its data type's friendly name in italics, the
 * escaped description in bold, and an error line when one is set. The markup is turned into
 * display content by HtmlContentProvider.
 */
using System.Runtime.CompilerServices;
using System.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
    public class IdentifierContentProvider : IContentProvider
    {
        private readonly ITypeDefinition _dataType;
        private readonly string _description;
        private readonly string _errorMessage;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IdentifierContentProvider(ITypeDefinition dataType, string description, string errorMessage)
        {
            _dataType = dataType;
            _description = description;
            _errorMessage = errorMessage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetContent()
        {
            var stringBuilder = new StringBuilder();

            // No data type leaves an empty italic span, for example "<i></i> <b>x</b>".
            var dataTypeName = _dataType != null ? _dataType.FriendlyName : string.Empty;

            stringBuilder.AppendFormat("<i>{0}</i> <b>{1}</b>",
                HtmlContentProvider.Escape(dataTypeName),
                HtmlContentProvider.Escape(_description));

            // Any non-null message, even an empty one, adds the line break and the "Error: "
            // prefix.
            if (_errorMessage != null)
            {
                stringBuilder.AppendFormat("<br/>Error: {0}", HtmlContentProvider.Escape(_errorMessage));
            }

            var content = new HtmlContentProvider(System.Convert.ToString(stringBuilder));

            return content.GetContent();
        }
    }
}
