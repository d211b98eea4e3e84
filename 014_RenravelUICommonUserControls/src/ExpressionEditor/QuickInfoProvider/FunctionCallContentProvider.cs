/*
 * Renders quick info for a function call as HTML markup: the return type in italics, the name in
 * bold, the parameters in parentheses and an optional error line. It then hands the markup to
 * Actipro's HtmlContentProvider to produce the displayed content.
 */
using System.Runtime.CompilerServices;
using System.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
    public class FunctionCallContentProvider : IContentProvider
    {
        private readonly ITypeDefinition _dataType;
        private readonly string _description;
        private readonly string _errorMessage;
        private readonly IMethodDefinition _method;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FunctionCallContentProvider(ITypeDefinition dataType, string description, string errorMessage, IMethodDefinition method)
        {
            _dataType = dataType;
            _description = description;
            _errorMessage = errorMessage;
            _method = method;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetContent()
        {
            var stringBuilder = new StringBuilder();

            // A missing data type gives an empty italic span instead of failing.
            var dataTypeName = (_dataType != null) ? _dataType.FriendlyName : string.Empty;

            stringBuilder.AppendFormat("<i>{0}</i> <b>{1}</b>(",
                ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(dataTypeName),
                ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(_description));

            var parameterBuilder = new StringBuilder();

            // Without a method definition the call still shows empty parentheses, for example
            // "<i>int</i> <b>Max</b>()".
            if (_method != null)
            {
                foreach (var arg in _method.Arguments)
                {
                    // A separator goes before every argument but the first, so arguments int a and
                    // int b give "<i>int</i> a, <i>int</i> b".
                    if (parameterBuilder.Length > 0)
                    {
                        parameterBuilder.Append(", ");
                    }
                    parameterBuilder.AppendFormat("<i>{0}</i> {1}", arg.DataType.FriendlyName, arg.Name);
                }
            }
            
            stringBuilder.AppendFormat("{0})", parameterBuilder);

            // A null error adds nothing, but an empty one still adds "Error: " on a new line.
            if (_errorMessage != null)
            {
                stringBuilder.AppendFormat("<br/>Error: {0}", ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(_errorMessage));
            }

            var content = new ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider(System.Convert.ToString(stringBuilder));

            return content.GetContent();
        }
    }
}
