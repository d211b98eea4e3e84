namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.UserInterface;

    /// <summary>
    /// Defines the view model for the execute process editor
    /// </summary>
    public interface IExecuteProcessNodeEditorViewModel: IProcessNodeViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the execute node is a entity process
        /// </summary>
        bool IsEntityProcess { get; }
    }
}
