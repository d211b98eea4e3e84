using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Validation
{
    /// <summary>
    /// The view of the ValidationViewModel view model.
    /// </summary>
    public interface IValidationView : IView
    {
    }
}
