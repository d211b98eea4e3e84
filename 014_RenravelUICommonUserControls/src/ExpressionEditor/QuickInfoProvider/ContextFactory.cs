/*
 * Builds the quick-info Context for a text offset by finding the parsed expression under it and
 * copying the expression's kind, error, description, data type and method into the context. The
 * steps run in a fixed order: IdentifyExpression locates the node, then IdentifyType,
 * IdentifyError and IdentifyIntialization read from it. The last step sets Type again for
 * identifiers and function-call interfaces, so its choice wins. A null expression leaves type
 * Default, no error, and a range at the offset.
 */
using ActiproSoftware.Text;
using MiriRa.Expression;
using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls.ExpressionEditor.QuickInfoProvider
{
    public class ContextFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Context CreateContext(TextSnapshotOffset snapshotOffset, bool includeArgumentInfo)
        {
            var result = new Context(snapshotOffset: snapshotOffset);

            var expression = IdentifyExpression(context: result);

            IdentifyType(context: result, expression: expression);
            IdentifyError(context: result, expression: expression);
            IdentifyIntialization(context: result, expression: expression);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IdentifyType(Context context, IExpression expression)
        {
            if (expression is IdentifierExpression)
            {
                context.Type = ContextType.Identifier;
            }
            else if (expression is FunctionCallExpression)
            {
                context.Type = ContextType.FunctionCall;
            }
            else
            {
                context.Type = ContextType.Default;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IdentifyError(Context context, IExpression expression)
        {
            var error = expression?.ErrorMessage;
            if (error != null)
            {
                context.ErrorMessage = error;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IdentifyIntialization(Context context, IExpression expression)
        {
            var snapshotOffset = context.SnapshotOffset;
            // Built from the untranslated offset in the current snapshot, so the range the session
            // opens on matches the view rather than the parse snapshot.
            context.InitializationSnapshotRange = new TextSnapshotRange(textSnapshotOffset: snapshotOffset);
            
            if (expression is IdentifierExpression)
            {
                context.Description = System.Convert.ToString(expression);
                context.Type = ContextType.Identifier;
                context.DataType = expression.DataType;
            }
            else if (expression is IFunctionCallExpression)
            {
                var function = expression as IFunctionCallExpression;
                context.Description = function.Name;
                context.Type = ContextType.FunctionCall;
                context.DataType = function.DataType;
                context.MethodDefinition = function.MethodDefinition;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IExpression IdentifyExpression(Context context)
        {
            var textSnapshotOffset = context.SnapshotOffset;
            context.InitializationSnapshotRange = new TextSnapshotRange(textSnapshotOffset: textSnapshotOffset);

            // There is no expression without a code document that holds LL parser data. Both of
            // these checks return null, which later yields the Default type.
            var codeDocument = textSnapshotOffset.Snapshot.Document as ICodeDocument;
            if (codeDocument == null)
            {
                return null;
            }

            var llparseData = codeDocument.ParseData as ActiproSoftware.Text.Parsing.LLParser.ILLParseData;
            if (llparseData == null)
            {
                return null;
            }

            // The AST was built from the parse snapshot, which can be older than the current one,
            // so the offset is mapped into it before searching.
            textSnapshotOffset = textSnapshotOffset.TranslateTo(newSnapshot: llparseData.Snapshot, offsetTrackingMode: TextOffsetTrackingMode.Default);

            // This is a direct cast: an AST root that is not an Expression throws
            // InvalidCastException, while a null root returns null below.
            var root = (Expression)llparseData.Ast;

            if (root != null)
            {
                var visitor = new NodeFinderVisitor()
                {
                    Offset = textSnapshotOffset.Offset
                };

                // Whatever the visitor holds in CurrentExpression after the walk is the result,
                // and it may be null.
                root.Accept(visitor: visitor);

                return visitor.CurrentExpression;
            }

            return null;
        }
    }
}
