namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using MiriRa.Process;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="DecisionNodeEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IDecisionNodeEditorViewModel : IProcessNodeViewModel
    {
        BooleanConditionData CurrentCondition { get; set; }
        bool CanShowLoopOperators { get; }
    }
}
