/*
 * Edits a test decision process node that refers to one variable whose data type is a test type
 * definition. Candidates are AvailableVariables filtered by that type; the chosen variable is
 * loaded from the node at initialization and written back in UpdateNode. OK is allowed only while
 * the choice is still among AvailableVariables. Changing the choice or the description rechecks OK
 * and marks the editor dirty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Prism.Regions;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Structure for TestDecisionNodeEditorViewModel that holds 
    /// Source Node and Variables defined in the Node.
    /// </summary>
    public class TestDecisionNodeEditorViewModel : ProcessNodeViewModelBase, ITestDecisionNodeEditorViewModel
    {
        private IVariableDefinition _testConditionVariable;

        /// <inheritdoc />
        public new TestDecisionNode SourceNode
        {
            get
            {
                return (TestDecisionNode)base.SourceNode;
            }
            set
            {
                OnPropertyChanging();
                if (Equals(SourceNode, value))
                {
                    return;
                }
                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public IVariableDefinition TestConditionVariable
        {
            get
            {
                return _testConditionVariable;
            }
            set
            {
                // Compared before PropertyChanging, so choosing the same variable again raises
                // neither event.
                if (Equals(TestConditionVariable, value))
                {
                    return;
                }
                OnPropertyChanging();
                _testConditionVariable = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public ObservableCollection<IVariableDefinition> TestConditionVariables
        {
            get
            {
                // Rebuilt on each read from AvailableVariables; variables of any other data type
                // are left out.
                return AvailableVariables.Where(variableDefinition => variableDefinition.DataType is TestTypeDefinition).ToObservable();
            }
        }

        /// <inheritdoc />
        public TestDecisionNodeEditorViewModel(ITestDecisionNodeEditorView view) : base(view)
        {
            Title = "Test Decision";
        }

        /// <inheritdoc />
        protected override bool CanExecuteOkCommand()
        {
            // Contains rejects a loaded variable that is no longer available; a node whose test
            // variable was removed keeps OK disabled until another is chosen.
            return TestConditionVariable != null && AvailableVariables.Contains(TestConditionVariable);
        }

        /// <inheritdoc />
        protected override void InitializeNodeEditorViewModel()
        {
            // Set before the handler is attached, so loading the node's variable does not mark the
            // editor dirty.
            TestConditionVariable = SourceNode.TestConditionVariable;

            AutoCleanupAction(() =>
            {
                PropertyChanged += HandlePropertyChanged;
            }, () =>
            {
                PropertyChanged -= HandlePropertyChanged;
            });
        }

        /// <inheritdoc />
        protected override void UpdateNode()
        {
            SourceNode.TestConditionVariable = TestConditionVariable;
        }

        private void HandlePropertyChanged(object o, PropertyChangedEventArgs s)
        {
            if (!s.WasRaisedForProperty(nameof(TestConditionVariable), 
                nameof(Description)))
            {
                return;
            }
            OkButtonCommand.RaiseCanExecuteChanged();
            MarkDirty();
        }
    }
}
