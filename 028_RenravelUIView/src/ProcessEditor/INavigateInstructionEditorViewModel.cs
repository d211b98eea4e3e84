/*
 * Declares the navigate instruction editor, with a view definition picked from a list, an
 * instruction label, expression text for UI parameters, locale and theme, and Show flags for the
 * view, instruction, UI parameter, language and theme choosers.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using MiriRa;
    using MiriRa.Localization;
    using MiriRa.Project;
    using MiriRa.View;

    /// <summary>
    /// Defines the view model for the navigate instruction editor
    /// </summary>
    public interface INavigateInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        bool ShowViewChooser { get; }
        string InstructionLabel { get; set; }
        bool ShowInstructionChooser { get; }
        string UiParametersExpressionText { get; set; }
        bool ShowUiParametersOption { get; }
        bool ShowLanguageChooser { get; }
        bool ShowThemeChooser { get; }
        /// <summary>
        /// AvailableThemes and AvailableLocales can only be enumerated as strings, while the chosen
        /// locale and theme are held as expression text.
        /// </summary>
        IEnumerable<string> AvailableThemes { get; }
        IEnumerable<string> AvailableLocales { get; }
        string SelectedLocaleExpressionText { get; set; }
        string SelectedThemeExpressionText { get; set; }
        ObservableCollection<IViewDefinition> AvailableViewDefinitions { get; }
        IViewDefinition SelectedViewDefinition { get; set; }
    }
}
