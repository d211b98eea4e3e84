namespace Renravel.Infrastructure.Navigation
{
    /// <summary>
    /// Marks a view model that is navigated to with parameters of type <typeparamref name="TNavigationParameters"/>.
    /// NavigationService writes the parameters' public properties into the navigation URI's query, and the view model
    /// reads them back from NavigationContext.Parameters through the parameters type's constructor.
    /// </summary>
    public interface IAcceptsParameters<TNavigationParameters>
    {
    }
}
