namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using MiriRa.Process;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the decision node editor
    /// </summary>
    public interface IDecisionNodeEditorViewModel : IProcessNodeViewModel
    {
        BooleanConditionData CurrentCondition { get; set; }
        bool CanShowLoopOperators { get; }
    }
}
