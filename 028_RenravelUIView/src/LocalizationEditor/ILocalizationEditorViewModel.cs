namespace Renravel.UI.View.LocalizationEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the localization editor view.
    /// </summary>
    public interface ILocalizationEditorViewModel : IEditorViewModel, IAcceptsParameters<LocalizationEditorNavigationParameters>
    {
        /// <summary>
        /// Gets or sets the delete command
        /// </summary>
        DelegateCommand<LocaleEntryViewItem> DeleteEntryCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to translate all of the entries in the grid
        /// </summary>
        DelegateCommand TranslateAllCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the translate all button is visible.
        /// </summary>
        bool IsTranslateAllButtonVisible { get; set; }

        /// <summary>
        /// Gets or sets the currently selected item
        /// </summary>
        LocaleEntryViewItem SelectedItem { get; set; }
    }
}
