namespace Renravel.UI.View.ProcessEditor
{
    using System.Collections.ObjectModel;

    using MiriRa.Expression;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the delete node editor
    /// </summary>
    public interface IDeleteNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets or sets the entity expression string
        /// </summary>
        string EntityExpressionString { get; set; }

        /// <summary>
        /// Gets the entity expressions
        /// </summary>
        ObservableCollection<IExpression> EntityExpressions { get; }

        /// <summary>
        /// Gets the remove entity command
        /// </summary>
        DelegateCommand<IExpression> RemoveEntityCommand { get; }
    }
}
