using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExceptionPresenter
{
    /// <summary>
    /// The view of the ExceptionViewModel view model.
    /// </summary>
    public interface IExceptionView : IView
    {
    }
}
