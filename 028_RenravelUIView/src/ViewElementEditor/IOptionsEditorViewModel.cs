/*
 * Declares the contract for the options part of a view element editor. It holds the element's
 * display name, several flags, a default and a hover icon, and three lists: script resources, UI
 * actions and translation keys. Each list has an add command and a delete command, and UI actions
 * also have an edit command.
 */
using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IOptionsEditorViewModel : IViewElementEditorComponentViewModel
    {
        /// <summary>
        /// The add commands take no argument, while the edit and delete commands take the item they
        /// act on.
        /// </summary>
        DelegateCommand AddLanguageKeyCommand { get; }
        DelegateCommand AddScriptCommand { get; }
        DelegateCommand AddUiActionCommand { get; }
        DelegateCommand<ViewElementUiActionDefinition> EditUiActionCommand { get; }
        DelegateCommand<TranslationKey> DeleteLanguageKeyCommand { get; }
        DelegateCommand<ViewElementResourceReference> DeleteScriptCommand { get; }
        DelegateCommand<ViewElementUiActionDefinition> DeleteUiActionCommand { get; }
        string DisplayName { get; set; }
        bool IsAutoReferenced { get; set; }
        bool IsBuiltInElement { get; set; }
        bool IsIgnoredOnPreview { get; set; }
        bool IsIgnoredPreviewAllowed { get; set; }
        bool IsSystemElement { get; set; }
        BitmapImage DefaultIcon { get; set; }
        BitmapImage HoverIcon { get; set; }
        /// <summary>
        /// These collections are get-only, so callers change their contents but cannot swap the
        /// instance that views are bound to.
        /// </summary>
        ObservableCollection<ViewElementResourceReference> ScriptResources { get; }
        ObservableCollection<ViewElementUiActionDefinition> UiActions { get; }
        ObservableCollection<TranslationKey> TranslationKeys { get; }

        /// <summary>
        /// IWebConfigParameterEditorViewModel holds an options editor in SourceEditor, which gives
        /// that editor a way to reach this method.
        /// </summary>
        void RaiseChangeDetectedEventForWebConfigEditor();
    }
}
