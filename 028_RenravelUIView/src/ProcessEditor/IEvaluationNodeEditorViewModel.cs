namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Defines the view model for the evaluation node editor
    /// </summary>
    public interface IEvaluationNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets or sets the expression
        /// </summary>
        string FormattedExpression { get; set; }

        /// <summary>
        /// Gets or sets the variable
        /// </summary>
        string Variable { get; set; }
    }
}
