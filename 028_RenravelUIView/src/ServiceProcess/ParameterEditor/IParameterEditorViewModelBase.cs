namespace Renravel.UI.View.ServiceProcess.ParameterEditor
{
    using System.Collections.ObjectModel;

    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;

    /// <summary>
    /// Base for the rest parameter editors
    /// </summary>
    public interface IParameterEditorViewModelBase : IDataEditorViewModel
    {
        /// <summary>
        /// Gets or sets the available types for the UI
        /// </summary>
        ObservableCollection<ParameterTypeItem> AvailableTypes { get; set; }
    }
}
