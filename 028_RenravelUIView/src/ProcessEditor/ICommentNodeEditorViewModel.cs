namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.UserInterface;

    /// <summary>
    /// Defines the view model for the comment node editor
    /// </summary>
    public interface ICommentNodeEditorViewModel: IProcessNodeViewModel
    {
        /// <summary>
        /// Gets or sets the comment
        /// </summary>
        string Comment { get; set; }
    }
}
