namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;

    /// <summary>
    /// View model for the <see cref="IListManagementNodeEditorViewModel"/>.
    /// </summary>
    public class ListManagementNodeEditorViewModel
        : ProcessNodeViewModelBase
        , IListManagementNodeEditorViewModel
    {
        private ListActionTypeDescription currentListActionType;
        private ObservableCollection<ListActionTypeDescription> listActionTypeDescriptions;
        private string listModifierItem;
        private string destinationListVariable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListManagementNodeEditorViewModel"/> class.
        /// </summary>
        /// <param name="view">The <see cref="IListManagementNodeEditorView"/>.</param>
        public ListManagementNodeEditorViewModel(IListManagementNodeEditorView view)
            : base(view)
        {
            // The collection exists before initialization so InitializeNodeEditorViewModel can
            // fill it in place.
            this.ListActionTypeDescriptions = new ObservableCollection<ListActionTypeDescription>();

            // The handler is attached here and detached by the cleanup action, so the editor does
            // not keep listening after it is cleaned up.
            this.AutoCleanupAction(() => { this.PropertyChanged += this.ViewModel_PropertyChanged; }, () => { this.PropertyChanged -= this.ViewModel_PropertyChanged; });
        }

        /// <summary>
        /// Gets the <see cref="ListManagementNode"/> model the view-model is representing.
        /// </summary>
        public new ListManagementNode SourceNode
        {
            get
            {
                return (ListManagementNode)base.SourceNode;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.SourceNode, value))
                {
                    return;
                }

                base.SourceNode = value;

                this.OnPropertyChanged("SourceNode");
            }
        }

        /// <summary>
        /// Gets or sets the CurrentListActionType.
        /// </summary>
        public ListActionTypeDescription CurrentListActionType
        {
            get
            {
                return this.currentListActionType;
            }

            set
            {
                if (Equals(this.currentListActionType, value))
                {
                    return;
                }

                // ShowListModifierItem is derived from this property, so its change notifications
                // wrap the same update.
                this.OnPropertyChanging("ShowListModifierItem");
                this.OnPropertyChanging();

                this.currentListActionType = value;

                this.OnPropertyChanged("ShowListModifierItem");
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ListActionTypeDescriptions.
        /// </summary>
        public ObservableCollection<ListActionTypeDescription> ListActionTypeDescriptions
        {
            get
            {
                return this.listActionTypeDescriptions;
            }

            private set
            {
                this.OnPropertyChanging();

                if (Equals(this.ListActionTypeDescriptions, value))
                {
                    return;
                }

                this.listActionTypeDescriptions = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ListModifierItem.
        /// </summary>
        public string ListModifierItem
        {
            get
            {
                return this.listModifierItem;
            }

            set
            {
                if (string.Equals(this.listModifierItem, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.listModifierItem = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DestinationListVariable.
        /// </summary>
        public string DestinationListVariable
        {
            get
            {
                return this.destinationListVariable;
            }

            set
            {
                if (string.Equals(this.destinationListVariable, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.destinationListVariable = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ShowListModifierItem is visible.
        /// </summary>
        public bool ShowListModifierItem
        {
            get
            {
                // Throws if no action type has been chosen yet; it is only meaningful after
                // InitializeNodeEditorViewModel has set one.
                return this.CurrentListActionType.ListActionType != ListActionType.Clear;
            }
        }

        /// <summary>
        /// Asserts whether to allow the OK-button to be clicked.
        /// </summary>
        /// <returns>A value indicating whether the OK-button can be executed.</returns>
        protected override bool CanExecuteOkCommand()
        {
            // A clear action needs only a destination list; every other action also needs a
            // modifier item.
            if (this.CurrentListActionType.ListActionType == ListActionType.Clear)
            {
                // If the current action is clear, we only need to chack the DestinationListVariable.
                if (this.DestinationListVariable.IsNullOrEmpty())
                {
                    return false;
                }

                // Check that the variable is a list.
                var destinationListArgument = this.DiagramContext.ParseExpression(this.DestinationListVariable);
                // The text must parse to an expression whose type is a list; a parse that yields
                // null rejects the input.
                if (destinationListArgument == null || !destinationListArgument.DataType.IsList())
                {
                    return false;
                }
            }
            else
            {
                if (this.DestinationListVariable.IsNullOrEmpty() || this.ListModifierItem.IsNullOrEmpty())
                {
                    return false;
                }

                // List modifier item must be list if the current list action type has a list modifier item.
                var listModifierItem = this.DiagramContext.ParseExpression(this.ListModifierItem);
                if (listModifierItem == null)
                {
                    return false;
                }

                // Actions that take a whole list as their argument reject a single item, while
                // other actions accept any parsed expression.
                if (this.CurrentListActionType.ListActionType.RequiresListArgument() && !listModifierItem.DataType.IsList())
                {
                    return false;
                }
            }

            // Reached only when the list-specific checks pass, so the base rules are applied last.
            return base.CanExecuteOkCommand();
        }

        /// <summary>
        /// The agnostic implementation of node updating.
        /// </summary>
        protected override void UpdateNode()
        {
            this.SourceNode.ListActionType = this.CurrentListActionType.ListActionType;
            this.SourceNode.DestinationListVariable = this.DiagramContext.ParseExpression(this.DestinationListVariable);
            // The modifier item is stored even for a clear action, where it may be empty and is
            // not validated.
            this.SourceNode.ListModifierItem = this.DiagramContext.ParseExpression(this.ListModifierItem);
        }

        /// <summary>
        /// Runs after the view-model is created.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            this.ListActionTypeDescriptions.AddRange(ListActionTypeDescription.ListActionTypeDescriptions);
            // Single throws unless exactly one description matches the node's action type, so the
            // description list must hold each action type once.
            this.CurrentListActionType = this.ListActionTypeDescriptions.Single(o => o.ListActionType == this.SourceNode.ListActionType);

            // Convert.ToString turns a null expression into an empty string, which
            // CanExecuteOkCommand treats as missing input.
            this.DestinationListVariable = Convert.ToString(this.SourceNode.DestinationListVariable);
            this.ListModifierItem = Convert.ToString(this.SourceNode.ListModifierItem);
        }

        private void ViewModel_PropertyChanged(object o, PropertyChangedEventArgs s)
        {
            // Any edit to the three user inputs marks the editor dirty and re-evaluates whether OK
            // is enabled.
            if (s.WasRaisedForProperty(new[] { "ListModifierItem", "DestinationListVariable", "CurrentListActionType" }))
            {
                this.MarkDirty();
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
