/*
 * Declares the shell view model for the application frame. It exposes the title and the current
 * project, library, group and location names, plus back and forward navigation. It also holds
 * commands and methods that move to main screens such as build, home, settings, validation, unit
 * tests and synchronization.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.Project;
using Prism.Commands;

namespace Renravel.UI.View.Shell
{
    public interface IShellViewModel : 
        IViewModel
    {
		/// <summary>
		/// Close and navigate-to-view commands take the target IViewModel as their parameter.
		/// </summary>
		DelegateCommand<IViewModel> CloseViewFromNavigationCommand { get; set; }
        string CurrentApplicationTitle { get; }
		string CurrentGroupName { get; }
		string CurrentLibraryName { get; set; }
		string CurrentProjectName { get; }
		string CurrentProjectLocationName { get; }
        bool IsImplementationProject { get; }
		bool IsNavigationTemporarilyDisabled { get; set; }
		bool IsProjectUnderVersionControl { get; }
		DelegateCommand NavigateBackwardCommand { get; set; }
		DelegateCommand NavigateForwardCommand { get; set; }
		DelegateCommand NavigateToProjectChooserCommand { get; set; }
        DelegateCommand NavigateToSyncScreenCommand { get; set; }
		DelegateCommand<IViewModel> NavigateToViewCommand { get; set; }
		/// <summary>
		/// Read-only, like most state flags here, so only the implementation sets it and views
		/// merely observe it.
		/// </summary>
		bool PendingChangesExist { get; }
        string Transition { get; set; }
		bool ViewNavigationDisplayVisible { get; set; }

        void ExecuteNavigateBuildCommand();
        void ExecuteNavigateHomeCommand();
        void ExecuteNavigateToEntityInheritanceDiagramCommand();
        void ExecuteNavigateToEnvironmentsCommand();
        void ExecuteNavigateToSettingsCommand();
        void ExecuteNavigateUnitTestCommand();
        void ExecuteNavigateValidationCommand();
        void ExecuteProjectClickCommand();
        /// <summary>
        /// Asks the shell to recompute whether the navigation bar may be shown.
        /// </summary>
        void ReevaluateCanShowNavigationBar();
    }
}
