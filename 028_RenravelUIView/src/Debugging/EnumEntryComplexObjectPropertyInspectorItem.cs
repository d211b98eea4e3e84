/*
 * A lazily expanded variable item that also carries an enum value string. The value is set after
 * construction through EnumValue.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    #endregion

    public class EnumEntryComplexObjectPropertyInspectorItem : ComplexObjectPropertyInspectorItem
    {
        private string enumValue;

        public string EnumValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.enumValue;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Uses ordinal comparison, so only an exact text change notifies: "Red" to "red"
                // raises a change, "Red" to "Red" does not. A null value equals only null.
                if (string.Equals(this.enumValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.enumValue = value;
                this.OnPropertyChanged(nameof(this.EnumValue));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnumEntryComplexObjectPropertyInspectorItem(ObjectInspectorItem parent, global::Debugging.Variable variable, Action<ObjectInspectorItem, ObservableCollection<ObjectInspectorItem>> fetchChildren)
            : base(parent, variable, fetchChildren)
        {
        }
    }
}
