/*
 * Base query provider. Subclasses supply the query text, the sequence execution and the
 * single-value execution. The base class wraps each composed expression in a CustomIQueryAble that
 * refers back to this provider.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace VelroLor.Data
{
    public abstract class CustomQueryProvider : IQueryProvider
    {
        public abstract string GetQueryText(Expression expression);
        public abstract object Execute(Expression expression);
        public abstract object ReturnSingleResult(Expression expression);

        IQueryable<T> IQueryProvider.CreateQuery<T>(Expression expression)
        {
            return new CustomIQueryAble<T>(this, expression);
        }

        IQueryable IQueryProvider.CreateQuery(Expression expression)
        {
            // TypeHelper.GetElementType gives the element type used to close CustomIQueryAble<>
            // when T is only known at runtime.
            var elementType = TypeHelper.GetElementType(expression.Type);
            try
            {
                return (IQueryable)Activator.CreateInstance(typeof(CustomIQueryAble<>).MakeGenericType(elementType), new object[] { this, expression });
            }
            catch (TargetInvocationException tie)
            {
                // Unwrapping lets callers see the constructor's own ArgumentNullException or
                // ArgumentOutOfRangeException instead of the reflection wrapper.
                throw tie.InnerException;
            }
        }

        T IQueryProvider.Execute<T>(Expression expression)
        {
            // Scalar operators reach this method, and the result of ReturnSingleResult must be
            // castable to T.
            return (T)ReturnSingleResult(expression);
        }

        object IQueryProvider.Execute(Expression expression)
        {
            return Execute(expression);
        }
    }
}
