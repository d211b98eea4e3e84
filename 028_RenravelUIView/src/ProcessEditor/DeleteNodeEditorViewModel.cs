/*
 * Edits the list of entity expressions held by a delete node, in two modes. Outside add mode, the
 * OK command commits the edits if the list has at least one expression, and Cancel discards them.
 * The Add command switches to add mode. In add mode, OK parses EntityExpressionString and appends
 * the result only if it is a non-list entity type not already in the list, while Cancel just
 * leaves add mode. InitializeNodeEditorViewModel copies the node's entities into EntityExpressions
 * before it subscribes to CollectionChanged, so loading does not mark the editor dirty. UpdateNode
 * later writes the list back to the node.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
    public class DeleteNodeEditorViewModel : ProcessNodeViewModelBase, IDeleteNodeEditorViewModel
    {
        private String _EntityExpressionString;
        private System.Collections.ObjectModel.ObservableCollection<IExpression> _EntityExpressions;
        private Boolean _IsAddMode;
        private DelegateCommand _AddButtonCommand;
        private DelegateCommand<IExpression> _RemoveEntityCommand;
        private String _CurrentUserVariableName;

        #region Command Properties

        public DelegateCommand AddButtonCommand
        {
            get => _AddButtonCommand;
            private set
            {
                if (Object.Equals(_AddButtonCommand, value)) return;
                OnPropertyChanging();
                _AddButtonCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IExpression> RemoveEntityCommand
        {
            get => _RemoveEntityCommand;
            private set
            {
                OnPropertyChanging();
                if (Object.Equals(RemoveEntityCommand, value)) return;
                _RemoveEntityCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public bool IsAddMode
        {
            get => _IsAddMode;
            private set
            {
                if (_IsAddMode == value) return;
                OnPropertyChanging();
                _IsAddMode = value;
                OnPropertyChanged();
                // The mode decides both whether Add is enabled and which rule CanExecuteOkCommand
                // applies, so both commands are refreshed.
                AddButtonCommand.RaiseCanExecuteChanged();
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public String EntityExpressionString
        {
            get => _EntityExpressionString;
            set
            {
                if (string.Equals(_EntityExpressionString, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _EntityExpressionString = value;
                OnPropertyChanged();
                // In add mode, OK's enabled state depends on whether this text parses to an
                // acceptable entity expression, so each edit re-evaluates it.
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The collection is created on first read and the same instance is returned afterwards, so
        /// the CollectionChanged subscription made during initialization stays on the list the view
        /// binds to.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IExpression> EntityExpressions => _EntityExpressions ?? (_EntityExpressions = new System.Collections.ObjectModel.ObservableCollection<IExpression>());

        public new DeleteNode SourceNode
        {
            get => (DeleteNode)base.SourceNode;
            set
            {
                OnPropertyChanging();
                if (Object.Equals(SourceNode, value)) return;
                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        public String CurrentUserVariableName
        {
            get => _CurrentUserVariableName;
            private set
            {
                if (string.Equals(_CurrentUserVariableName, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                _CurrentUserVariableName = value;
                OnPropertyChanged();
            }
        }

        #region Public Properties

        /// <summary>
        /// A new collection is built on every read, filtered to available variables whose data type
        /// is an entity.
        /// </summary>
        public IVariableDefinitionCollection AvailableEntities => new VariableDefinitionCollection( AvailableVariables.Where( variable => variable.DataType.IsEntity() ) );

        #endregion

        public DeleteNodeEditorViewModel( IDeleteNodeEditorView view ) : base( view ) { }

        #region Implementation of ViewModelBase

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            AddButtonCommand = new DelegateCommand( ExecuteAddCommand, CanExecuteAddCommand );
            RemoveEntityCommand = new DelegateCommand<IExpression>( ExecuteRemoveCommand );
        }

        #endregion

        #region Overrides

        protected override void UpdateNode()
        {
            // The node's entities are cleared before re-adding, so expressions removed in the
            // editor do not remain and the node ends with the editor's order.
            SourceNode.ClearEntities();
            foreach( var entity in EntityExpressions )
                SourceNode.AddEntity( entity );
        }

        protected override void InitializeNodeEditorViewModel()
        {
            if( SourceNode.EntityExpressions.Any() )
                foreach( var entity in SourceNode.EntityExpressions )
                    EntityExpressions.Add( entity );

            CurrentUserVariableName = SourceNode.CurrentUserVariable.IfNotNull( variable => variable.MemberName );
            // The handler is attached only after the initial copy, so loading existing entities
            // raises no MarkDirty; the detach action is passed alongside as its pair.
            AutoCleanupAction( () => { EntityExpressions.CollectionChanged += EntityExpressionsCollectionChanged; },
                               () => { EntityExpressions.CollectionChanged -= EntityExpressionsCollectionChanged; } );
        }

        protected override void ExecuteCancelCommand()
        {
            // Cancelling in add mode only drops the typed text and returns to list mode; the list
            // and the node stay untouched.
            if( IsAddMode )
            {
                IsAddMode = false;
                EntityExpressionString = null;
                return;
            }
            DiscardChanges();
        }

        /// <summary>
        /// For example, if the list already holds an expression whose string form equals the typed
        /// text, OK is disabled. Text that parses to a list of entities is also rejected, as is
        /// text that fails to parse.
        /// </summary>
        protected override bool CanExecuteOkCommand()
        {
            if( IsAddMode )
            {
                if( !IsNewEntityExpression() )
                    return false;
                var expression = DiagramContext.ParseExpression( EntityExpressionString );
                if( expression == null ||
                    !expression.DataType.IsEntity() ||
                    expression.DataType.IsList() )
                    return false;
                return true;
            }
            // Outside add mode, an empty list keeps OK disabled.
            return EntityExpressions.Any();
        }

        protected override void ExecuteOkCommand()
        {
            if( IsAddMode )
            {
                // The same checks as CanExecuteOkCommand run again here, so a rejected string is
                // never appended even if execution is triggered directly.
                if( !IsNewEntityExpression() )
                    return;
                var expression = DiagramContext.ParseExpression( EntityExpressionString );
                if( expression == null ||
                    !expression.DataType.IsEntity() ||
                    expression.DataType.IsList() )
                    return;
                EntityExpressions.Add( expression );
                EntityExpressionString = null;
                IsAddMode = false;
                OkButtonCommand.RaiseCanExecuteChanged();
            }
            else
            {
                CommitChanges();
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Duplicates are found by comparing each expression's string form with the raw text using
        /// ordinal string equality. As a result, text that differs only in spacing from an existing
        /// entry counts as new.
        /// </summary>
        private Boolean IsNewEntityExpression() => EntityExpressions.All( entity => Convert.ToString( entity ) != EntityExpressionString );

        private Boolean CanExecuteAddCommand() => !IsAddMode;

        private void ExecuteAddCommand()
        {
            IsAddMode = true;
            AddButtonCommand.RaiseCanExecuteChanged();
        }

        private void ExecuteRemoveCommand( IExpression entityExpression )
        {
            // Removing fires CollectionChanged, which marks the editor dirty; OK is refreshed
            // because removing the last entry must disable it.
            EntityExpressions.Remove( entityExpression );
            OkButtonCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Event Handlers

        private void EntityExpressionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            // Every add or remove in the list after initialization flags the editor as having
            // unsaved changes.
            MarkDirty();
        }

        #endregion
    }
}
