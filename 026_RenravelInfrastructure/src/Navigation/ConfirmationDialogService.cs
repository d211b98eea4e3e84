using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using Prism.Regions;

namespace Renravel.Infrastructure.Navigation
{
	/// <summary>
	/// Registered as a singleton, so every caller shares this instance; it holds no per-dialog
	/// state, and each call pushes its settings onto the message region's view model.
	/// </summary>
	[Singleton]
	public class ConfirmationDialogService : IConfirmationDialogService
	{
		/// <summary>
		/// Resolved on every access from the service factory rather than cached here.
		/// </summary>
		public static IConfirmationDialogService Current => ServiceFactory.Current.GetSingleton<IConfirmationDialogService>();

		/// <summary>
		/// Fire-and-forget overload with no result callback; off the UI thread the dialog is queued
		/// and this returns before it is shown.
		/// </summary>
		public void Show (ConfirmationType confirmationType, string message, string description)
		{
			try
			{
				if (Application.Current.Dispatcher.CheckAccess()) // Determine if this thread has access to the Dispatcher.
				{
					/* UI Thread. */
					ShowViaMessageBox(confirmationType, message, null, description, null, confirmationResultAction: null);
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox(confirmationType, message, null, description, null, confirmationResultAction: null)));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException (exception, "showing confirmation dialog");
				// Rethrown after logging so callers still see the failure; only errors raised
				// while dispatching land here, not errors inside a queued BeginInvoke.
				throw;
			}
		}

