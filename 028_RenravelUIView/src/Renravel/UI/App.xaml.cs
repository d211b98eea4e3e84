using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Debugging;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Registration;
using Renravel.UI.View.ExceptionPresenter;
using Renravel.UI.View.Registration;
using Microsoft.Build.Locator;
using Renravel.Common.ServiceLocation;


namespace Renravel.UI
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Fields

		private Mutex m_appMutex;
		private static bool m_startupWindowedMode;
		private readonly string m_exceptionLogPath = Path.Combine(Path.GetTempPath(), "VelroLorException.log");

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of App.
		/// </summary>
		public App()
		{
			// The named mutex is created owned, so a second copy sees isNewInstance false and
			// exits with code 1 before any window or splash appears.
			m_appMutex = new Mutex(true, "Renravel", out var isNewInstance);
			if (!isNewInstance)
			{
				Environment.Exit(1);
			}

			SplashScreenView.ShowSplash();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Raises the System.Windows.Application.Startup event.
		/// </summary>
		/// <param name="eventArgs">A System.Windows.StartupEventArgs that contains the event data.</param>
		protected override void OnStartup(StartupEventArgs eventArgs)
		{
			try
			{
				base.OnStartup(eventArgs);

				// Switch to software rendering
				if ((eventArgs.Args.Length != 0) && (eventArgs.Args.Contains("-sw")))
				{
					RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
				}

				// Start in windowed mode
				if ((eventArgs.Args.Length != 0) && (eventArgs.Args.Contains("-windowed")))
				{
					StartupWindowedMode = true;
				}

				// Set up global exception handling
				Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
				AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

				// Try to determine which MSBuild instance to use, giving priority to MSBuild from BuildTools
				var buildToolsInstance = MSBuildLocator.QueryVisualStudioInstances()
					.FirstOrDefault(studioInstance => studioInstance.Name.Contains("Visual Studio Build Tools"));
				// A Build Tools install is preferred when one is present; otherwise the locator
				// picks its default instance. This must run before the bootstrapper loads any
				// MSBuild types.
				if (buildToolsInstance != null)
				{
					MSBuildLocator.RegisterInstance(buildToolsInstance);
				}
				else
				{
					MSBuildLocator.RegisterDefaults();
				}
				
				// Create, initialize, and run the main application
				new Bootstrapper().Run();
			}
			catch (Exception exception)
			{
				LogException(exception);
				MessageBox.Show(Convert.ToString(exception), "Application Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				// A failed bootstrap ends the process after logging and showing the error, so the
				// registration check below never runs.
				Environment.Exit(1);
			}

			// Check for registration and open projects if needed
			using (WaitCursor.StartWait())
			{
				BackgroundTaskUtil.ExecuteAsync(() =>
				{
					var result = RegistrationVerificationService.Current.VerifyRegistration();

					// Verification runs on a background task, so everything that touches views,
					// navigation or the splash is queued back to the dispatcher.
					Dispatcher.QueueAction(() =>
					{
						if (result.Status == RegistrationStatus.Blocked)
						{
							ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Unable to launch Renravel Studio at this time.",
								"Renravel Studio blocked.");
						}
						else if ((result.Status & RegistrationStatus.InformationConfirmed) != RegistrationStatus.InformationConfirmed)
						{
							NavigationService.Current.NavigateTo<IRegistrationViewModel>(RegionNames.PrimaryWorkSpace);
						}
						else
						{
							var projectToBeLoaded = ProjectDefinitionService.Current.RetrieveLastLoadedProjectDco();
							// A project with an empty version is opened as is; otherwise its minor
							// version must match the running studio or it is skipped.
							if (projectToBeLoaded != null
								&& (projectToBeLoaded.RenravelVersion.IsEmpty()
									|| ProjectLocationService.Current.DoesProjectMinorVersionMatchRenravelVersion(projectToBeLoaded.RenravelVersion)))
							{
								CompositeEventBase<RenravelStartupStatusEvent, RenravelStartupStatusEventData>.PublishEvent(
									new RenravelStartupStatusEventData("Loading project " + projectToBeLoaded.Name));
								ProjectDefinitionService.Current.LoadProjectDefinition(projectToBeLoaded.LocationDco, projectToBeLoaded, GlobalContext.Current);
								BackgroundTaskUtil.ExecuteAsync(() => ProjectDefinitionService.Current.EnsureVersionControlConfigured(ProjectDefinition.Current));
							}
							else
							{
								// When nothing is reopened, a cancelled load event is still
								// published, so listeners waiting for the first project outcome
								// get one.
								CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.PublishEvent(
									new ProjectLoadedEventData(null, ProjectOpenedStatus.Cancelled));
							}
						}

						// This runs on every branch, including the blocked one, so the
						// startup-complete actions, splash close and mutex release always happen
						// once verification returns.
						ApplicationStartupActionRegistry.Initialize(InitializationPoint.ApplicationStartupComplete);

						// Close the splash window since the application is loaded and displayed
						SplashScreenView.CloseSplash();

						//Close the mutex that would prevent other instance of Renravel Studio to operate.
						m_appMutex.Dispose();
						// Clearing the field after disposal keeps a second dispose from running;
						// from here on other copies can acquire the mutex and start.
						m_appMutex = null;
					});
				});
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Application.Exit" /> event.
		/// </summary>
		/// <param name="eventArgs">The <see cref="ExitEventArgs" /> instance containing the event data.</param>
		protected override void OnExit(ExitEventArgs eventArgs)
		{
			base.OnExit(eventArgs);
			// Debug sessions are shut down on every normal exit, after the base exit handling.
			DebuggerControlService.Current.ShutdownDebugSessions();
		}

		#endregion
		
		private void LogException(Exception exception)
		{
			if (exception != null)
			{
				try
				{
					// Entries are appended to one temp file shared by all runs, each with a
					// timestamped separator; write failures are swallowed so logging cannot throw
					// again.
					File.AppendAllText(m_exceptionLogPath,
						$"=============================== Renravel Exception {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt zzz")} ==============================="
						+ Environment.NewLine + exception + Environment.NewLine + Environment.NewLine);
				}
				catch
				{
					// An exception occurred while processing another exception. We don't want to throw an additional exception.
				}
			}
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			LogException(e.ExceptionObject as Exception);

			// The wait cursor is reset first so the exception dialog is not shown under a busy
			// cursor left by the failed operation.
			WaitCursor.Reset();

			// Navigation must happen on the UI thread; this handler can be raised from any thread.
			if (Current.Dispatcher.CheckAccess())
			{
				NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion);
			}
			else
			{
				Current.Dispatcher.ExecAction(DispatcherPriority.Normal, () => NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion));
			}

			// The logger is cleared after the dialog is requested, so the next failure starts with
			// an empty record.
			ExceptionLogger.Clear();
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled keeps the dispatcher running, so the user sees the
			// exception dialog and the process stays up.
			e.Handled = true;
			ExceptionLogger.LogException(e.Exception, "processing your request");
			LogException(e.Exception);

			WaitCursor.Reset();

			if (Current.Dispatcher.CheckAccess())
			{
				NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion);
			}
			else
			{
				Current.Dispatcher.ExecAction(DispatcherPriority.Normal, () => NavigationService.Current.NavigateTo<IExceptionViewModel>(RegionNames.DialogRegion));
			}

			ExceptionLogger.Clear();
		}

		/// <summary>
		/// Gets or sets whether Renravel should start windowed
		/// </summary>
		public static bool StartupWindowedMode
		{
			get => m_startupWindowedMode;
			set => m_startupWindowedMode = value;
		}
	}
}
