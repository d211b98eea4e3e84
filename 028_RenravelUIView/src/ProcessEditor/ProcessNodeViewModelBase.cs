/*
 * Base view model for editing one process node. Assigning SourceNode stores the node and runs
 * PerformInitialize, and Initialize copies the node's Description before letting the subclass load
 * its own fields through InitializeNodeEditorViewModel. Edits go through MarkDirty, which tells
 * the attached ChangeMonitor about a change at most once. On commit the description is written
 * back, the subclass writes its fields in UpdateNode, and the node raises its text-changed
 * notification. Helpers turn BooleanExpression lists into BooleanConditionData and back, building
 * the reverse direction against the current DiagramContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.VariableDefinition;
using Renravel.UI.Common;

namespace Renravel.UI.View.ProcessEditor
{
    public abstract class ProcessNodeViewModelBase : DataEditorViewModel, IProcessNodeViewModel
    {
        string _mnDescription;
        /// <summary>
        /// Set to true after the first report, and nothing here clears it, so MarkDirty reports
        /// once per instance.
        /// </summary>
        bool _markedDirty;
        IProcessNode _mnSourceNode;
        ChangeMonitor _mnChangeMonitor;

        #region Methods

        protected abstract void UpdateNode();

        protected abstract void InitializeNodeEditorViewModel();

        #endregion

        #region Properties
        /// <summary>
        /// DiagramContext is null until SourceNode is set, so reading this before then throws.
        /// </summary>
        public override IOperatingContext OperatingContext => DiagramContext.OperatingContext;

        public string Description
        {
            get => _mnDescription;
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case still
                // counts as a change and marks the node dirty.
                if (String.Equals(_mnDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(Description));

                _mnDescription = value;
                OnPropertyChanged(nameof(Description));
                MarkDirty();
            }
        }

        public IVariableDefinitionCollection AvailableVariables => SourceNode?.DiagramContextVariableDefinitions;

        public ChangeMonitor ChangeMonitor
        {
            get => _mnChangeMonitor;
            set
            {
                if (Equals(_mnChangeMonitor, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ChangeMonitor));

                _mnChangeMonitor = value;
                OnPropertyChanged(nameof(ChangeMonitor));
            }
        }

        public IProcessNode SourceNode
        {
            get => _mnSourceNode;
            set
            {
                if (Equals(_mnSourceNode, value))
                {
                    return;
                }

                // Changing notifications for all dependent properties come before the field is
                // replaced. ProcessOwner, ProcessOwnerModelType and SourceNode report changed
                // before PerformInitialize runs. DiagramContext, OperatingContext and
                // AvailableVariables report changed only after it.
                OnPropertyChanging(nameof(AvailableVariables));
                OnPropertyChanging(nameof(DiagramContext));
                OnPropertyChanging(nameof(OperatingContext));
                OnPropertyChanging(nameof(ProcessOwner));
                OnPropertyChanging(nameof(ProcessOwnerModelType));
                OnPropertyChanging(nameof(SourceNode));

                _mnSourceNode = value;

                OnPropertyChanged(nameof(ProcessOwner));
                OnPropertyChanged(nameof(ProcessOwnerModelType));
                OnPropertyChanged(nameof(SourceNode));

                PerformInitialize();

                OnPropertyChanged(nameof(DiagramContext));
                OnPropertyChanged(nameof(OperatingContext));
                OnPropertyChanged(nameof(AvailableVariables));
            }
        }

        public IProcessDiagramContext DiagramContext => SourceNode?.DiagramContext;

        /// <summary>
        /// Only SourceNode is null-checked here, so this throws while SourceNode or its
        /// DiagramContext is null.
        /// </summary>
        public IPropertiesProviderModelDefinition ProcessOwner => DiagramContext.ProcessDefinition.Owner;

        public ModelType ProcessOwnerModelType => ProcessOwner.ModelType;
        #endregion

        #region Constructors
        public ProcessNodeViewModelBase(IView view) : base(view, false)
        {
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Sealed, so subclasses take part only through UpdateNode. The text-changed event is
        /// raised last, so listeners see both the description and the subclass's updates.
        /// </summary>
        protected sealed override void PerformCommitChanges()
        {
            SourceNode.Description = Description;

            UpdateNode();

            SourceNode.RaiseNodeTextChanged();
        }

        /// <summary>
        /// Sealed, so subclasses hook in through InitializeNodeEditorViewModel, which runs after
        /// Description has been loaded from the node.
        /// </summary>
        protected sealed override void Initialize()
        {
            base.Initialize();

            Description = SourceNode.Description;  

            InitializeNodeEditorViewModel();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no ChangeMonitor is attached or a change has already been reported.
        /// </summary>
        protected void MarkDirty()
        {
            if (ChangeMonitor == null || _markedDirty)
            {
                return;
            }

            ChangeMonitor.RaiseChangeDetectedEvent();
            _markedDirty = true;
        }

        protected BooleanConditionData CreateBooleanConditionData(BooleanExpression booleanExpression)
        {
            return new BooleanConditionData(booleanExpression);
        }

        /// <summary>
        /// The input is read once through ToList. Empty input gives an empty list, not null, and
        /// three expressions give three data items in the same order.
        /// </summary>
        protected IEnumerable<BooleanConditionData> RetrieveUpdatedBooleanConditionData(IEnumerable<BooleanExpression> expressions)
        {
            var data = new List<BooleanConditionData>();

            var expressionList = expressions.ToList();

            if (!expressionList.IsNullOrEmpty())
            {
                foreach (var expression in expressionList)
                {
                    data.Add(CreateBooleanConditionData(expression));
                }
            }

            return data;
        }

        protected IEnumerable<BooleanExpression> RetrieveUpdatedBooleanExpressions(IEnumerable<BooleanConditionData> conditions)
        {
            var expressions = new List<BooleanExpression>();

            var conditionList = conditions.ToList();

            if (!conditionList.IsNullOrEmpty())
            {
                foreach (var conditionData in conditionList)
                {
                    // Each expression is built against the current DiagramContext, so SourceNode
                    // must already be set.
                    var expression = BooleanExpression.Create(conditionData, DiagramContext);

                    expressions.Add(expression);
                }
            }

            return expressions;
        }

        #endregion

    }
}
