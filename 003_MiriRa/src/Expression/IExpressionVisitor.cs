/*
 * Visitor over the expression node kinds. IExpression.Accept takes an implementation of it, and
 * there is one Visit overload for each of the ten expression interfaces.
 */
#region


#endregion

namespace MiriRa.Expression
{
    public interface IExpressionVisitor
    {
        void Visit(IBinaryOperatorExpression expression);

        void Visit(IEnumerationExpression expression);

        void Visit(IFunctionCallExpression expression);

        void Visit(IIdentifierExpression expression);

        void Visit(ILiteralExpression expression);

        void Visit(IMemberAccessExpression expression);

        void Visit(IParenthesizedExpression expression);

        void Visit(ISystemEnumerationExpression expression);

        void Visit(ITimespanExpression expression);

        void Visit(IUnaryOperatorExpression expression);
    }
}
