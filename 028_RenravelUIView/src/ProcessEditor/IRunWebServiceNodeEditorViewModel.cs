namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Defines the view model for the run web service editor
    /// </summary>
    public interface IRunWebServiceNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the underlying service allows this process to run as service
        /// </summary>
        bool AllowRunAsEvent { get; }
    }
}
