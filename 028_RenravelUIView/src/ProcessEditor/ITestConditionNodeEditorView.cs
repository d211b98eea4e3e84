using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the TestConditionNodeEditorViewModel view model.
    /// </summary>
    public interface ITestConditionNodeEditorView : IView
    {
    }
}
