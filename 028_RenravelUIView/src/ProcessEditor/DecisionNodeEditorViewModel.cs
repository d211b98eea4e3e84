/*
 * Edits a decision node's boolean condition. On initialization the node's expression is wrapped in
 * an editable BooleanConditionData. Each change to that wrapper marks the editor dirty and
 * rechecks whether OK is allowed. Only UpdateNode writes a rebuilt expression back to the node.
 */
using System;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
    public class DecisionNodeEditorViewModel : ProcessNodeViewModelBase, IDecisionNodeEditorViewModel
    {
        #region Properties       

        /// <summary>
        /// Returns the condition that is being modified in the editor.
        /// </summary>
        public BooleanConditionData CurrentCondition
        {
            get { return _condition; }
            set
            {
                // Returns before raising any change events, so assigning the same condition again
                // raises no notification.
                if (Equals(_condition, value)) return;
                OnPropertyChanging("CurrentCondition");
                _condition = value;
                OnPropertyChanged("CurrentCondition");
            }
        }
        private BooleanConditionData _condition;

        /// <summary>
        /// Gets or sets the source node being edited.
        /// </summary>
        public new DecisionNode SourceNode
        {
            get { return (DecisionNode)base.SourceNode; }
            set
            {
                // CanShowLoopOperators is derived from SourceNode, so its changing and changed
                // notifications surround the node change together with SourceNode's own.
                OnPropertyChanging("CanShowLoopOperators");
                OnPropertyChanging("SourceNode");
                if (Equals(SourceNode, value)) return;
                base.SourceNode = value;
                OnPropertyChanged("CanShowLoopOperators");
                OnPropertyChanged("SourceNode");
            }
        }

        /// <summary>
        /// Loop operators are only shown for nodes that have a parent.
        /// </summary>
        public bool CanShowLoopOperators
        {
            // Computed from the current node on each read rather than stored; a node without a
            // parent gives false.
            get { return SourceNode.Parent != null; }
        }
       
        #endregion

        #region Constructor

        public DecisionNodeEditorViewModel(IDecisionNodeEditorView view)
            : base(view)
        {
          
        }
        #endregion

        #region Method overrides

        protected override void InitializeNodeEditorViewModel()
        { 
            var expression = SourceNode.BooleanExpression;
            // Editing works on this wrapper, so the node's expression stays untouched until
            // UpdateNode runs.
            CurrentCondition = new BooleanConditionData(expression);
            // Hands the base class the subscribe action together with its matching unsubscribe, so
            // the handler can be detached during cleanup.
            AutoCleanupAction(() => CurrentCondition.PropertyChanged+= ConditionOnPropertyChanged, () => CurrentCondition.PropertyChanged -= ConditionOnPropertyChanged);
        }
        protected override bool CanExecuteOkCommand()
        {
            // The OK command is enabled only while the edited condition forms a valid expression.
            return CurrentCondition.IsValidExpression();
        }
        protected override void UpdateNode()
        {
            // Builds a new expression from the edited condition and the diagram context, then
            // replaces the node's expression with it.
            SourceNode.BooleanExpression = BooleanExpression.Create(CurrentCondition, DiagramContext);
        }
        #endregion
        /// <summary>
        /// Executed when the condition changes.
        /// </summary>
        void ConditionOnPropertyChanged(object o, EventArgs s)
        {
            MarkDirty();
            // Makes the OK button query CanExecuteOkCommand again, so its enabled state follows
            // the condition's validity.
            OkButtonCommand.RaiseCanExecuteChanged();
        }
    }
}
