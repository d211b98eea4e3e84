using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Registration
{
    /// <summary>
    /// The view of <see cref="IRegistrationViewModel"/>.
    /// </summary>
    public interface IRegistrationView : IView
    {
    }
}
