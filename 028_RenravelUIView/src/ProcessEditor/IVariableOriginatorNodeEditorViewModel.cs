namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Provides the interface for the Variable Originator Node editor
    /// </summary>
    public interface IVariableOriginatorNodeEditorViewModel
    {
        /// <summary>
        /// Gets or sets the name of the target variable
        /// </summary>
        string TargetVariable { get; set; }
    }
}
