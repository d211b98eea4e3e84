/*
 * Tests that drive the studio's shell features without a window system, calling the same
 * navigation service and view-model commands that the shell's buttons and views call. Each test
 * builds a HeadlessStudio in a using block, so the studio is disposed when the test ends. Each
 * test opens a project or logs an exception first, then navigates, then asserts on region
 * contents, the workspace navigation journal or the current project definition.
 * NavigationServiceActive reads the primary workspace's active views for several tests.
 * DefaultValues backs a Castle proxy that replaces the settings object's private user settings in
 * the settings test.
 */
using System;
using System.Linq;
using MiriRa.Entity;
using MiriRa.Validation;
using Renravel.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common.UserControls.SearchComboBox;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.ExceptionPresenter;
using Renravel.UI.View.Settings;
using Renravel.UI.View.Shell;
using Renravel.UI.View.Validation;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The shell's screens (warnings, quick search, back/forward, exception presenter, open-views list) driven as the shell and their views drive them.</summary>
    public class ShellJobTests
    {
        /// <summary>
        /// Filters the PrimaryWorkSpace region's active views, taken from the region manager the
        /// service factory creates, down to type T. It is re-read at every call, so each call sees
        /// the views after the latest navigation. Callers apply Single(), so they expect exactly
        /// one active view of that type.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> NavigationServiceActive<T>() =>
            Renravel.Common.ServiceLocation.ServiceFactory.Current.Create<Prism.Regions.IRegionManager>().Regions[RegionNames.PrimaryWorkSpace].ActiveViews.OfType<T>();

        [Fact]
        public void QuickSearchFindsEntityAndOpensItsEditor()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // Saving the entity leaves an entity editor active, since the next line's Single()
                // needs one to close.
                var customer = studio.SaveEntity(library, "Customer").EntityDefinition;
                // Closing that editor means the Single() in the assertion can only find the editor
                // that the search result opens.
                NavigationService.Current.Close(NavigationServiceActive<IEntityEditorViewModel>().Single());

                // The shell's search box: the timer tick searches with the shell's QuickSearchResultType (All), Enter navigates
                // through the shell's NavigateToSearchResultCommand (ModelNavigationService.Navigate).
                var search = new SearchComboBoxViewModel();
                // The test expects the search for "Cust" to leave a selected item whose Result is
                // the Customer definition. The cast on the next line fails if the result is not an
                // IModelDefinition.
                search.PerformSearch("Cust", QuickSearchResultType.All);
                Renravel.UI.ModelNavigationService.Current.Navigate((MiriRa.Common.IModelDefinition)search.SelectedItem.Result, MiriRa.Project.ProjectDefinition.Current.Context);

                // Ids are compared rather than references, so the editor may hold its own instance
                // of the definition.
                Assert.Equal(customer.Id, NavigationServiceActive<IEntityEditorViewModel>().Single().EntityDefinition.Id);
            }
        }

        [Fact]
        public void SettingsOfAProjectWithoutAnIdentityModelAreCommitted()
        {
            using (var studio = new HeadlessStudio())
            {
                // The project is opened before the user settings are swapped out, and the settings
                // dialog then works on this project.
                studio.OpenProject();
                // The user settings set their log file's access rights, which Mono does not support: user settings that answer with defaults instead.
                typeof(MiriRa.Configuration.Settings).GetField("userSettings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(MiriRa.Configuration.Settings.Current, new Castle.DynamicProxy.ProxyGenerator().CreateInterfaceProxyWithoutTarget<Renravel.Common.Configuration.IUserSettings>(new DefaultValues()));
                // The shell's Settings button; the dialog's theme, then its OK.
                NavigationService.Current.NavigateTo<ISettingsViewModel>(RegionNames.DialogRegion);
                // The cast to the concrete SettingsViewModel gives the test CurrentTheme and
                // OkButtonCommand to drive.
                var settings = (SettingsViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<ISettingsViewModel>().Single();
                settings.CurrentTheme = "boston";
                settings.OkButtonCommand.Execute();

                // OK writes the chosen theme into the current project's display settings.
                Assert.Equal("boston", MiriRa.Project.ProjectDefinition.Current.DisplaySettings.DefaultTheme);
                // The project has no identity model, and committing the settings must leave the
                // identity token's model id null.
                Assert.Null(MiriRa.Project.ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
            }
        }

        /// <summary>Answers every call with its return type's default, or an empty sequence.</summary>
        private class DefaultValues : Castle.DynamicProxy.IInterceptor
        {
            /// <summary>
            /// Value-type returns other than void get a fresh default instance, for example false
            /// for bool and 0 for int. An IEnumerable&lt;T&gt; return gets a zero-length T[], so
            /// IEnumerable&lt;string&gt; yields string[0]. Every other return, strings included,
            /// leaves ReturnValue unset, which is null.
            /// </summary>
            public void Intercept(Castle.DynamicProxy.IInvocation invocation)
            {
                var type = invocation.Method.ReturnType;
                // System.Void reports IsValueType as true, and Activator.CreateInstance cannot
                // create it, so void is excluded here.
                if (type.IsValueType && type != typeof(void))
                    invocation.ReturnValue = Activator.CreateInstance(type);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))
                    invocation.ReturnValue = Array.CreateInstance(type.GetGenericArguments()[0], 0);
            }
        }

        [Fact]
        public void BackAndForwardWalkTheWorkspaceJournal()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // Opens an editor for a new entity named Customer as the first workspace journal
                // entry. The validation screen on the next line becomes the second entry.
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                NavigationService.Current.NavigateTo<IValidationViewModel>(RegionNames.PrimaryWorkSpace);
                var journal = studio.Region(RegionNames.PrimaryWorkSpace).NavigationService.Journal;
                // The current entry, which is the warnings screen, is captured before going back,
                // so the test can check that Forward returns to exactly this Uri.
                var warningsUri = journal.CurrentEntry.Uri;

                // The shell's Back and Forward buttons.
                NavigationService.Current.NavigateBackward();
                // Only the start of the Uri is checked, so whatever follows the view name does not
                // matter.
                Assert.StartsWith("EntityEditorViewModel", journal.CurrentEntry.Uri.OriginalString);
                // After one step back, the warnings entry must remain reachable forward.
                Assert.True(journal.CanGoForward);
                NavigationService.Current.NavigateForward();
                Assert.Equal(warningsUri, journal.CurrentEntry.Uri);
            }
        }

        [Fact]
        public void WarningsScreenShowsTheProjectsValidationResults()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // Two properties of one name: an error the warnings screen must list.
                studio.SaveEntity(library, "Customer", "Email", "Email");
                // The expected messages come from running the validation service directly on the
                // current project's context. This gives a list independent of the screen to
                // compare against.
                var expected = new ValidationService().Validate(MiriRa.Project.ProjectDefinition.Current.Context).Select(result => result.Message).ToList();

                // The shell's Warnings button.
                NavigationService.Current.NavigateTo<IValidationViewModel>(RegionNames.PrimaryWorkSpace, model => model.SetFilterOption(ValidationSeverity.Warning));
                // The cast to ValidationViewModel exposes RefreshCommand, VisibleValidationResults
                // and WarningsCount.
                var warnings = (ValidationViewModel)NavigationServiceActive<IValidationViewModel>().Single();
                // The refresh loads the validation results into the screen before they are read.
                warnings.RefreshCommand.Execute();

                // Checks that the duplicate property really produced the error, so the later
                // comparisons are not comparing two empty lists.
                Assert.Contains(expected, message => message.Contains("'Email' is defined more than once"));
                // No warning option among the results: the filter falls back to all items, so the error is shown.
                Assert.Equal(expected, warnings.VisibleValidationResults.Select(result => result.Message));
                // WarningsCount must equal the number of all results, the error included.
                Assert.Equal(expected.Count, warnings.WarningsCount);
            }
        }

        [Fact]
        public void ExceptionPresenterShowsTheLoggedException()
        {
            using (var studio = new HeadlessStudio())
            {
                // The logger is cleared so the presenter can only show the exception logged next.
                ExceptionLogger.Clear();
                // The exception is logged with a context text, as a failing save would log it.
                ExceptionLogger.LogException(new InvalidOperationException("Disk full"), "saving [Customer]");

                // What App's unhandled-exception handlers do.
                NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion);
                var presenter = (ExceptionViewModel)studio.Region(RegionNames.DialogRegion).ActiveViews.OfType<IExceptionViewModel>().Single();

                // The exception's message must appear in the presenter's stack trace text.
                Assert.Contains("Disk full", presenter.StackTrace);
                Assert.False(string.IsNullOrEmpty(presenter.TopExceptionMessage));
                // (OK closes the dialog through NavigationService's fade-out, which needs WPF's animation types: not run here.)
            }
        }

        [Fact]
        public void OpenViewsListSwitchesToAndClosesAView()
        {
            using (var studio = new HeadlessStudio())
            {
                var library = studio.OpenProject().Libraries.Single();
                // The shell window is the application's first window, made before its view model.
                System.Windows.Application.Current.MainWindow = new System.Windows.Window();
                // The shell view model is created only after the main window exists, which the
                // previous step sets up.
                var shell = (ShellViewModel)Renravel.Common.ServiceLocation.ServiceFactory.Current.Create<IShellViewModel>();
                NavigationService.Current.NavigateTo<EntityEditorNavigationParameters, IEntityEditorViewModel>(RegionNames.PrimaryWorkSpace, new EntityEditorNavigationParameters(library.Id) { Name = "Customer" });
                NavigationService.Current.NavigateTo<IValidationViewModel>(RegionNames.PrimaryWorkSpace);
                var workspace = studio.Region(RegionNames.PrimaryWorkSpace);
                // Views, unlike ActiveViews, holds both open views although only the last one
                // navigated to is active.
                var customer = workspace.Views.OfType<IEntityEditorViewModel>().Single();
                var warnings = workspace.Views.OfType<IValidationViewModel>().Single();

                // The open-views toggle, then an item of its list and the item's close button.
                shell.ViewNavigationDisplayVisible = true;
                // The open-views list must hold both views in the order they were opened, customer
                // editor first.
                Assert.Equal(new IViewModel[] { customer, warnings }, shell.AvailableViews);
                shell.NavigateToViewCommand.Execute(customer);
                // Choosing the customer editor in the list makes it the current journal entry
                // again.
                Assert.StartsWith("EntityEditorViewModel", workspace.NavigationService.Journal.CurrentEntry.Uri.OriginalString);
                // The toggle is set again before the close button is used, repeating the user's
                // step of opening the list.
                shell.ViewNavigationDisplayVisible = true;
                shell.CloseViewFromNavigationCommand.Execute(warnings);

                // After the close, only the customer editor remains in the list.
                Assert.Equal(new IViewModel[] { customer }, shell.AvailableViews);
                // The closed warnings screen must also leave the workspace region, not just the
                // list.
                Assert.DoesNotContain(warnings, workspace.Views.OfType<IValidationViewModel>());
            }
        }
    }
}
