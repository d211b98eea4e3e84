namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// View base for XAML roots that name their own view type and view-model interface (x:TypeArguments).
    /// </summary>
    public class ViewUserControlBase<TView, TViewModel> : ViewUserControlBase
        where TView : ViewUserControlBase<TView, TViewModel>
        where TViewModel : IViewModel
    {
    }
}
