/*
 * A lazily expanded item for one entry of a list variable. It takes its index and type from the
 * supplied list subset entry and its name from the variable.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System;
    using System.Runtime.CompilerServices;

    #endregion

    public class ListItemObjectPropertyInspectorItem : ComplexObjectPropertyInspectorItem
    {
        private global::Debugging.ListSubsetItem listItem;

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Keeps the text before the first '[', so a variable named items[3] shows as
                // items.
                return this.Variable.Name.Substring(0, this.Variable.Name.IndexOf('['));
            }
        }

        public override string TypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A nested list reports its list type, and any other value is cast to a type
                // reference. The value must therefore be one of these two kinds, or the cast
                // throws InvalidCastException.
                return this.listItem.Value is global::Debugging.ListSubset list ? list.ListType.TypeName : ((global::Debugging.TypeReference)this.listItem.Value).TypeName;
            }
        }

        public int Index
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.listItem.Index;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ListItemObjectPropertyInspectorItem(ObjectInspectorItem parent, global::Debugging.Variable variable, global::Debugging.ListSubsetItem listItem, Action<ObjectInspectorItem, System.Collections.ObjectModel.ObservableCollection<ObjectInspectorItem>> fetchChildren)
            : base(parent, variable, fetchChildren)
        {
            this.listItem = listItem;
        }
    }
}
