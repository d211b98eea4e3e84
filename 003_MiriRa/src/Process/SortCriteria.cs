/*
 * Describes one sort key: direction, priority among several keys, the property expression to sort
 * on and an optional dynamic ordering expression. Each setter raises PropertyChanged only when the
 * value really changes, so bound views refresh only on actual edits. Clone produces a new instance
 * that shares the same expression objects, and UpdateFrom copies another instance's values in
 * place through the setters, so listeners see one notification per changed property.
 */
#region

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Expression;

#endregion

namespace MiriRa.Process
{
    public class SortCriteria : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SortOrderType _sortOrderType;
        public SortOrderType SortOrderType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sortOrderType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // An unchanged value returns early and raises no notification.
                if (_sortOrderType == value)
                {
                    return;
                }

                _sortOrderType = value;
                OnPropertyChanged();
            }
        }

        private int _sortPriority;
        public int SortPriority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sortPriority; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_sortPriority == value)
                {
                    return;
                }

                _sortPriority = value;
                OnPropertyChanged();
            }
        }

        private IExpression _propertyName;
        public IExpression PropertyName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _propertyName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Static Equals handles null on either side before using the expression's own
                // equality.
                if (Equals(_propertyName, value))
                {
                    return;
                }

                _propertyName = value;
                OnPropertyChanged();
            }
        }

        private IExpression _dynamicOrderExpression;
        public IExpression DynamicOrderExpression
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _dynamicOrderExpression; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(_dynamicOrderExpression, value))
                {
                    return;
                }

                _dynamicOrderExpression = value;
                OnPropertyChanged();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            try
            {
                // The clone is a separate object but holds the same expression references, so
                // changing an expression's internals affects both.
                return new SortCriteria
                       {
                           SortOrderType = this.SortOrderType,
                           SortPriority = this.SortPriority,
                           PropertyName = this.PropertyName,
                           DynamicOrderExpression = this.DynamicOrderExpression
                       };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of sort criteria [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFrom(SortCriteria other)
        {
            try
            {
                // Assigning through the properties rather than the fields raises PropertyChanged
                // for each value that differs; a null other fails here and is logged and rethrown.
                SortOrderType = other.SortOrderType;
                PropertyName = other.PropertyName;
                SortPriority = other.SortPriority;
                DynamicOrderExpression = other.DynamicOrderExpression;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating sort criteria [{0}] from sort criteria [{1}]", this, other);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // DynamicOrderExpression is left out of the text.
            return string.Format("PropertyName: {0}, SortOrderType: {1}, SortPriority: {2}", PropertyName, SortOrderType, SortPriority);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot leave a null delegate; CallerMemberName fills in the setter's property name.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
