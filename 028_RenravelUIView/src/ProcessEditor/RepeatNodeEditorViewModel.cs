/*
 * Edits a RepeatNode either as a for-each loop, with an enumeration source expression and an
 * iterator variable name, or as a while loop, with a boolean condition.
 * InitializeNodeEditorViewModel copies the node into the editor properties and only then attaches
 * handlers that mark the editor dirty and refresh the OK command. Because of that order, the
 * initial assignments do not count as edits. UpdateNode writes the editor state back to the node
 * and clears the fields of the loop kind that was not chosen. Switching IsForEachLoop resets the
 * inputs of the other mode.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using MiriRa.Process;
using JetBrains.Annotations;

namespace Renravel.UI.View.ProcessEditor
{
    [PublicAPI]
    public class RepeatNodeEditorViewModel : ProcessNodeViewModelBase, IRepeatNodeEditorViewModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RepeatNodeEditorViewModel([NotNull] IRepeatNodeEditorView view) : base(view)
        {
            Title = "Repeat";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateNode()
        {
            if (IsForEachLoop)
            {
                SourceNode.LoopType = LoopType.ForEach;
                // The editor holds the source as text, and the diagram context parses it into an
                // expression here.
                SourceNode.EnumerationSource = DiagramContext.ParseExpression(ForLoopEnumerationSource);
                SourceNode.RegisterTargetVariableFromName(ForLoopIteratorVariable);
                // Only the for-each data stays on the node, so the while condition is cleared.
                SourceNode.WhileCondition = null;
            }
            else
            {
                SourceNode.LoopType = LoopType.While;
                // The condition data is turned into a BooleanExpression in the diagram context,
                // while the for-each fields and the target variable are dropped.
                SourceNode.WhileCondition = BooleanExpression.Create(WhileCondition, DiagramContext);
                SourceNode.EnumerationSource = null;
                SourceNode.UnregisterTargetVariable();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeNodeEditorViewModel()
        {
            if (SourceNode.LoopType == LoopType.ForEach)
            {
                // A for-each node still gets an empty condition object, because the subscription
                // below and CanExecuteOkCommand dereference WhileCondition, and the user may
                // switch to while mode.
                WhileCondition = new BooleanConditionData();
                IsForEachLoop = true;
                ForLoopEnumerationSource = Convert.ToString(SourceNode.EnumerationSource);
                ForLoopIteratorVariable = Convert.ToString(SourceNode.TargetVariable);
            }
            else
            {
                IsForEachLoop = false;
                var booleanExpression = SourceNode.WhileCondition;
                WhileCondition = new BooleanConditionData(booleanExpression);
            }
            
            // Each call passes a subscribe action together with its matching unsubscribe action.
            AutoCleanupAction(() => PropertyChanged += OnThisPropertyChanged, () => PropertyChanged -= OnThisPropertyChanged);
            // The handler is attached to the instance assigned above. An object later assigned
            // through the WhileCondition setter is not subscribed by this call.
            AutoCleanupAction(() => WhileCondition.PropertyChanged += OnWhileConditionChanged, () => WhileCondition.PropertyChanged -= OnWhileConditionChanged);

            void OnThisPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
            {
                // Only these four properties count as edits. For example, toggling
                // IsWhileLoopCollapsed or replacing the WhileCondition reference does not mark the
                // editor dirty.
                if (eventArgs.WasRaisedForProperty(
                        nameof(ForLoopEnumerationSource), 
                        nameof(ForLoopIteratorVariable), 
                        nameof(IsForEachLoop), 
                        nameof(Description)
                    ))
                {
                    OkButtonCommand.RaiseCanExecuteChanged();
                    MarkDirty();
                }
            }

            void OnWhileConditionChanged(object sender, PropertyChangedEventArgs eventArgs)
            {
                // Condition edits count only in while mode. When the IsForEachLoop setter resets
                // the condition fields, isForEachLoop is already true, so those resets are ignored
                // here.
                if (!IsForEachLoop)
                {
                    MarkDirty();
                    OkButtonCommand.RaiseCanExecuteChanged();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CanExecuteOkCommand()
        {
            // In for-each mode, both texts must contain a non-whitespace character. For example,
            // the source "items" with the iterator " " gives false. In while mode, the condition
            // data decides.
            return IsForEachLoop ? !string.IsNullOrWhiteSpace(ForLoopEnumerationSource) && !string.IsNullOrWhiteSpace(ForLoopIteratorVariable) : WhileCondition.IsValidExpression();
        }

        public new RepeatNode SourceNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (RepeatNode) base.SourceNode;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                OnPropertyChanging(nameof(SourceNode));
                if (Equals(SourceNode, value))
                {
                    return;
                }
                base.SourceNode = value;
                OnPropertyChanged(nameof(SourceNode));
            }
        }

        public bool IsForEachLoop
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isForEachLoop;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The early return makes the resets below run only on a real change of mode.
                if (isForEachLoop == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsForEachLoop));
                isForEachLoop = value;
                OnPropertyChanged(nameof(IsForEachLoop));

                // Also adjust state of BooleanConditionData if isForEachLoop == true
                if (IsForEachLoop)
                {
                    // The reset runs after OnPropertyChanged, so listeners see the new mode before
                    // the condition is cleared. IsNotEqualTo is the operator the cleared condition
                    // is left with.
                    WhileCondition.LeftHandSideExpression = null;
                    WhileCondition.RightHandSideExpression = null;
                    WhileCondition.OperatorType = BooleanOperatorType.IsNotEqualTo;
                }
                else
                {
                    // These setters raise their own change events, which OnThisPropertyChanged
                    // also treats as edits.
                    ForLoopEnumerationSource = null;
                    ForLoopIteratorVariable = null;
                }
            }
        }

        public string ForLoopIteratorVariable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => forLoopIteratorVariable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is ordinal, so "i" versus "I" counts as a change, and so does
                // null versus an empty string.
                if (string.Equals(forLoopIteratorVariable, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging(nameof(ForLoopIteratorVariable));
                forLoopIteratorVariable = value;
                OnPropertyChanged(nameof(ForLoopIteratorVariable));
            }
        }

        public string ForLoopEnumerationSource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => forLoopEnumerationSource;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (string.Equals(forLoopEnumerationSource, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging(nameof(ForLoopEnumerationSource));
                forLoopEnumerationSource = value;
                OnPropertyChanged(nameof(ForLoopEnumerationSource));
            }
        }

        public BooleanConditionData WhileCondition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => whileCondition;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Uses the objects' Equals, so assigning the same instance again raises no
                // notification.
                if (Equals(whileCondition, value))
                {
                    return;
                }
                OnPropertyChanging(nameof(WhileCondition));
                whileCondition = value;
                OnPropertyChanged(nameof(WhileCondition));
            }
        }

        /// <summary>
        /// Only raises change notifications. None of the loop logic in this class reads it.
        /// </summary>
        public bool IsWhileLoopCollapsed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isWhileLoopCollapsed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isWhileLoopCollapsed == value)
                {
                    return;
                }
                OnPropertyChanging(nameof(IsWhileLoopCollapsed));
                isWhileLoopCollapsed = value;
                OnPropertyChanged(nameof(IsWhileLoopCollapsed));
            }
        }

        private bool isForEachLoop;
        private string forLoopIteratorVariable;
        private string forLoopEnumerationSource;
        private BooleanConditionData whileCondition;
        private bool isWhileLoopCollapsed;
    }
}
