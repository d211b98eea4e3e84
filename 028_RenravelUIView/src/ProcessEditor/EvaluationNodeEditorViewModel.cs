/*
 * Edits an evaluation node by copying its target variable, description and expression text into
 * bindable properties, then writing them back when the edit is accepted.
 * InitializeNodeEditorViewModel loads the values before subscribing to change notifications, so
 * loading alone neither marks the editor dirty nor requeries the OK command. Later edits to the
 * three fields do both, and CanExecuteOkCommand gates acceptance.
 */
using System;
using System.ComponentModel;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Process;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
    public class EvaluationNodeEditorViewModel : ProcessNodeViewModelBase, IEvaluationNodeEditorViewModel
    {
        /// <summary>
        /// The source node that is being edited.
        /// </summary>
        public new EvaluationNode SourceNode
        {
            get { return (EvaluationNode)base.SourceNode; }
            set
            {
                OnPropertyChanging(nameof(SourceNode));
                if (Equals(SourceNode, value)) return;
                base.SourceNode = value;
                OnPropertyChanged(nameof(SourceNode));
            }
        }

        private string _formattedExpression;
        /// <summary>
        /// The node's ExpressionStatement Formatted as a String for editing by the user.
        /// </summary>
        public string FormattedExpression
        {
            get { return _formattedExpression; }
            set
            {
                if (string.Equals(_formattedExpression, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(FormattedExpression));
                _formattedExpression = value;
                OnPropertyChanged(nameof(FormattedExpression));
            }
        }

        private string _variable;
        /// <summary>
        /// The target variable of the Evaluation node.
        /// </summary>
        public string Variable
        {
            get { return _variable; }
            set
            {
                if (string.Equals(_variable, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(Variable));
                _variable = value;
                OnPropertyChanged(nameof(Variable));
            }
        }

        public EvaluationNodeEditorViewModel(IEvaluationNodeEditorView view) : base(view)
        {
        }

        protected override void InitializeNodeEditorViewModel()
        {
            Title = "Evaluation";
            // A null target variable yields null or an empty string here, either of which
            // CanExecuteOkCommand rejects.
            Variable = Convert.ToString(SourceNode.TargetVariable);
            Description = SourceNode.Description;
            // A null expression on the node leaves FormattedExpression at its current value
            // instead of overwriting it.
            if (SourceNode.FormattedExpression != null)
                FormattedExpression = SourceNode.FormattedExpression;
            // Subscribing last keeps the assignments above from marking the editor dirty; the
            // paired removal detaches the handler on cleanup.
            AutoCleanupAction(() => PropertyChanged += PropertyChangedHandler, () => PropertyChanged -= PropertyChangedHandler);
        }

        protected override void UpdateNode()
        {
            // The variable is stored by name through the node rather than assigned directly.
            SourceNode.RegisterTargetVariableFromName(Variable);
            SourceNode.Description = Description;

            SourceNode.FormattedExpression = FormattedExpression;
        }


        protected override bool CanExecuteOkCommand()
        {
            // Whitespace-only text counts as empty, so a Variable of "  " keeps OK disabled.
            if (string.IsNullOrWhiteSpace(FormattedExpression) || string.IsNullOrWhiteSpace(Variable))
            {
                return false;
            }
            return true;
        }

        private void PropertyChangedHandler(object o, PropertyChangedEventArgs s)
        {
            // Only these three properties affect OK availability and unsaved state.
            if (s.WasRaisedForProperty(nameof(FormattedExpression), nameof(Variable), nameof(Description)))
            {
                OkButtonCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }
        }
    }
}
