/*
 * Represents a query as a provider plus an expression tree. LINQ operators go through the
 * provider's CreateQuery and return new instances with a longer tree. Enumerating passes the whole
 * tree to the provider's Execute, and the result is cast to a sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VelroLor.Data
{
    public class CustomIQueryAble<T> : IOrderedQueryable<T>
    {
        private readonly CustomQueryProvider provider;
        private readonly Expression expression;

        public CustomIQueryAble(CustomQueryProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            this.provider = provider;
            // The root of the tree is a constant that points back to this object, so the provider
            // finds it as the leaf of every query built on top of it.
            expression = Expression.Constant(this);
        }

        public CustomIQueryAble(CustomQueryProvider provider, Expression expression)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // For example, an expression typed IQueryable<string> is rejected for
            // CustomIQueryAble<int>.
            if (!typeof(IQueryable<T>).IsAssignableFrom(expression.Type))
            {
                throw new ArgumentOutOfRangeException("expression");
            }

            this.provider = provider;
            this.expression = expression;
        }

        Expression IQueryable.Expression => expression;

        Type IQueryable.ElementType => typeof(T);
        
        IQueryProvider IQueryable.Provider => provider;

        public IEnumerator<T> GetEnumerator()
        {
            // The provider must return an IEnumerable<T>, or this cast throws.
            return ((IEnumerable<T>)provider.Execute(expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)provider.Execute(expression)).GetEnumerator();
        }

        public override string ToString()
        {
            // Shows the provider's query text instead of the type name.
            return provider.GetQueryText(expression);
        }
    }
}
