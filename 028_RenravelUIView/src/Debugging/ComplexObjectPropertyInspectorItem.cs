/*
 * Represents a debugger variable whose children are loaded on demand. It starts with one loading
 * placeholder child. Expanding it selects the item, replaces its children with a fresh placeholder
 * and hands the Children collection to the supplied fetch callback on a background task, which
 * fills it.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    #endregion

    public class ComplexObjectPropertyInspectorItem : VariableObjectPropertyInspectorItem
    {
        /// <summary>
        /// Called with this item and its Children collection. It may be null, in which case
        /// expanding leaves only the placeholder.
        /// </summary>
        private readonly Action<ObjectInspectorItem, ObservableCollection<ObjectInspectorItem>> fetchChildrenAction;

        private bool isExpanded;

        public override bool IsExpanded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isExpanded;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value != this.isExpanded)
                {
                    this.OnPropertyChanged(nameof(IsExpanded));
                }

                this.isExpanded = value;

                if (!this.isExpanded)
                {
                    return;
                }

                this.IsSelected = true;

                // Every assignment of true clears the children and starts a new fetch, even when
                // the item is already expanded. Assigning false keeps the current children.
                this.Children.Clear();
                this.Children.Add(new LoadingPlaceholderInspectorItem(this));

                // The fetch runs on a task-pool thread, so the setter returns before any children
                // arrive.
                Task.Factory.StartNew(
                                      () =>
                                          {
                                              if (this.fetchChildrenAction != null)
                                              {
                                                  this.fetchChildrenAction(this, this.Children);
                                              }
                                          });
            }
        }

        protected internal Action<ObjectInspectorItem, ObservableCollection<ObjectInspectorItem>> FetchChildrenAction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.fetchChildrenAction;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComplexObjectPropertyInspectorItem(ObjectInspectorItem parent, global::Debugging.Variable variable, Action<ObjectInspectorItem, ObservableCollection<ObjectInspectorItem>> fetchChildren)
            : base(parent, variable)
        {
            this.fetchChildrenAction = fetchChildren;
            // Gives the item one child before any fetch has run.
            this.Children.Add(new LoadingPlaceholderInspectorItem(this));
        }
    }
}
