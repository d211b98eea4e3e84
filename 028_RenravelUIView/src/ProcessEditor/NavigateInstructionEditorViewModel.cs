/*
 * Edits a page-instruction node through a fixed list of three actions. Each action carries a
 * callback that sets a private flag set, and the flag set drives the Show* visibility properties.
 * InitializeNodeEditorViewModel copies the node's action, instruction, view id and expressions
 * into editor properties. PerformCommitChanges writes them back, turning the expression text into
 * expressions through DiagramContext.ParseExpression. OnInstructionActionChanged blanks the four
 * editor fields so values from one action are not committed under another. The view, locale and
 * theme lists are queried fresh on each read, and the flag setter re-raises notifications for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Localization;
using MiriRa.Project;
using MiriRa.View;

namespace Renravel.UI.View.ProcessEditor
{
    public class NavigateInstructionEditorViewModel : PageInstructionEditorViewModelBase,
                                                      INavigateInstructionEditorViewModel
    {
        /// <summary>
        /// Each bit gates one optional control, so values combine with OR. All is 1|2|4|8 = 15. For
        /// example, SetEnvironment sets LanguageChooser|ThemeChooser = 2|4 = 6: the language and
        /// theme choosers show, while the view chooser and UI-parameter option stay hidden.
        /// </summary>
        [Flags]
        private enum AvailableControls
        {
            None = 0,
            UiParameterOptions = 1 << 0,
            LanguageChooser = 1 << 1,
            ThemeChooser = 1 << 2,
            ViewChooser = 1 << 3,
            All = ViewChooser | LanguageChooser | ThemeChooser | UiParameterOptions
        }

        /// <summary>
        /// Filled lazily on the first read of AvailableActions; after that the same list instance
        /// is returned.
        /// </summary>
        private List<PageInstructionActionDetail> _availableActions;

        /// <summary>
        /// Defaults to None (0), so every Show* flag reads false until an action callback assigns
        /// it.
        /// </summary>
        private AvailableControls _availableControlTypes;

        /// <summary>
        /// Null here means the getter falls back to its default label.
        /// </summary>
        private string _instructionLabel;

        private string _selectedLocaleExpressionText;

        private string _selectedThemeExpressionText;

        private string _uiParametersExpressionText;

        private IViewDefinition _selectedViewDefinition;

        public override List<PageInstructionActionDetail> AvailableActions
        {
            get
            {
                // The assignment inside ?? builds the list once and caches it. The OnSelectAction
                // lambdas capture this instance, so they change this view model's
                // AvailableControlTypes.
                return _availableActions ?? (_availableActions = new List<PageInstructionActionDetail>
                                                                 {
                                                                     new PageInstructionActionDetail
                                                                     (
                                                                         "CloseView")
                                                                     {
                                                                         // Callbacks per action: CloseView sets None,
                                                                         // SetEnvironment shows language and theme choosers,
                                                                         // and ShowView shows all four controls. ShowView
                                                                         // sets no Instructions.
                                                                         DisplayName   = "Close View",
                                                                         Instructions = new List<PageInstructionDetail>
                                                                                        {
                                                                                            new PageInstructionDetail(
                                                                                                string.Empty),
                                                                                            new PageInstructionDetail
                                                                                            (
                                                                                                "CloseRefresh")
                                                                                            {
                                                                                                DisplayName = "Close Refresh"
                                                                                            }
                                                                                        },
                                                                         OnSelectAction = () => AvailableControlTypes =  AvailableControls.None
                                                                     },
                                                                     new PageInstructionActionDetail
                                                                     (
                                                                         "SetEnvironment")
                                                                     {
                                                                         DisplayName   = "Set Environment",
                                                                         Instructions = new List<PageInstructionDetail>
                                                                                        {
                                                                                            new PageInstructionDetail(
                                                                                                "All")
                                                                                        },
                                                                         OnSelectAction = () => AvailableControlTypes = AvailableControls.LanguageChooser | AvailableControls.ThemeChooser
                                                                     },
                                                                     new PageInstructionActionDetail
                                                                     (
                                                                         "ShowView")
                                                                     {
                                                                         DisplayName =   "Show View",
                                                                         OnSelectAction = () => AvailableControlTypes =  AvailableControls.All
                                                                     }
                                                                 });
            }
        }

        /// <summary>
        /// Has no backing field; the AvailableControlTypes setter raises its change events.
        /// </summary>
        public bool ShowViewChooser => AvailableControlTypes.HasFlag(AvailableControls.ViewChooser);

        public string InstructionLabel
        {
            // Setting null restores the default text. Because the setter compares the raw field,
            // assigning the default text while the field is null still raises change events.
            get => _instructionLabel ?? "Instruction";
            set
            {
                // Same pattern as the other editable properties: an ordinal no-op check, then
                // Changing before the store and Changed after it, so listeners see the old and new
                // values.
                if (string.Equals(_instructionLabel, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(InstructionLabel));
                _instructionLabel = value;
                OnPropertyChanged(nameof(InstructionLabel));
            }
        }

        /// <summary>
        /// Depends on base-class values; the OnPropertyChanged override re-raises it when
        /// ShowOptions or AvailableInstructions change. A single instruction gives Count 1, so the
        /// chooser stays hidden.
        /// </summary>
        public bool ShowInstructionChooser => ShowOptions && AvailableInstructions != null && AvailableInstructions.Count > 1;

        public string UiParametersExpressionText
        {
            get => _uiParametersExpressionText;
            set
            {
                if (string.Equals(_uiParametersExpressionText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(UiParametersExpressionText));
                _uiParametersExpressionText = value;
                OnPropertyChanged(nameof(UiParametersExpressionText));
            }
        }

        public bool ShowUiParametersOption => AvailableControlTypes.HasFlag(AvailableControls.UiParameterOptions);

        public bool ShowLanguageChooser => AvailableControlTypes.HasFlag(AvailableControls.LanguageChooser);

        public bool ShowThemeChooser => AvailableControlTypes.HasFlag(AvailableControls.ThemeChooser);

        /// <summary>
        /// Queries the service and sorts with the default string comparer on every read. Bindings
        /// refresh because the AvailableControlTypes setter raises a notification for this
        /// property.
        /// </summary>
        public IEnumerable<string> AvailableThemes => ThemeResourceService.Current.RetrieveThemeNamesForProject(ProjectDefinition.Current).OrderBy(theme => theme);

        /// <summary>
        /// Dereferences DiagramContext.OwnerModelDefinition on every read, so both must be set
        /// before a binding reads this list.
        /// </summary>
        public IEnumerable<string> AvailableLocales => LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, DiagramContext.OwnerModelDefinition.LibraryDefinition).OrderBy(locale => locale);

        public string SelectedLocaleExpressionText
        {
            get => _selectedLocaleExpressionText;
            set
            {
                if (string.Equals(_selectedLocaleExpressionText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(SelectedLocaleExpressionText));
                _selectedLocaleExpressionText = value;
                OnPropertyChanged(nameof(SelectedLocaleExpressionText));
            }
        }

        public string SelectedThemeExpressionText
        {
            get => _selectedThemeExpressionText;
            set
            {
                if (string.Equals(_selectedThemeExpressionText, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(SelectedThemeExpressionText));
                _selectedThemeExpressionText = value;
                OnPropertyChanged(nameof(SelectedThemeExpressionText));
            }
        }

        /// <summary>
        /// Each read builds a new collection from the service, so changes made to a returned
        /// collection are not kept.
        /// </summary>
        public ObservableCollection<IViewDefinition> AvailableViewDefinitions => ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext).ToObservable();

        public IViewDefinition SelectedViewDefinition
        {
            get => _selectedViewDefinition;
            set
            {
                // Uses static object.Equals, which handles null on either side before calling the
                // instance Equals.
                if (Equals(_selectedViewDefinition, value)) return;
                OnPropertyChanging(nameof(SelectedViewDefinition));
                _selectedViewDefinition = value;
                OnPropertyChanged(nameof(SelectedViewDefinition));
            }
        }

        /// <summary>
        /// Private, yet it still notifies: all Changing events fire before the store. Afterwards,
        /// Changed fires for the four derived Show* flags, for itself, and for both theme and
        /// locale lists, so bound controls re-evaluate visibility and contents together.
        /// </summary>
        private AvailableControls AvailableControlTypes
        {
            get => _availableControlTypes;
            set
            {
                // Skipping equal values keeps a repeated action selection from re-raising nine
                // notifications.
                if (_availableControlTypes == value) return;
                OnPropertyChanging(nameof(ShowViewChooser));
                OnPropertyChanging(nameof(ShowUiParametersOption));
                OnPropertyChanging(nameof(ShowLanguageChooser));
                OnPropertyChanging(nameof(ShowThemeChooser));
                OnPropertyChanging(nameof(AvailableControlTypes));
                _availableControlTypes = value;
                OnPropertyChanged(nameof(ShowViewChooser));
                OnPropertyChanged(nameof(ShowUiParametersOption));
                OnPropertyChanged(nameof(ShowLanguageChooser));
                OnPropertyChanged(nameof(ShowThemeChooser));
                OnPropertyChanged(nameof(AvailableControlTypes));
                OnPropertyChanged(nameof(AvailableThemes));
                OnPropertyChanged(nameof(AvailableLocales));
            }
        }

        /// <summary>
        /// Registers the four editor fields with ChangeMonitor. InstructionLabel and the action and
        /// instruction selections are not among them.
        /// </summary>
        public NavigateInstructionEditorViewModel(INavigateInstructionEditorView view) : base(view)
        {
            ChangeMonitor.MonitorProperties(this, model => model.SelectedThemeExpressionText,
                                                  model => model.SelectedLocaleExpressionText,
                                                  model => model.SelectedViewDefinition,
                                                  model => model.UiParametersExpressionText);
        }

        /// <summary>
        /// The base runs first. Raising ShowInstructionChooser re-enters this override with a name
        /// that matches neither test, so the chain stops after one extra event.
        /// </summary>
        public override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(ShowOptions) ||
                propertyName == nameof(AvailableInstructions))
                OnPropertyChanged(nameof(ShowInstructionChooser));
        }

        /// <summary>
        /// Unselected action or instruction writes null names, and a missing view definition writes
        /// a null id through IfNotNull's fallback. All three expression texts go through
        /// DiagramContext.ParseExpression, so DiagramContext must be set before committing.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            PageInstructionNode.Action = SelectedAction?.ActionName;
            PageInstructionNode.Instruction = SelectedInstruction?.InstructionName;
            PageInstructionNode.LocaleExpression = DiagramContext.ParseExpression(SelectedLocaleExpressionText);
            PageInstructionNode.ThemeExpression = DiagramContext.ParseExpression(SelectedThemeExpressionText);
            PageInstructionNode.ViewDefinitionId = SelectedViewDefinition.IfNotNull(viewDefinition => viewDefinition.Id, null);
            PageInstructionNode.UiParametersExpression = DiagramContext.ParseExpression(UiParametersExpressionText);
        }

        /// <summary>
        /// Setting each field through its setter, rather than the backing field, raises change
        /// events so bound editors clear too.
        /// </summary>
        protected override void OnInstructionActionChanged()
        {
            SelectedViewDefinition = null;
            SelectedLocaleExpressionText = null;
            SelectedThemeExpressionText = null;
            UiParametersExpressionText = null;
        }

        /// <summary>
        /// With no node there is nothing to load, and the editor keeps its current values.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            if (PageInstructionNode == null)
                return;
            // Yields null when the node's action name matches none of the three actions.
            SelectedAction = AvailableActions.FirstOrDefault(o => o.ActionName == PageInstructionNode.Action);

            // SelectedAction is assigned before AvailableInstructions is read here; the null check
            // guards an action without an instruction list.
            if (AvailableInstructions != null) SelectedInstruction = AvailableInstructions.FirstOrDefault(o => o.InstructionName == PageInstructionNode.Instruction);
            // A null id leaves any current SelectedViewDefinition in place instead of clearing it.
            if (PageInstructionNode.ViewDefinitionId != null)
                SelectedViewDefinition = ViewDefinitionService.Current.FindById(PageInstructionNode.ViewDefinitionId);
            // Convert.ToString turns each stored expression back into editable text, the reverse
            // of the ParseExpression calls in PerformCommitChanges.
            SelectedLocaleExpressionText = Convert.ToString(PageInstructionNode.LocaleExpression);
            SelectedThemeExpressionText = Convert.ToString(PageInstructionNode.ThemeExpression);
            UiParametersExpressionText = Convert.ToString(PageInstructionNode.UiParametersExpression);
        }
    }
}
