/*
 * Lets the user view and edit registration details kept in the current user's registry, and run
 * activation and reregistration against RegistrationVerificationService. On initialization, the
 * name, company, email and activation id values under Software\Renravel\Registration are read into
 * bindable string properties. The verify and reregister commands pass their work to
 * BackgroundTaskUtil.ExecuteAsync, send those properties to the service, and report the HTTP
 * outcome through ConfirmationDialogService. Verification first writes the fields back to the same
 * registry key. The OK command closes the view only when the registration token carries the
 * Authorized flag, while Cancel closes whenever CloseCommand allows it.
 */
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Configuration;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Registration;
using Prism.Commands;
using Prism.Regions;
using System.Windows;
using System;
using Microsoft.Win32;
using Renravel.Common.Encryption;

namespace Renravel.UI.View.Registration
{
    /// <summary>
    /// Represents the view model for the <see cref="RegistrationView"/> view.
    /// </summary>
    public class RegistrationViewModel : ViewModelBase, IRegistrationViewModel
    {
        private readonly IRegionManager regionManager;

        /// <summary>
        /// Gets or sets the command for confirmation OK button.
        /// </summary>
        /// <value>The OK button command.</value>
        public DelegateCommand OkButtonCommand
        {
            get { return okButtonCommand; }
            set
            {
                // Skips the assignment and both notifications when the same command instance is
                // set again, so bindings are only refreshed on a real change.
                if (object.Equals(okButtonCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(OkButtonCommand));
                okButtonCommand = value;
                OnPropertyChanged(nameof(OkButtonCommand));
            }
        } 
        private DelegateCommand okButtonCommand;

        /// <summary>
        /// Gets or sets the cancel button command.
        /// </summary>
        /// <value>The cancel button command.</value>
        public DelegateCommand CancelButtonCommand
        {
            get { return cancelButtonCommand; }
            set
            {
                // The same equality guard as the OK command: reassigning the current instance
                // raises no PropertyChanging or PropertyChanged.
                if (object.Equals(cancelButtonCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(CancelButtonCommand));
                cancelButtonCommand = value;
                OnPropertyChanged(nameof(CancelButtonCommand));
            }
        } 
        private DelegateCommand cancelButtonCommand;

        /// <summary>
        /// Gets or sets the command for the VerifyRegistration button.
        /// </summary>
        /// <value>The verify registration button command.</value>
        public DelegateCommand VerifyRegistrationCommand
        {
            get { return verifyRegistrationCommand; }
            set
            {
                // The guard compares with object.Equals, so a null value can be set once and a
                // second null is ignored.
                if (object.Equals(verifyRegistrationCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(VerifyRegistrationCommand));
                verifyRegistrationCommand = value;
                OnPropertyChanged(nameof(VerifyRegistrationCommand));
            }
        } 
        private DelegateCommand verifyRegistrationCommand;

        /// <summary>
        /// Gets or sets the command for the Reregister button.
        /// </summary>
        /// <value>The Reregister button command.</value>
        public DelegateCommand ReregisterCommand
        {
            get { return reregisterCommand; }
            set
            {
                if (object.Equals(reregisterCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ReregisterCommand));
                reregisterCommand = value;
                OnPropertyChanged(nameof(ReregisterCommand));
            }
        } 
        private DelegateCommand reregisterCommand;

        /// <summary>
        /// Gets or sets the RegistrationFirstName.
        /// </summary>
        /// <value>The RegistrationFirstName.</value>
        public string RegistrationFirstName
        {
            get { return registrationFirstName; }
            set
            {
                // The comparison is ordinal, so a case-only edit such as "smith" to "Smith" still
                // counts as a change and raises both notifications.
                if (string.Equals(registrationFirstName, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(RegistrationFirstName));
                registrationFirstName = value;
                OnPropertyChanged(nameof(RegistrationFirstName));
            }
        }
        private string registrationFirstName;

        /// <summary>
        /// Gets or sets the RegistrationLastName.
        /// </summary>
        /// <value>The RegistrationLastName.</value>
        public string RegistrationLastName
        {
            get { return registrationLastName; }
            set
            {
                if (string.Equals(registrationLastName, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(RegistrationLastName));
                registrationLastName = value;
                OnPropertyChanged(nameof(RegistrationLastName));
            }
        }
        private string registrationLastName;

        /// <summary>
        /// Gets or sets the RegistrationCompany.
        /// </summary>
        /// <value>The RegistrationCompany.</value>
        public string RegistrationCompany
        {
            get { return registrationCompany; }
            set
            {
                if (string.Equals(registrationCompany, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(RegistrationCompany));
                registrationCompany = value;
                OnPropertyChanged(nameof(RegistrationCompany));
            }
        }
        private string registrationCompany;

        /// <summary>
        /// Gets or sets the RegistrationEmail.
        /// </summary>
        /// <value>The RegistrationEmail.</value>
        public string RegistrationEmail
        {
            get { return registrationEmail; }
            set
            {
                if (string.Equals(registrationEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(RegistrationEmail));
                registrationEmail = value;
                OnPropertyChanged(nameof(RegistrationEmail));
            }
        }
        private string registrationEmail;

        /// <summary>
        /// Gets or sets the RegistrationActivationId.
        /// </summary>
        /// <value>The RegistrationActivationId.</value>
        public string RegistrationActivationId
        {
            get { return registrationActivationId; }
            set
            {
                // Unlike the other text fields, the activation id is also sent to ActivateRenravel
                // and stored in encrypted form, but its setter follows the same change-only
                // pattern.
                if (string.Equals(registrationActivationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(RegistrationActivationId));
                registrationActivationId = value;
                OnPropertyChanged(nameof(RegistrationActivationId));
            }
        }
        private string registrationActivationId;

        /// <inheritdoc/>
        public override string Title => "Register";

        /// <summary>
        /// Gets a value indicating whether the ok button is enabled.
        /// </summary>
        public bool IsExecuteVerifyRegistration
        {
            get
            {
                // Always true, so CanExecuteVerifyRegistration never disables the verify command.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Reregister button is enabled.
        /// </summary>
        public bool IsExecuteReregisterRegistration
        {
            get
            {
                // Always true, which keeps the reregister command permanently enabled.
                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationViewModel"/> class.
        /// </summary>
        /// <param name="view">The <see cref="IRegistrationView"/>.</param>
        /// <param name="regionManager">The <see cref="IRegionManager"/>.</param>
        public RegistrationViewModel(IRegistrationView view, IRegionManager regionManager) : base(view)
        {
            this.regionManager = regionManager;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            base.Initialize();
            // Runs after base initialization so the bound properties are filled from the registry
            // before the view shows them.
            GetRegistrationValues();
        }

        /// <inheritdoc/>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // Each command pairs an execute method with a CanExecute method, and the setters above
            // raise change notifications so the view picks up the new instances.
            OkButtonCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand);
            CancelButtonCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
            VerifyRegistrationCommand = new DelegateCommand(ExecuteVerifyRegistration, CanExecuteVerifyRegistration);
            ReregisterCommand = new DelegateCommand(ExecuteReregister, CanExecuteReregister);
        }

        /// <summary>
        /// Determines whether can execute cancel command.
        /// </summary>
        /// <returns><c>True</c> if can execute cancel command, <c>false</c> otherwise.</returns>
        protected virtual bool CanExecuteCancelCommand()
        {
            return true;
        }

        /// <summary>
        /// Execute the cancel command.
        /// </summary>
        protected virtual void ExecuteCancelCommand()
        {
            // Closing is delegated to the inherited CloseCommand and is skipped silently when it
            // cannot execute.
            if (CloseCommand.CanExecute())
            {
                CloseCommand.Execute();
            }
        }

        /// <summary>
        /// Execute the ok command.
        /// </summary>
        protected virtual void ExecuteOkCommand()
        {
            if (CloseCommand.CanExecute())
            {
                // The status is treated as flags. Masking with Authorized and comparing back
                // passes whenever that bit is set, for example Authorized combined with any other
                // bit, and fails when it is clear.
                if ((RegistrationVerificationService.Current.GetRegistrationTokenDetails().RegistrationStatus & RegistrationStatus.Authorized) == RegistrationStatus.Authorized)
                {
                    // The close and the event publish are queued through the Dispatcher rather
                    // than run inline, and they run in that order: close first, then publish.
                    Dispatcher.QueueAction(() =>
                        {
                            CloseCommand.Execute();
                            // Publishes a ProjectLoadedEvent with a null project definition and a
                            // Fail status, so any listener receives no project from this path.
                            CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.PublishEvent(new ProjectLoadedEventData((IProjectDefinition)null, ProjectOpenedStatus.Fail));
                        });
                }
                else
                {
                    // The dialog appears only when the view can close but the token lacks the
                    // Authorized flag. If CloseCommand cannot execute, nothing happens at all.
                    ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Unable to open Renravel Studio at this time.", "Renravel Studio verification incomplete.");
                }
            }
        }

        /// <summary>
        /// Determines whether can execute Ok command.
        /// </summary>
        /// <returns><c>True</c> if can execute Ok command, <c>false</c> otherwise.</returns>
        protected virtual bool CanExecuteOkCommand()
        {
            return true;
        }

        private void GetRegistrationValues()
        {
            // CreateSubKey opens the key for writing and creates it if it is absent, so a first
            // run still yields a usable key with no values.
            using (var targetKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
            {
                // A missing value falls back to string.Empty through GetValue's default, and
                // ToString turns non-string registry data into text, so these properties start
                // non-null.
                RegistrationFirstName = targetKey.GetValue("FirstName", string.Empty).ToString();
                RegistrationLastName = targetKey.GetValue("LastName", string.Empty).ToString();
                RegistrationCompany = targetKey.GetValue("Company", string.Empty).ToString();
                RegistrationEmail = targetKey.GetValue("EmailAddress", string.Empty).ToString();
                // The value name contains a space and must match the name written by
                // SaveRegistrationInformation and DoVerifyRegistration.
                RegistrationActivationId = targetKey.GetValue("Activation Id", string.Empty).ToString();
            }
        }

        private void DoReregister()
        {
            WaitCursor.StartWait();
            // Sends company, first name, last name and email. The activation id is not part of a
            // reregistration request.
            var result = RegistrationVerificationService.Current.ReregisterRenravel(RegistrationCompany, RegistrationFirstName, RegistrationLastName, RegistrationEmail);
            // Only the response's success status decides which dialog is shown; the response body
            // is not read.
            if (result.IsSuccessStatusCode)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Registration email has been sent.", "Registration email sent.");
            }
            else
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Unable to reregister Renravel Studio at this time.", "Reregister Renravel Studio failed.");
            }

            // Restores the cursor after either dialog call, pairing with StartWait at the top of
            // the method.
            WaitCursor.EndWait();
        }

        private void DoVerifyRegistration()
        {
            WaitCursor.StartWait();
            // The entered details are written to the registry before the service call, so they
            // persist even when activation then fails.
            SaveRegistrationInformation();
            // Uses the in-memory property values, which are not trimmed, while the registry copy
            // saved just before holds trimmed text.
            var result = RegistrationVerificationService.Current.ActivateRenravel(RegistrationCompany, RegistrationFirstName, RegistrationLastName, RegistrationActivationId, RegistrationEmail);

            if (result.IsSuccessStatusCode)
            {
                // Registry writes after the call happen only on a successful status code; a failed
                // activation leaves the values saved by SaveRegistrationInformation in place.
                using (var regKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
                {
                    // This overwrites the trimmed id saved earlier with the property value as
                    // entered. For example, " ABC " was stored as "ABC" and is now stored as " ABC
                    // ".
                    regKey.SetValue("Activation Id", RegistrationActivationId, RegistryValueKind.String);
                    // The encrypted copy is stored under its own value name beside the plain one,
                    // and MiriRa.Configuration.Settings.Current.DefaultKey is used as the key.
                    var encryptedRegistrationID = EncryptionUtil.Encrypt(RegistrationActivationId, MiriRa.Configuration.Settings.Current.DefaultKey);
                    regKey.SetValue("Encrypted Activation Id", encryptedRegistrationID, RegistryValueKind.String);
                }

                // Shown on success. The failure branch below shows a different message, and both
                // are followed by EndWait.
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Congratulations you have successfully activated Renravel Studio.", "Activate Renravel Studio successful.");
            }
            else
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Unable to activate Renravel Studio at this time.", "Activate Renravel Studio failed.");
            }

            WaitCursor.EndWait();
        }

        private void ExecuteVerifyRegistration()
        {
            // Verification runs through BackgroundTaskUtil.ExecuteAsync, so the command returns
            // without waiting for the service call or dialogs.
            BackgroundTaskUtil.ExecuteAsync(DoVerifyRegistration);
        }

        private void ExecuteReregister()
        {
            // Reregistration is handed off the same way as verification.
            BackgroundTaskUtil.ExecuteAsync(DoReregister);
        }

        private bool CanExecuteVerifyRegistration()
        {
            // Delegates to the property, which always returns true.
            return IsExecuteVerifyRegistration;
        }

        private bool CanExecuteReregister()
        {
            // Delegates to the property, which always returns true.
            return IsExecuteReregisterRegistration;
        }

        /// <summary>
        /// Stores Registration info under Software > Renravel > Registration in registry
        /// </summary>
        private void SaveRegistrationInformation()
        {
            // Writes to the same key that GetRegistrationValues reads, so the values saved here
            // are what the view loads on its next initialization.
            using (var regKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
            {
                // Each text value is trimmed before storage. Trim is called on the property
                // itself, so each property must hold a string.
                regKey.SetValue("Company", RegistrationCompany.Trim(), RegistryValueKind.String);
                regKey.SetValue("FirstName", RegistrationFirstName.Trim(), RegistryValueKind.String);
                regKey.SetValue("LastName", RegistrationLastName.Trim(), RegistryValueKind.String);
                regKey.SetValue("EmailAddress", RegistrationEmail.Trim(), RegistryValueKind.String);
                regKey.SetValue("Activation Id", RegistrationActivationId.Trim(), RegistryValueKind.String);
                // Encrypts the untrimmed activation id and then trims the encrypted text, so the
                // stored ciphertext corresponds to the id as typed, surrounding spaces included.
                var encryptedActivationViewModel = EncryptionUtil.Encrypt(RegistrationActivationId, MiriRa.Configuration.Settings.Current.DefaultKey);
                regKey.SetValue("Encrypted Activation Id", encryptedActivationViewModel.Trim(), RegistryValueKind.String);
            }
        }
    }
}
