namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Common.Utility;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the test decision node editor
    /// </summary>
    public interface ITestDecisionNodeEditorViewModel : IProcessNodeViewModel
    {
        IVariableDefinition TestConditionVariable { get; set; }
        ObservableCollection<IVariableDefinition> TestConditionVariables { get; }
    }
}
