/*
 * Factory methods that build editor completion items, one for each kind of symbol. Each item shows
 * the given name, uses a plain-text description of the same name, and takes a common icon chosen
 * by kind.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
    public static class CompletionItems
    {
        /// <summary>
        /// Creating an item loads no image, because the image provider loads its icon only on its
        /// first GetImageSource call.
        /// </summary>
        public static IRenravelExpressionCompletionItem Namespace(string name)
        {
            return new RenravelExpressionCompletionItem(name,
                new RenravelExpressionItemImageSourceProvider(
                    ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CommonImageKind.Namespace), 
                new PlainTextContentProvider(name));
        }

        public static IRenravelExpressionCompletionItem Class(string name)
        {
            return new RenravelExpressionCompletionItem(name,
                new RenravelExpressionItemImageSourceProvider(
                    ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CommonImageKind.ClassPublic),
                new PlainTextContentProvider(name));
        }

        public static IRenravelExpressionCompletionItem Keyword(string name)
        {
            return new RenravelExpressionCompletionItem(name,
                new RenravelExpressionItemImageSourceProvider(
                    ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CommonImageKind.Keyword),
                new PlainTextContentProvider(name));
        }

        /// <summary>
        /// Method is the only factory that adds auto-complete text before and after the caret. For
        /// name Sum, the pre-text is "Sum( " and the post-text is " )", so committing the item
        /// leaves a call template with the caret inside the parentheses.
        /// </summary>
        public static IRenravelExpressionCompletionItem Method(string name)
        {
            return new RenravelExpressionCompletionItem(name,
                    new RenravelExpressionItemImageSourceProvider(CommonImageKind.MethodPublic),
                    new PlainTextContentProvider(name),
                    name + "( ", " )"
                );
        }

        /// <summary>
        /// A property item is built the same way as the namespace, class and keyword items. Only
        /// the icon kind differs, and no auto-complete text is added.
        /// </summary>
        public static IRenravelExpressionCompletionItem Property(string name)
        {
            return new RenravelExpressionCompletionItem(name, 
                new RenravelExpressionItemImageSourceProvider(
                    ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CommonImageKind.PropertyPublic), 
                new PlainTextContentProvider(name));
        }
    }
}
