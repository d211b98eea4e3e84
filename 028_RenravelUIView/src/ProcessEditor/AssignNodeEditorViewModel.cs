/*
 * Edits the list of variable assignments of an AssignNode through one editing buffer. On
 * initialization each of the node's assignments is copied into the observable Assignments
 * collection, and UpdateNode later clears the node and writes that collection back.
 * CurrentAssignment holds the item being typed: Add puts in a blank item, while Edit puts in a
 * clone and keeps the list item in OriginalAssignment. AddUpdate then writes the clone back,
 * appends the new item, or commits the whole editor when no buffer is open. While a buffer is open
 * the add, edit and delete commands are disabled, and changes to the collection or to the buffer
 * mark the editor dirty.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Collections.ObjectModel;

    using MiriRa.Process;
    using Prism.Commands;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    ///     View model of the assign node editor.
    /// </summary>
    [SuppressMessage(
        "Performance",
        "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by the DI container.")]
    public class AssignNodeEditorViewModel : ProcessNodeViewModelBase, IAssignNodeEditorViewModel
    {
        /// <summary>
        /// Editing buffer shown in the form; null means no add or edit is in progress, and every
        /// command's can-execute check branches on this.
        /// </summary>
        private PropertyViewItem _currentAssignment;

        private DelegateCommand _addCommand;

        private DelegateCommand<PropertyViewItem> _deleteCommand;

        private DelegateCommand<PropertyViewItem> _editCommand;

        /// <summary>
        /// Backs OriginalAssignment: the list item that an edit will overwrite, or null while
        /// adding or idle.
        /// </summary>
        private PropertyViewItem _editedAssignment;

        /// <summary>
        /// Backs AddUpdateAssignmentDataCommand, which serves both as the buffer's confirm button
        /// and, with no buffer open, as the editor's commit button.
        /// </summary>
        private DelegateCommand _okCommand;

        private ObservableCollection<PropertyViewItem> _viewItems;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssignNodeEditorViewModel" /> class.
        /// </summary>
        /// <param name="view">
        ///     The view.
        /// </param>
        public AssignNodeEditorViewModel(IAssignNodeEditorView view)
            : base(view)
        {
        }

        /// <summary>
        ///     Gets the add update assignment data command.
        /// </summary>
        public DelegateCommand AddUpdateAssignmentDataCommand
        {
            get => this._okCommand;

            private set
            {
                if (Equals(this._okCommand, value))
                {
                    return;
                }

                // Changing and changed notifications bracket the field write so listeners see the
                // old value first and the new value second.
                this.OnPropertyChanging(nameof(this.AddUpdateAssignmentDataCommand));
                this._okCommand = value;
                this.OnPropertyChanged(nameof(this.AddUpdateAssignmentDataCommand));
            }
        }

        /// <summary>
        ///     Gets the delete assignment command.
        /// </summary>
        public DelegateCommand<PropertyViewItem> DeleteAssignmentCommand
        {
            get => this._deleteCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.DeleteAssignmentCommand));

                if (Equals(this.DeleteAssignmentCommand, value))
                {
                    return;
                }

                this._deleteCommand = value;
                this.OnPropertyChanged(nameof(this.DeleteAssignmentCommand));
            }
        }

        /// <summary>
        ///     Gets the edit assignment command.
        /// </summary>
        public DelegateCommand<PropertyViewItem> EditAssignmentCommand
        {
            get => this._editCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.EditAssignmentCommand));

                if (Equals(this.EditAssignmentCommand, value))
                {
                    return;
                }

                this._editCommand = value;
                this.OnPropertyChanged(nameof(this.EditAssignmentCommand));
            }
        }

        /// <summary>
        ///     Gets the add button command.
        /// </summary>
        /// <value>
        ///     The add button command.
        /// </value>
        public DelegateCommand AddButtonCommand
        {
            get => this._addCommand;

            private set
            {
                if (Equals(this._addCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.AddButtonCommand));
                this._addCommand = value;
                this.OnPropertyChanged(nameof(this.AddButtonCommand));
            }
        }

        /// <summary>
        ///     Gets or sets the source node.
        /// </summary>
        /// <value>
        ///     The source node.
        /// </value>
        public AssignNode SourceNode
        {
            // The base node is cast on every read, so a base SourceNode that is not an AssignNode
            // throws InvalidCastException here.
            get => (AssignNode) base.SourceNode;
            set
            {
                this.OnPropertyChanging(nameof(this.SourceNode));
                if (Equals(this.SourceNode, value))
                {
                    return;
                }

                // Storage lives in the base class; this property only narrows the type and raises
                // notifications.
                base.SourceNode = value;
                this.OnPropertyChanged(nameof(this.SourceNode));
            }
        }

        /// <summary>
        ///     Gets the assignments bindable.
        /// </summary>
        /// <returns>
        ///     A List of property view items.
        /// </returns>
        public ObservableCollection<PropertyViewItem> Assignments
        {
            get => this._viewItems;
            private set
            {
                this.OnPropertyChanging(nameof(this.Assignments));
                if (Equals(this.Assignments, value))
                {
                    return;
                }

                this._viewItems = value;
                this.OnPropertyChanged(nameof(this.Assignments));
            }
        }

        /// <summary>
        ///     Gets or sets the current assignment.
        /// </summary>
        public PropertyViewItem CurrentAssignment
        {
            get => this._currentAssignment;
            private set
            {
                // Uses reference comparison, so assigning a clone with equal content still counts
                // as a change and refreshes the mode flags.
                if (this._currentAssignment == value)
                {
                    return;
                }

                // IsCurrentAssignmentAvailable, IsAddMode and IsEditMode are computed from this
                // field, so they are announced as changing together with it.
                this.OnPropertyChanging(nameof(this.IsCurrentAssignmentAvailable));
                this.OnPropertyChanging(nameof(this.IsAddMode));
                this.OnPropertyChanging(nameof(this.IsEditMode));
                this.OnPropertyChanging(nameof(this.CurrentAssignment));

                this._currentAssignment = value;

                this.OnPropertyChanged(nameof(this.CurrentAssignment));
                this.OnPropertyChanged(nameof(this.IsCurrentAssignmentAvailable));
                this.OnPropertyChanged(nameof(this.IsAddMode));
                this.OnPropertyChanged(nameof(this.IsEditMode));

                // Re-queries all four commands because each can-execute check depends on whether a
                // buffer exists; these command fields are only created in ConfigureCommands.
                this.AddButtonCommand.RaiseCanExecuteChanged();
                this.EditAssignmentCommand.RaiseCanExecuteChanged();
                this.DeleteAssignmentCommand.RaiseCanExecuteChanged();
                this.AddUpdateAssignmentDataCommand.RaiseCanExecuteChanged();

                // Subscribes to the new buffer so that typing into its name or expression
                // re-evaluates the confirm command through Item_PropertyChanged.
                if (this.CurrentAssignment != null)
                {
                    // The local captures this particular item, so the cleanup action unsubscribes
                    // from the same object even after CurrentAssignment has moved on.
                    var assignment = this.CurrentAssignment;
                    this.AutoCleanupAction(
                        () => assignment.PropertyChanged += this.Item_PropertyChanged,
                        () => assignment.PropertyChanged -= this.Item_PropertyChanged);
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is in Add - Mode.
        /// </summary>
        public bool IsAddMode => this.IsCurrentAssignmentAvailable && this.OriginalAssignment == null;

        /// <summary>
        ///     Gets a value indicating whether this instance is in Edit-Mode.
        /// </summary>
        public bool IsEditMode => this.IsCurrentAssignmentAvailable && this.OriginalAssignment != null;

        /// <summary>
        ///     Gets a value indicating whether the CurrentAssignement is available, which is true, iff in Add and Edit mode.
        /// </summary>
        public bool IsCurrentAssignmentAvailable => this.CurrentAssignment != null;

        /// <summary>
        ///     Gets or sets the edited assignment.
        /// </summary>
        /// <value>
        ///     The edited assignment.
        /// </value>
        public PropertyViewItem OriginalAssignment
        {
            get => this._editedAssignment;
            set
            {
                // Skipping equal values avoids raising notifications for IsAddMode and IsEditMode
                // when nothing changed.
                if (Equals(this._editedAssignment, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.IsAddMode));
                this.OnPropertyChanging(nameof(this.IsEditMode));
                this.OnPropertyChanging(nameof(this.OriginalAssignment));

                // Together with CurrentAssignment this decides the mode: a buffer with an original
                // means edit, a buffer without one means add.
                this._editedAssignment = value;

                this.OnPropertyChanged(nameof(this.IsAddMode));
                this.OnPropertyChanged(nameof(this.IsEditMode));
                this.OnPropertyChanged(nameof(this.OriginalAssignment));
            }
        }

        /// <summary>
        ///     Updates the node.
        /// </summary>
        protected override void UpdateNode()
        {
            // Rebuilds the node from scratch so that deletions and edits both show up: with items
            // a=1 and b=2 where a was deleted, the node ends up holding only b=2, in collection
            // order.
            this.SourceNode.RemoveAllAssignments();

            foreach (var assignment in this.Assignments)
            {
                this.SourceNode.AddAssignmentVariable(assignment.Name, assignment.ExpressionValue);
            }
        }

        /// <summary>
        ///     Initializes the node editor view model.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            // Assignments is rebuilt each time this runs, replacing any earlier collection.
            this.InitializeAssignmentBindable();
        }

        /// <summary>
        ///     Configures the commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            // The base configuration runs first so that the CancelButtonCommand set below replaces
            // whatever the base assigned.
            base.ConfigureCommands();

            // Can-execute checks are lambdas that are evaluated again whenever
            // RaiseCanExecuteChanged is called.
            this.AddUpdateAssignmentDataCommand = new DelegateCommand(this.AddUpdate, () => this.IsAddOrEditButtonExecutable());
            this.AddButtonCommand = new DelegateCommand(this.Add, () => this.IsAddButtonExecutable());
            this.EditAssignmentCommand = new DelegateCommand<PropertyViewItem>(this.Edit, p => this.IsEditAssignmentExecutable(p));
            this.DeleteAssignmentCommand = new DelegateCommand<PropertyViewItem>(this.Delete, p => this.IsDeleteAssignmentExecutable(p));

            this.CancelButtonCommand = new DelegateCommand(this.Cancel);
        }

        /// <summary>
        ///     Initializes the assignment bindable.
        /// </summary>
        private void InitializeAssignmentBindable()
        {
            this.Assignments = new ObservableCollection<PropertyViewItem>();

            // The copy is skipped when the node's assignment list is null or empty, which leaves
            // an empty collection.
            if (this.SourceNode.Assignments.IsNullOrEmpty() == false)
            {
                foreach (var assignment in this.SourceNode.Assignments)
                {
                    // The middle constructor argument is passed as null for every loaded item,
                    // matching how Add creates its blank buffer.
                    var propertyViewItem = new PropertyViewItem(
                        Convert.ToString(assignment.Name),
                        null,
                        Convert.ToString(assignment.Value));

                    this.Assignments.Add(propertyViewItem);
                }
            }

            // The subscription is attached only after loading, so filling the collection from the
            // node does not mark the editor dirty.
            this.AutoCleanupAction(
                () => this.Assignments.CollectionChanged += this.AssignmentVariables_CollectionChanged,
                () => this.Assignments.CollectionChanged -= this.AssignmentVariables_CollectionChanged);
        }

        private void AssignmentVariables_CollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            // Any add or remove in the list counts as an unsaved change.
            this.MarkDirty();
        }

        private void AddUpdate()
        {
            // In edit mode the clone's values are copied onto the list item in place; that raises
            // no CollectionChanged, so dirtiness is marked here explicitly.
            if (this.IsEditMode)
            {
                this.OriginalAssignment.UpdateFrom(this.CurrentAssignment);

                this.MarkDirty();
            }
            else if (this.IsAddMode)
            {
                // Appending raises CollectionChanged, which marks the editor dirty through the
                // collection handler.
                this.Assignments.Add(this.CurrentAssignment);
            }
            else
            {
                // With no buffer open, the same button commits the editor's changes.
                this.CommitChanges();
            }

            // Clearing the buffer returns to list mode and re-enables add, edit and delete.
            this.CurrentAssignment = null;
            this.OriginalAssignment = null;
        }

        private bool IsAddOrEditButtonExecutable()
        {
            // With no buffer open, commit is allowed only when at least one assignment exists, so
            // an empty list disables it.
            if (this.IsCurrentAssignmentAvailable == false)
            {
                return this.Assignments.Any();
            }

            // An open buffer needs both fields non-blank: name "x" with expression " " returns
            // false.
            return !string.IsNullOrWhiteSpace(this.CurrentAssignment.ExpressionValue)
                && !string.IsNullOrWhiteSpace(this.CurrentAssignment.Name);
        }

        private void Add()
        {
            // A blank buffer with no original puts the editor in add mode.
            this.CurrentAssignment = new PropertyViewItem(null, null, null);
            this.OriginalAssignment = null;
        }

        private bool IsAddButtonExecutable()
        {
            // Add is only offered while no buffer is open, so at most one add or edit can run at a
            // time.
            return this.IsCurrentAssignmentAvailable == false;
        }

        /// <summary>
        /// Edit follows the same single-buffer rule as Add.
        /// </summary>
        private bool IsEditAssignmentExecutable(PropertyViewItem obj)
        {
            return this.IsCurrentAssignmentAvailable == false;
        }

        private void Edit(PropertyViewItem selectedViewItem)
        {
            // Edits go to a clone, so Cancel leaves the list item untouched; OriginalAssignment
            // records where AddUpdate should copy the result.
            this.CurrentAssignment = (PropertyViewItem)selectedViewItem.Clone();
            this.OriginalAssignment = selectedViewItem;
        }

        /// <summary>
        /// Delete follows the same single-buffer rule, so the list cannot change while a buffer
        /// refers to one of its items.
        /// </summary>
        private bool IsDeleteAssignmentExecutable(PropertyViewItem obj)
        {
            return this.IsCurrentAssignmentAvailable == false;
        }

        private void Delete(PropertyViewItem selectedViewItem)
        {
            // Removing an item that is not in the list leaves the collection unchanged and raises
            // no dirty mark.
            this.Assignments.Remove(selectedViewItem);
        }

        private void Cancel()
        {
            // Cancel works in two steps: the first closes an open buffer without touching the
            // list, and only with no buffer does it discard the editor's changes.
            if (this.IsCurrentAssignmentAvailable)
            {
                this.CurrentAssignment = null;
                this.OriginalAssignment = null;

                return;
            }

            this.DiscardChanges();
        }

        /// <summary>
        /// Fires for the subscribed buffer's property changes.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Marks the editor dirty as soon as the buffer is typed into, before AddUpdate applies
            // it.
            this.MarkDirty();
            // Re-evaluates the non-blank name and expression check so the confirm button tracks
            // the user's input.
            this.AddUpdateAssignmentDataCommand.RaiseCanExecuteChanged();
        }
    }
}
