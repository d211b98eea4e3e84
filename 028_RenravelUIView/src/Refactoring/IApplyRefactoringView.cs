using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Refactoring
{
    /// <summary>
    /// The view of the ApplyRefactoringViewModel view model.
    /// </summary>
    public interface IApplyRefactoringView : IView
    {
    }
}