		public void Show (ConfirmationType confirmationType, string message, string description, Action<ConfirmationResult> confirmationResultAction)
		{
			try
			{
				if (Application.Current.Dispatcher.CheckAccess()) // Determine if this thread has access to the Dispatcher.
				{
					/* UI Thread. */
					ShowViaMessageBox(confirmationType, message, null, description, null, confirmationResultAction: confirmationResultAction);
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox(confirmationType, message, null, description, null, confirmationResultAction: confirmationResultAction)));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException (exception, "showing confirmation dialog");
				throw;
			}
		}

		/// <summary>
		/// When freezeUiUntilUserSelectsChoice is true, this call does not return until the user
		/// answers, because a nested dispatcher frame keeps pumping messages and the dialog stays
		/// responsive.
		/// </summary>
		public void Show (ConfirmationType confirmationType, string message, string description, Action<ConfirmationResult> confirmationResultAction, bool freezeUiUntilUserSelectsChoice)
		{
			try
			{
				if (Application.Current.Dispatcher.CheckAccess()) // Determine if this thread has access to the Dispatcher.
				{
					/* UI Thread. */
					if (freezeUiUntilUserSelectsChoice)
					{
						/* Display confirmation dialog and freeze UI until the user selects a confirmation choice. */

						// Create a new DispatcherFrame. The DispatcherFrame is a special kind 
						// of message loop. Normally, WPF processes all 
						// the events for an application. However, a DispatcherFrame can be 
						// used to have the Dispatcher process a subset of messages. 

						// In this case, the DispatcherFrame won't quit pumping messages until 
						// the specified condition is met. 

						// Setting the first parameter to 'true' below tells the DispatcherFrame 
						// to continue pumping messages until the confirmation choice is made. 
						DispatcherFrame frame = new DispatcherFrame (true);

						// The frame only ends when this callback runs, so the view model must
						// invoke ConfirmationResultAction, otherwise PushFrame never returns.
						// confirmationResultAction must be non-null here, or the callback throws
						// before the frame is stopped.
						ShowViaMessageBox (confirmationType, message, null, description, null, confirmationResult =>
						{
							confirmationResultAction (confirmationResult);
							frame.Continue = false; //Stops the frame.
						});

						// Run the dispatcher frame.
						Dispatcher.PushFrame (frame);
					}
					else
					{
						/* Display confirmation dialog, but don't freeze the UI. */
						ShowViaMessageBox (confirmationType, message, null, description, null, confirmationResultAction);
					}
				}
				else
				{
					/* Not on UI thread. */
					if (freezeUiUntilUserSelectsChoice)
					{
						/* Display confirmation dialog and freeze UI until the user selects a confirmation choice. */

						// Create a new DispatcherFrame. The DispatcherFrame is a special kind 
						// of message loop. Normally, WPF processes all 
						// the events for an application. However, a DispatcherFrame can be 
						// used to have the Dispatcher process a subset of messages. 

						// In this case, the DispatcherFrame won't quit pumping messages until 
						// the specified condition is met. 

						// Setting the first parameter to 'true' below tells the DispatcherFrame 
						// to continue pumping messages until the confirmation choice is made. 
						DispatcherFrame frame = new DispatcherFrame (true);

						// The nested frame is pushed on this worker thread's own dispatcher, while
						// the dialog runs on the UI dispatcher, and the callback clears Continue
						// across threads. The worker blocks until the user answers, but the UI
						// thread itself is not frozen.
						Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox (confirmationType, message, null, description, null, confirmationResult =>
						{
							confirmationResultAction (confirmationResult);
							frame.Continue = false; //Stops the frame.
						})));

						Dispatcher.PushFrame (frame);
					}
					else
					{
						/* Display confirmation dialog, but don't freeze the UI. */
						Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox(confirmationType, message, null, description, null, confirmationResultAction)));
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException (exception, "showing confirmation dialog");
				throw;
			}
		}

		public void Show (ConfirmationType confirmationType, string message, List<INamespaceProvider> namespaceProviders, Action<ConfirmationResult> confirmationResultAction)
		{
			try
			{
				if (Application.Current.Dispatcher.CheckAccess()) // Determine if this thread has access to the Dispatcher.
				{
					/* UI Thread. */
					ShowViaMessageBox(confirmationType, message, namespaceProviders, details: null, description: null, confirmationResultAction: confirmationResultAction);
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox(confirmationType, message, namespaceProviders, details: null, description: null, confirmationResultAction: confirmationResultAction)));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException (exception, "showing confirmation dialog");
				throw;
			}
		}

		/// <summary>
		/// In this overload, freezeUiUntilUserSelectsChoice is honoured only on the UI thread. From
		/// any other thread, the dialog is queued and the call returns at once.
		/// </summary>
		public void Show (ConfirmationType confirmationType, string message, List<string> details, Action<ConfirmationResult> confirmationResultAction, bool freezeUiUntilUserSelectsChoice = false)
		{
			try
			{
				if (Application.Current.Dispatcher.CheckAccess()) // Determine if this thread has access to the Dispatcher.
				{
					/* UI Thread. */
					if (freezeUiUntilUserSelectsChoice)
					{
						/* Display confirmation dialog and freeze UI until the user selects a confirmation choice. */

						// Create a new DispatcherFrame. The DispatcherFrame is a special kind 
						// of message loop. Normally, WPF processes all 
						// the events for an application. However, a DispatcherFrame can be 
						// used to have the Dispatcher process a subset of messages. 

						// In this case, the DispatcherFrame won't quit pumping messages until 
						// the specified condition is met. 

						// Setting the first parameter to 'true' below tells the DispatcherFrame 
						// to continue pumping messages until the confirmation choice is made. 
						DispatcherFrame frame = new DispatcherFrame (true);

						ShowViaMessageBox (confirmationType, message, null, null, details, confirmationResult =>
						{
							confirmationResultAction (confirmationResult);
							frame.Continue = false; //Stops the frame.
						});

						// Run the dispatcher frame.
						Dispatcher.PushFrame (frame);
					}
					else
					{
						/* Display confirmation dialog, but don't freeze the UI. */
						ShowViaMessageBox (confirmationType, message, null, null, details, confirmationResultAction);
					}
				}
				else
				{
					/* Not UI Thread. */
					Application.Current.Dispatcher.BeginInvoke (DispatcherPriority.Normal, new Action (() => ShowViaMessageBox(confirmationType, message, null, null, details, confirmationResultAction)));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException (exception, "showing confirmation dialog");
				throw;
			}
		}

		/// <summary>
		/// Navigation to the message region reuses or creates the confirmation view model, and the
		/// lambda runs during loading to configure it. Empty or null lists become null collections,
		/// so the view can treat "none" in one way.
		/// </summary>
		private void ShowViaMessageBox (ConfirmationType confirmationType, string message, List<INamespaceProvider> namespaceProviders
			, string description, List<string> details, Action<ConfirmationResult> confirmationResultAction)
		{
			NavigationService.Current.NavigateTo<IConfirmationMessageBoxViewModel>(RegionNames.MessageRegion, viewModel =>
			{
				ObservableCollection<string> detailsObservableCollection = null;
				if (details.IsNotEmpty())
				{
					detailsObservableCollection = new ObservableCollection<string> (details);
				}

				ObservableCollection<INamespaceProvider> contentObservableCollection = null;
				if (namespaceProviders.IsNotEmpty ())
				{
					contentObservableCollection = new ObservableCollection<INamespaceProvider> (namespaceProviders);
				}

				viewModel.ConfirmationType = confirmationType;
				viewModel.ConfirmationResultAction = confirmationResultAction;
				viewModel.Message = message;
				viewModel.Content = contentObservableCollection;
				viewModel.Description = description;
				viewModel.Details = detailsObservableCollection;
				viewModel.ConfirmButtonText = GetConfirmButtonText(confirmationType);
				viewModel.DiscardButtonText = GetDiscardButtonText(confirmationType);
				viewModel.CancelButtonText = GetCancelButtonText(confirmationType);
				// Only the single-button Ok type is presented as an error; all other types are
				// plain confirmations.
				viewModel.IsError = confirmationType == ConfirmationType.Ok;
			});
		}

		/// <summary>
		/// Ok and OkCancel share "OK". Any type not listed, including new enum values, falls back
		/// to "Confirm".
		/// </summary>
		private string GetConfirmButtonText(ConfirmationType confirmationType)
		{
			switch (confirmationType)
			{
				case ConfirmationType.Ok:
				case ConfirmationType.OkCancel:
					return "OK";
				case ConfirmationType.SaveDontSaveCancel:
					return "Save";
				case ConfirmationType.DeleteCancel:
					return "Delete";
				case ConfirmationType.YesNo:
					return "Yes";
				case ConfirmationType.UpdateDontUpdateCancel:
					return "Update";
				default:
					return "Confirm";
			}
		}

		/// <summary>
		/// Only the two "don't" types get specific wording; every other type shows "Discard",
		/// whether or not the view shows that button.
		/// </summary>
		private string GetDiscardButtonText(ConfirmationType confirmationType)
		{
			switch (confirmationType)
			{
				case ConfirmationType.SaveDontSaveCancel:
					return "Don't Save";
				case ConfirmationType.UpdateDontUpdateCancel:
					return "Don't Update";
				default:
					return "Discard";
			}
		}

		private string GetCancelButtonText(ConfirmationType confirmationType)
		{
			// YesNo maps its cancel slot to "No", so a YesNo dialog answers through the cancel
			// button rather than the discard button.
			return confirmationType == ConfirmationType.YesNo ? "No" : "Cancel";
		}
	}
}
