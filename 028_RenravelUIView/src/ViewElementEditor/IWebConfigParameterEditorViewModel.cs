/*
 * Declares a data editor for a view element's web config entries. It keeps two lists, parameters
 * and MIME maps, and each has add, edit and delete commands, an open flag, and New... fields for
 * the entry being entered. The InAddParameterMode and InAddMapMode flags are get-only, so
 * implementations work them out.
 */
using System.Collections.ObjectModel;
using Prism.Commands;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;
using Renravel.Common.Configuration;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IWebConfigParameterEditorViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// The add commands take no argument, while the edit and delete commands take the entry
        /// they act on.
        /// </summary>
        DelegateCommand AddParameterCommand { get; }
        DelegateCommand<EnvironmentWebConfigParameter> EditParameterCommand { get; }
        DelegateCommand<EnvironmentWebConfigParameter> DeleteParameterCommand { get; }
        DelegateCommand AddMapCommand { get; }
        DelegateCommand<EnvironmentWebConfigMimeMap> EditMapCommand { get; }
        DelegateCommand<EnvironmentWebConfigMimeMap> DeleteMapCommand { get; }
        IViewElementDefinition ViewElementDefinition { get; set; }
        ObservableCollection<EnvironmentWebConfigParameter> Parameters { get; set; }
        ObservableCollection<EnvironmentWebConfigMimeMap> MimeMaps { get; set; }
        bool IsParameterListOpen { get; set; }
        bool IsMapListOpen { get; set; }
        /// <summary>
        /// Name and required flag for the parameter being entered, which AddParameterCommand has
        /// access to without an argument.
        /// </summary>
        string NewParameterName { get; set; }
        bool NewIsParameterValueRequired { get; set; }
        bool InAddParameterMode { get; }
        /// <summary>
        /// File extension and MIME type for the map being entered, paired the same way with
        /// AddMapCommand.
        /// </summary>
        string NewFileExtension { get; set; }
        string NewMimeType { get; set; }
        bool InAddMapMode { get; }
        /// <summary>
        /// Links this editor to an options editor, which exposes
        /// RaiseChangeDetectedEventForWebConfigEditor.
        /// </summary>
        IOptionsEditorViewModel SourceEditor { get; set; }
    }
}
