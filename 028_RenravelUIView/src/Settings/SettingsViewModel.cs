/*
 * Backs the settings screen: it loads project, user-preference, licence, registration and identity
 * settings, lets the view edit them, and writes them back on commit. Initialize copies stored
 * values into properties and resets isUpdated, then starts background tasks for disk space, trace
 * processes, metrics, assemblies, licence, product identifier, registration data and identity
 * models, most of which post their results through the Dispatcher. CommitChanges uses
 * HasProjectSettingsChanged to decide whether the project must be saved, may first ask about
 * element-level security, and then hands off to PerformCommitChanges. PerformCommitChanges saves a
 * cloned ProjectDco, stores the user preferences and closes the view. Choosing an identity model
 * sets off a chain of setters that rebuild the dependent option lists. Licence and registration
 * commands read and write a registration key in the current user's registry and call the licence
 * server.
 */
namespace Renravel.UI.View.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.NetworkInformation;
    using System.Security;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Encryption;
    using Renravel.Common.Extension;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.DataManagement.Common.View.DatabaseSettingsView;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Analysis;
    using MiriRa.Build;
    using MiriRa.Change;
    using MiriRa.Common;
    using MiriRa.Configuration;
    using MiriRa.DataTransfer;
    using MiriRa.Debugging;
    using MiriRa.Entity;
    using MiriRa.Enumeration;
    using MiriRa.Project;
    using MiriRa.Project.Dependency;
    using MiriRa.Registration;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using Microsoft.Build.Locator;
    using Microsoft.Win32;
    using Prism.Commands;
    using Prism.Regions;
    using Renravel.Dal.Interface;
    using Dal.Interface.DataCarrier.Project;

    /// <summary>
    /// Provides a view model for the Settings views.
    /// </summary>
    public partial class SettingsViewModel : DataEditorViewModel, ISettingsViewModel
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and never replaced, so a binding to Dependencies keeps
        /// the same instance; ReadPackageDependencies fills it in one batch on the Dispatcher.
        /// </summary>
        private readonly ObservableCollection<DependencyViewItem> dependencies;
        /// <summary>
        /// Trace-enabled processes shown on the debug tab. The remove commands change only this
        /// in-memory list; UpdatePreferenceSettings compares it with debugProcessIds at commit time
        /// to decide which processes lose tracing.
        /// </summary>
        private readonly ObservableCollection<IProcessDefinition> debugProcesses;
        /// <summary>
        /// Injected source of the user settings that are read in Initialize and written in
        /// UpdatePreferenceSettings, and of the available view display sizes.
        /// </summary>
        private readonly ISettings settings;
        /// <summary>
        /// Used only to build SaveModelPromptHelper, which is created on first use.
        /// </summary>
        private readonly IRegionManager regionManager;

        /// <summary>
        /// True while CalculateDiskSpaceUsed is measuring; CanPerformPurge keeps purge disabled for
        /// that time.
        /// </summary>
        private bool callingComputer;
        /// <summary>
        /// Byte count from the last disk-usage measurement. It is reset to 0 when a measurement
        /// starts, and purge is allowed only while it is above 0.
        /// </summary>
        private long diskSpaceCalculator;
        /// <summary>
        /// Lazily filled cache for AvailableViewDisplaySizes.
        /// </summary>
        private ObservableCollection<string> availableViewDisplaySizes;
        private bool isDebugModeOn;
        private bool isDebuggerEnabled;
        private bool isPreviewRefreshed;
        private bool isPerformanceModeOn;
        private bool shouldCopyPreviousBuild;
        /// <summary>
        /// Marks a change to a user preference or to the trace list. Initialize clears it after
        /// seeding values, so loading does not count as an edit. It gates UpdatePreferenceSettings
        /// and the save prompt shown before navigation.
        /// </summary>
        private bool isUpdated;
        private bool isTrialLicense;
        /// <summary>
        /// Licence result from ReadProjectLicense, assigned on the Dispatcher and used to derive
        /// IsExtendTrialLicenseAvailable and IsTrialLicense.
        /// </summary>
        private ProjectDependencyResult projectLicense;
        /// <summary>
        /// Licence timestamp in DateTime ticks; the property setter also derives ProjectLicenseDate
        /// from it.
        /// </summary>
        private long projectLicenseTimestamp;
        private string renravelStatus;
        private string projectProductIdentifier;
        private SaveModelPromptHelper saveModelPromptHelper;
        /// <summary>
        /// True from the purge confirmation until the deferred purge work finishes; CanPerformPurge
        /// reads it.
        /// </summary>
        private bool purgeInProgress;
        private IPropertiesProviderModelDefinition selectedIdentityModel;
        private PropertyOption selectedIdentityModelIdentifierPropertyOption;
        private PropertyOption selectedIdentityModelUsernamePropertyOption;
        /// <summary>
        /// Target kept between a navigation command and the dialog callback that performs the
        /// navigation.
        /// </summary>
        private IProcessDefinition processToNavigate;
        private ObservableCollection<string> supportedLocales;
        private ObservableCollection<string> supportedSpinners;
        /// <summary>
        /// Process ids that had tracing enabled when LoadTraceProcesses ran. It is kept unfiltered
        /// so UpdatePreferenceSettings can work out which ids were removed.
        /// </summary>
        private IEnumerable<Identifier> debugProcessIds;
        private string buildPath;
        private string diskSpaceAvailable;
        private string diskSpaceUsed;
        private string debugLogPath;
        private string projectLicenseContent;
        /// <summary>
        /// Path of a file that holds a trial licence fetched from the server. While it is
        /// non-empty, GetUpdatedProjectDco stores that file's contents as the licence instead of
        /// ProjectLicenseContent.
        /// </summary>
        private string trialLicenseFile;
        private string registrationFirstName;
        private string registrationLastName;
        private string registrationCompany;
        private string registrationEmail;
        private string registrationActivationId;
        private DateTime projectLicenseDate;
        private IDatabaseSettingsViewModel databaseSettingsViewModel;
        private bool isCalculatingProjectMetrics;
        private ProjectMetrics projectMetrics;
        private int? remainingEvaluationDays;
        private string currentLocale;
        private string currentSpinner;
        private ObservableCollection<string> supportedThemes;
        private string currentTheme;
        private bool isViewElementLevelSecurityEnabled;
        private string currentViewDisplaySize;
        private DelegateCommand purgeCommand;
        private DelegateCommand purgeLogCommand;
        private DelegateCommand removeAllCommand;
        private DelegateCommand<IProcessDefinition> removeTraceProcessCommand;
        private DelegateCommand<IProcessDefinition> navigateToProcessCommand;
        private DelegateCommand<IProcessDefinition> navigateToEntityCommand;
        private DelegateCommand installProjectLicenseCommand;
        private DelegateCommand extendTrialLicenseCommand;
        private DelegateCommand verifyRegistrationCommand;
        private DelegateCommand reregisterCommand;
        private DelegateCommand copyProjectIdentifierToClipboardCommand;
        private DelegateCommand updateApprovedVersionCommand;
        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets or sets the current status of the Renravel log.
        /// </summary>
        /// <value>The current status of the Renravel log.</value>
        public string RenravelStatus
        {
            get
            {
                return renravelStatus;
            }

            set
            {
                // Each setter follows this pattern: ordinal comparison, so only an exact text
                // change notifies, with Changing raised before the store and Changed after it.
                if (string.Equals(renravelStatus, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                renravelStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the directory where the projects is currently built.
        /// </summary>
        public string BuildPath
        {
            get
            {
                return buildPath;
            }

            set
            {
                if (string.Equals(buildPath, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                buildPath = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the product identifier of the current project.
        /// </summary>
        /// <value>The product identifier of the current project.</value>
        public string ProjectProductIdentifier
        {
            get
            {
                return projectProductIdentifier;
            }

            set
            {
                if (string.Equals(projectProductIdentifier, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                projectProductIdentifier = value;
                OnPropertyChanged();
                // The copy command can run only while the identifier is non-empty, so the view
                // must re-query it whenever the value changes.
                CopyProjectIdentifierToClipboardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the debug view remove all button should be displayed.
        /// </summary>
        private bool isRemoveAllButtonVisible;
        /// <summary>
        /// Turned on only when the debug tab is selected (see
        /// HandleSettingsTabControlSelectionChanged).
        /// </summary>
        public bool IsRemoveAllButtonVisible
        {
            get
            {
                return isRemoveAllButtonVisible;
            }

            set
            {
                if (isRemoveAllButtonVisible == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isRemoveAllButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the encryption settings are available.
        /// </summary>
        public bool AreEncryptionSettingsAvailable
        {
            get
            {
                // This and the other availability flags below check only whether the project type
                // is Application; the view uses them to show or hide tabs and sections.
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Returns true if the encryption key was provided otherwise false.
        /// </summary>
        private bool isEncryptionKeyProvided;
        /// <summary>
        /// Set only in Initialize, from whether the stored project encryption key is non-empty.
        /// </summary>
        public bool IsEncryptionKeyProvided
        {
            get
            {
                return isEncryptionKeyProvided;
            }

            private set
            {
                if (isEncryptionKeyProvided == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isEncryptionKeyProvided = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns true if the encryption key has been changed by the user otherwise false.
        /// </summary>
        private bool isEncryptionKeyChanged;
        /// <summary>
        /// Read by HasProjectSettingsChanged, where it alone makes the project count as changed,
        /// and by GetEncryptedProjectEncryptionKey, which encrypts the key only when this is true.
        /// </summary>
        public bool IsEncryptionKeyChanged
        {
            get
            {
                return isEncryptionKeyChanged;
            }

            set
            {
                if (isEncryptionKeyChanged == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isEncryptionKeyChanged = value;
                OnPropertyChanged();
            }
        }  

        /// <summary>
        /// Gets or sets the encryption key.
        /// </summary>
        /// <value>The encryption key</value>
        private SecureString encryptionKey;
        /// <summary>
        /// The getter is private, so only GetUpdatedProjectDco reads the key. SecureString does not
        /// override Equals, so every new instance counts as a change and raises notifications.
        /// </summary>
        public SecureString EncryptionKey {
            private get
            {
                return encryptionKey;
            }

            set
            {
                if (Equals(encryptionKey, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                encryptionKey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the purge previous build command.
        /// </summary>
        public DelegateCommand PurgeCommand
        {
            // Each command property is assigned once in ConfigureCommands; the setter notifies so
            // bindings pick up the instance.
            get
            {
                return purgeCommand;
            }

            set
            {
                if (Equals(purgeCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                purgeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the purge trace log command.
        /// </summary>
        public DelegateCommand PurgeLogCommand
        {
            get
            {
                return purgeLogCommand;
            }

            set
            {
                if (Equals(purgeLogCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                purgeLogCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the remove all diagnostic processes.
        /// </summary>
        public DelegateCommand RemoveAllCommand
        {
            get
            {
                return removeAllCommand;
            }

            set
            {
                if (Equals(removeAllCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                removeAllCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the remove diagnostic process command.
        /// </summary>
        public DelegateCommand<IProcessDefinition> RemoveTraceProcessCommand
        {
            get
            {
                return removeTraceProcessCommand;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(removeTraceProcessCommand, value))
                {
                    // no change
                    return;
                }

                removeTraceProcessCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the view command.
        /// </summary>
        public DelegateCommand<IProcessDefinition> NavigateToProcessCommand
        {
            get
            {
                return navigateToProcessCommand;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(navigateToProcessCommand, value))
                {
                    // no change
                    return;
                }

                navigateToProcessCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the view command.
        /// </summary>
        public DelegateCommand<IProcessDefinition> NavigateToEntityCommand
        {
            get
            {
                return navigateToEntityCommand;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(navigateToEntityCommand, value))
                {
                    // no change
                    return;
                }

                navigateToEntityCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the install project license command.
        /// </summary>
        public DelegateCommand InstallProjectLicenseCommand
        {
            get
            {
                return installProjectLicenseCommand;
            }

            set
            {
                if (Equals(installProjectLicenseCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                installProjectLicenseCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the extend trial license command.
        /// </summary>
        public DelegateCommand ExtendTrialLicenseCommand
        {
            get
            {
                return extendTrialLicenseCommand;
            }

            set
            {
                if (Equals(extendTrialLicenseCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                extendTrialLicenseCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the verify registration command.
        /// </summary>
        public DelegateCommand VerifyRegistrationCommand
        {
            get
            {
                return verifyRegistrationCommand;
            }

            set
            {
                if (Equals(verifyRegistrationCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                verifyRegistrationCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the reregister command.
        /// </summary>
        public DelegateCommand ReregisterCommand
        {
            get
            {
                return reregisterCommand;
            }

            set
            {
                if (Equals(reregisterCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                reregisterCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the copy project identifier to clipboard command.
        /// </summary>
        public DelegateCommand CopyProjectIdentifierToClipboardCommand
        {
            get
            {
                return copyProjectIdentifierToClipboardCommand;
            }

            set
            {
                if (Equals(copyProjectIdentifierToClipboardCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                copyProjectIdentifierToClipboardCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the update approved version command.
        /// </summary>
        public DelegateCommand UpdateApprovedVersionCommand
        {
            get
            {
                return updateApprovedVersionCommand;
            }

            set
            {
                if (Equals(updateApprovedVersionCommand, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                updateApprovedVersionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available identity models.
        /// </summary>
        private ObservableCollection<IPropertiesProviderModelDefinition> identityModels;
        /// <summary>
        /// Assigned by LoadIdentityModels with every model a user identity can be built from,
        /// sorted by name.
        /// </summary>
        public ObservableCollection<IPropertiesProviderModelDefinition> IdentityModels
        {
            get
            {
                return identityModels;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityModels, value))
                {
                    // no change
                    return;
                }

                identityModels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity model that will be used for authentication.
        /// </summary>
        public IPropertiesProviderModelDefinition SelectedIdentityModel
        {
            get
            {
                return selectedIdentityModel;
            }

            set
            {
                if (Equals(selectedIdentityModel, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModel = value;
                OnPropertyChanged();
                // Notifies first and then rebuilds the identifier and username option lists for
                // the new model. Those rebuilds set the dependent selections, and each of those
                // setters triggers further rebuilds.
                HandleSelectedIdentityModelPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity type of the selected identity model.
        /// </summary>
        private IdentityType selectedIdentityType;
        /// <summary>
        /// Derived from the selected model's kind in HandleSelectedIdentityModelPropertyChanged and
        /// saved as text in the identity token.
        /// </summary>
        public IdentityType SelectedIdentityType
        {
            get
            {
                return selectedIdentityType;
            }

            set
            {
                if (selectedIdentityType == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available identity model identifier property options under the selected identity model.
        /// </summary>
        private ObservableCollection<PropertyOption> identityModelIdentifierPropertyOptions;
        public ObservableCollection<PropertyOption> IdentityModelIdentifierPropertyOptions
        {
            get
            {
                return identityModelIdentifierPropertyOptions;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityModelIdentifierPropertyOptions, value))
                {
                    // no change
                    return;
                }

                identityModelIdentifierPropertyOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity model identifier option under the selected identity model.
        /// </summary>
        public PropertyOption SelectedIdentityModelIdentifierPropertyOption
        {
            get
            {
                return selectedIdentityModelIdentifierPropertyOption;
            }

            set
            {
                if (Equals(selectedIdentityModelIdentifierPropertyOption, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelIdentifierPropertyOption = value;
                OnPropertyChanged();
                // The behavior lists are rebuilt in this order. Their filters read the identifier
                // option, which has just been stored, so they must run after the assignment above.
                HandleSelectedIdentityModelIdentifierPropertyOptionChanged();
                HandleSelectedIdentityModelUsernamePropertyOptionChanged();
                HandleSelectedIdentityModelIdentifierPropertyOptionChangedForSecurityGroups();
            }
        }

        /// <summary>
        /// Gets or sets the available identity load identifier behaviors.
        /// </summary>
        private ObservableCollection<ProcessOption> identityLoadIdentifierBehaviors;
        public ObservableCollection<ProcessOption> IdentityLoadIdentifierBehaviors
        {
            get
            {
                return identityLoadIdentifierBehaviors;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityLoadIdentifierBehaviors, value))
                {
                    // no change
                    return;
                }

                identityLoadIdentifierBehaviors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available system identifier behaviors.
        /// </summary>
        private ObservableCollection<ProcessOption> identityLoadSystemIdentifierBehaviors;
        public ObservableCollection<ProcessOption> IdentityLoadSystemIdentifierBehaviors
        {
            get
            {
                return identityLoadSystemIdentifierBehaviors;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityLoadSystemIdentifierBehaviors, value))
                {
                    // no change
                    return;
                }

                identityLoadSystemIdentifierBehaviors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available security group behaviors.
        /// </summary>
        private ObservableCollection<ProcessOption> identityGetSecurityGroupsBehaviors;
        public ObservableCollection<ProcessOption> IdentityGetSecurityGroupsBehaviors
        {
            get
            {
                return identityGetSecurityGroupsBehaviors;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityGetSecurityGroupsBehaviors, value))
                {
                    // no change
                    return;
                }

                identityGetSecurityGroupsBehaviors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity model get security groups behavior.
        /// </summary>
        private ProcessOption selectedIdentityModelGetSecurityGroupsBehavior;
        public ProcessOption SelectedIdentityModelGetSecurityGroupsBehavior
        {
            get
            {
                return selectedIdentityModelGetSecurityGroupsBehavior;
            }

            set
            {
                if (Equals(selectedIdentityModelGetSecurityGroupsBehavior, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelGetSecurityGroupsBehavior = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available identity load username behaviors.
        /// </summary>
        private ObservableCollection<ProcessOption> identityLoadUsernameBehaviors;
        public ObservableCollection<ProcessOption> IdentityLoadUsernameBehaviors
        {
            get
            {
                return identityLoadUsernameBehaviors;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityLoadUsernameBehaviors, value))
                {
                    // no change
                    return;
                }

                identityLoadUsernameBehaviors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity load identifier behavior.
        /// </summary>
        private ProcessOption selectedIdentityModelLoadIdentifierBehavior;
        public ProcessOption SelectedIdentityModelLoadIdentifierBehavior
        {
            get
            {
                return selectedIdentityModelLoadIdentifierBehavior;
            }

            set
            {
                if (Equals(selectedIdentityModelLoadIdentifierBehavior, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelLoadIdentifierBehavior = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity load system identifier behavior.
        /// </summary>
        private ProcessOption selectedIdentityModelLoadSystemIdentifierBehavior;
        public ProcessOption SelectedIdentityModelLoadSystemIdentifierBehavior
        {
            get
            {
                return selectedIdentityModelLoadSystemIdentifierBehavior;
            }

            set
            {
                if (Equals(selectedIdentityModelLoadSystemIdentifierBehavior, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelLoadSystemIdentifierBehavior = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available identity model username property options under the selected identity model.
        /// </summary>
        private ObservableCollection<PropertyOption> identityModelUsernamePropertyOptions;
        public ObservableCollection<PropertyOption> IdentityModelUsernamePropertyOptions
        {
            get
            {
                return identityModelUsernamePropertyOptions;
            }

            set
            {
                OnPropertyChanging();
                if (Equals(identityModelUsernamePropertyOptions, value))
                {
                    // no change
                    return;
                }

                identityModelUsernamePropertyOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity model username option under the selected identity model.
        /// </summary>
        public PropertyOption SelectedIdentityModelUsernamePropertyOption
        {
            get
            {
                return selectedIdentityModelUsernamePropertyOption;
            }

            set
            {
                if (Equals(selectedIdentityModelUsernamePropertyOption, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelUsernamePropertyOption = value;
                OnPropertyChanged();
                // Only the load-username behaviors depend on the username property, so only that
                // list is rebuilt here.
                HandleSelectedIdentityModelUsernameChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected identity model load username behavior.
        /// </summary>
        private ProcessOption selectedIdentityModelLoadUsernameBehavior;
        public ProcessOption SelectedIdentityModelLoadUsernameBehavior
        {
            get
            {
                return selectedIdentityModelLoadUsernameBehavior;
            }

            set
            {
                if (Equals(selectedIdentityModelLoadUsernameBehavior, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                selectedIdentityModelLoadUsernameBehavior = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the project supports authorization.
        /// </summary>
        public bool ProjectSupportsAuthorization
        {
            get
            {
                // Both conditions are required; GetUpdatedProjectDco, PerformCommitChanges and the
                // security-groups list all depend on this flag.
                return ProjectDefinition.Current.UsesAuthorization
                    && ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Gets or sets the available disk space on the drive where the project is built.
        /// </summary>
        public string DiskSpaceAvailable
        {
            get
            {
                return diskSpaceAvailable;
            }

            set
            {
                if (string.Equals(diskSpaceAvailable, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                diskSpaceAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the disk space consumed by the project.
        /// </summary>
        public string DiskSpaceUsed
        {
            get
            {
                return diskSpaceUsed;
            }

            set
            {
                if (string.Equals(diskSpaceUsed, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                diskSpaceUsed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a path to the current debug log.
        /// </summary>
        public string DebugLogPath
        {
            get
            {
                return debugLogPath;
            }

            set
            {
                if (string.Equals(debugLogPath, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                debugLogPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether a project license exist.
        /// </summary>
        public bool IsProjectLicenseInstalled
        {
            get
            {
                // Derived from ProjectLicenseContent, so that setter also raises notifications for
                // this property.
                return projectLicenseContent.IsNotEmpty();
            }
        }

        /// <summary>
        /// Gets or sets the project license content.
        /// </summary>
        public string ProjectLicenseContent
        {
            get
            {
                return projectLicenseContent;
            }

            set
            {
                if (string.Equals(projectLicenseContent, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                // IsProjectLicenseInstalled has no setter of its own, so its notifications are
                // raised here around the content change.
                OnPropertyChanging(nameof(IsProjectLicenseInstalled));
                OnPropertyChanging();
                projectLicenseContent = value;
                OnPropertyChanged(nameof(IsProjectLicenseInstalled));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the trial license file.
        /// </summary>
        public string TrialLicenseFile
        {
            get
            {
                return trialLicenseFile;
            }

            set
            {
                if (string.Equals(trialLicenseFile, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                trialLicenseFile = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the first name for registration email.
        /// </summary>
        public string RegistrationFirstName
        {
            get
            {
                return registrationFirstName;
            }

            set
            {
                if (string.Equals(registrationFirstName, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                registrationFirstName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the last name for registration email.
        /// </summary>
        public string RegistrationLastName
        {
            get
            {
                return registrationLastName;
            }

            set
            {
                if (string.Equals(registrationLastName, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                registrationLastName = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the company name for registration email.
        /// </summary>
        public string RegistrationCompany
        {
            get
            {
                return registrationCompany;
            }

            set
            {
                if (string.Equals(registrationCompany, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                registrationCompany = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the company email for registration.
        /// </summary>
        public string RegistrationEmail
        {
            get
            {
                return registrationEmail;
            }

            set
            {
                if (string.Equals(registrationEmail, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                registrationEmail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the activation ID from the email
        /// </summary>
        public string RegistrationActivationId
        {
            get
            {
                return registrationActivationId;
            }

            set
            {
                if (string.Equals(registrationActivationId, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                registrationActivationId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets when the project license was last modified.
        /// </summary>
        /// <value>The last modified timestamp.</value>
        public long ProjectLicenseTimestamp
        {
            get
            {
                return projectLicenseTimestamp;
            }

            set
            {
                if (projectLicenseTimestamp == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                projectLicenseTimestamp = value;
                OnPropertyChanged();

                // Converts the stored ticks into a DateTime for display; ticks taken from
                // DateTime.Now.Ticks in InstallLicense turn back into that same local moment.
                ProjectLicenseDate = new DateTime(ProjectLicenseTimestamp);
            }
        }

        /// <summary>
        /// Gets or sets when the project license was last modified.
        /// </summary>
        /// <value>The last modified timestamp.</value>
        public DateTime ProjectLicenseDate
        {
            get
            {
                return projectLicenseDate;
            }

            private set
            {
                if (DateTime.Equals(projectLicenseDate, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                projectLicenseDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                // Version of the running application, as opposed to ApprovedVersion, which is the
                // version recorded in the project.
                return Settings.Current.RenravelVersion;
            }
        }

        /// <summary>
        /// Gets the approved version of the project.
        /// </summary>
        public string ApprovedVersion
        {
            get
            {
                return ProjectDefinition.Current.RenravelVersion;
            }
        }

        /// <summary>
        /// Gets the project name.
        /// </summary>
        public string ProjectName
        {
            get
            {
                // Group and name joined by a single space.
                return string.Format("{0} {1}", ProjectDefinition.Current.Group, ProjectDefinition.Current.Name);
            }
        }

        /// <summary>
        /// Gets a collection of all the resolved dependencies.
        /// </summary>
        public ObservableCollection<DependencyViewItem> Dependencies
        {
            get
            {
                return dependencies;
            }
        }

        /// <summary>
        /// Gets or sets the debug mode enabled/disabled state.
        /// </summary>
        /// <value>True if debug mode is enabled otherwise false.</value>
        public bool IsDebugModeOn
        {
            get
            {
                return isDebugModeOn;
            }

            set
            {
                if (isDebugModeOn == value)
                {
                    return;
                }

                OnPropertyChanging();
                isDebugModeOn = value;
                OnPropertyChanged();
                // Marks an edit that UpdatePreferenceSettings must save; the other preference
                // setters do the same.
                isUpdated = true;
            }
        }

        /// <summary>
        /// Gets or sets the preview auto refresh state.
        /// </summary>
        /// <value>True if the view preview should automatically refresh when the view changes otherwise false.</value>
        public bool IsPreviewAutoRefreshed
        {
            get
            {
                return isPreviewRefreshed;
            }

            set
            {
                if (isPreviewRefreshed == value)
                {
                    return;
                }

                OnPropertyChanging();
                isPreviewRefreshed = value;
                OnPropertyChanged();
                isUpdated = true;
            }
        }

        /// <summary>
        /// Gets or sets the performance mode enabled/disabled state.
        /// </summary>
        /// <value>True if perfomance mode is turned on otherwise false.</value>
        public bool IsPerformanceModeOn
        {
            get
            {
                return isPerformanceModeOn;
            }

            set
            {
                if (isPerformanceModeOn == value)
                {
                    return;
                }

                OnPropertyChanging();
                isPerformanceModeOn = value;
                OnPropertyChanged();
                isUpdated = true;
            }
        }

        /// <summary>
        /// Gets or sets a flag which indicates whether the previous installation should be copied to the new version dir
        /// </summary>
        /// <value>True if the installation should be copied otherwise false.</value>
        public bool ShouldCopyPreviousBuild
        {
            get
            {
                return shouldCopyPreviousBuild;
            }

            set
            {
                if (shouldCopyPreviousBuild == value)
                {
                    return;
                }

                OnPropertyChanging();
                shouldCopyPreviousBuild = value;
                OnPropertyChanged();
                isUpdated = true;
            }
        }

        /// <summary>
        /// Gets a collection of trace processes.
        /// </summary>
        public ObservableCollection<IProcessDefinition> DiagnosticProcesses
        {
            get
            {
                return debugProcesses;
            }
        }

        /// <summary>
        /// Gets or sets the database settings view model.
        /// </summary>
        public IDatabaseSettingsViewModel DatabaseSettingsViewModel
        {
            get
            {
                return databaseSettingsViewModel;
            }

            set
            {
                if (Equals(databaseSettingsViewModel, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                databaseSettingsViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the database tab.
        /// </summary>
        public bool ShowDatabaseTab
        {
            get
            {
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the identity settings in settings.
        /// </summary>
        public bool ShowIdentitySettings
        {
            get
            {
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the license tab.
        /// </summary>
        public bool ShowLicenseTab
        {
            get
            {
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Gets a value indicating whether project metrics are available.
        /// </summary>
        public bool AreProjectMetricsAvailable
        {
            get
            {
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Gets a value indicating whether project metrics are being calculated.
        /// </summary>
        public bool IsCalculatingProjectMetrics
        {
            get
            {
                return isCalculatingProjectMetrics;
            }

            private set
            {
                if (isCalculatingProjectMetrics == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isCalculatingProjectMetrics = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the project metrics.
        /// </summary>
        public ProjectMetrics ProjectMetrics
        {
            get
            {
                return projectMetrics;
            }

            set
            {
                if (Equals(projectMetrics, value))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                projectMetrics = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether project licensing is available.
        /// </summary>
        public bool IsProjectLicensingAvailable
        {
            get
            {
                return ProjectDefinition.Current.ProjectType == ProjectType.Application;
            }
        }

        /// <summary>
        /// Returns true if the extend tiral license is available otherwise false.
        /// </summary>
        private bool isExtendTrialLicenseAvailable;
        public bool IsExtendTrialLicenseAvailable
        {
            get
            {
                return isExtendTrialLicenseAvailable;
            }

            set
            {
                if (isExtendTrialLicenseAvailable == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isExtendTrialLicenseAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the project uses a trial license, expired or otherwise.
        /// </summary>
        /// <value>True if the project is using a trial license otherwise false.</value>
        public bool IsTrialLicense
        {
            get
            {
                return isTrialLicense;
            }

            set
            {
                if (isTrialLicense == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isTrialLicense = value;
                OnPropertyChanged();
                ExtendTrialLicenseCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets the number of days remaining in the evaluation period.
        /// </summary>
        /// <value>The number of days remaining in the evalualtion period.</value>
        public int? RemainingEvaluationDays
        {
            get
            {
                return remainingEvaluationDays;
            }

            set
            {
                OnPropertyChanging();
                if (Nullable.Equals(remainingEvaluationDays, value))
                {
                    // no change
                    return;
                }

                remainingEvaluationDays = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a list of supported locales.
        /// </summary>
        public ObservableCollection<string> SupportedLocales
        {
            get
            {
                // Built on first read from the locale provider enumeration in the project's
                // context. If the scan finds no locales, the cache stays empty and the scan runs
                // again on the next read.
                if (supportedLocales.IsNullOrEmpty())
                {
                    var result = new List<string>();

                    IEnumerationEntityDefinition localeProviderEntity
                            = EntityDefinitionService.Current.FindMostDerivedEntity(Settings.Current.LocaleProviderEntityName, ProjectDefinition.Current.Context)
                                    as IEnumerationEntityDefinition;
                    if (localeProviderEntity != null)
                    {
                        // Entries that lack the configured locale property, or whose value is
                        // empty, are skipped; the rest are sorted with the default string
                        // comparer.
                        foreach (EnumerationEntry item in localeProviderEntity.EnumerationEntries)
                        {
                            string locale;
                            if (item.DataValues.TryGetValue(Settings.Current.LocaleProviderEntityPropertyName, out locale))
                            {
                                if (locale.IsNotEmpty())
                                {
                                    result.Add(locale);
                                }
                            }
                        }
                    }

                    result.Sort();

                    supportedLocales = result.ToObservable();
                }

                return supportedLocales;
            }
        }

        /// <summary>
        /// Gets or sets the current locale.
        /// </summary>
        public string CurrentLocale
        {
            get
            {
                return currentLocale;
            }

            set
            {
                if (string.Equals(currentLocale, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                currentLocale = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the current spinner.
        /// </summary>
        public string CurrentSpinner
        {
            get
            {
                return currentSpinner;
            }

            set
            {
                if (string.Equals(currentSpinner, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                currentSpinner = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a list of supported themes.
        /// </summary>
        public ObservableCollection<string> SupportedThemes
        {
            get
            {
                return supportedThemes;
            }

            // Assigned from a background task in Initialize once GetSupportedThemes returns.
            private set
            {
                OnPropertyChanging();
                if (Equals(supportedThemes, value))
                {
                    // no change
                    return;
                }

                supportedThemes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a list of supported spinners.
        /// </summary>
        public ObservableCollection<string> SupportedSpinners
        {
            get
            {
                // Built the same way as SupportedLocales, but from the spinner provider
                // enumeration and its configured property.
                if (supportedSpinners.IsNullOrEmpty())
                {
                    var result = new List<string>();

                    IEnumerationEntityDefinition spinnerProviderEntity
                            = EntityDefinitionService.Current.FindMostDerivedEntity(Settings.Current.SpinnerProviderEntityName, ProjectDefinition.Current.Context)
                                    as IEnumerationEntityDefinition;
                    if (spinnerProviderEntity != null)
                    {
                        foreach (EnumerationEntry item in spinnerProviderEntity.EnumerationEntries)
                        {
                            string spinner;
                            if (item.DataValues.TryGetValue(Settings.Current.SpinnerProviderEntityPropertyName, out spinner))
                            {
                                if (spinner.IsNotEmpty())
                                {
                                    result.Add(spinner);
                                }
                            }
                        }
                    }

                    result.Sort();

                    supportedSpinners = result.ToObservable();
                }

                return supportedSpinners;
            }
        }

        /// <summary>
        /// Gets or sets the current theme.
        /// </summary>
        public string CurrentTheme
        {
            get
            {
                return currentTheme;
            }

            set
            {
                if (string.Equals(currentTheme, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                currentTheme = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether view element level security is enabled in the project.
        /// </summary>
        public bool IsViewElementLevelSecurityEnabled
        {
            get
            {
                return isViewElementLevelSecurityEnabled;
            }

            set
            {
                if (isViewElementLevelSecurityEnabled == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isViewElementLevelSecurityEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the project is not located on a local drive.
        /// </summary>
        public bool IsProjectInVersionControl
        {
            get
            {
                // Any location type other than the local file system counts as version control.
                return !(ProjectDefinition.Current.ProjectDco.LocationDco.LocationType == LocationType.LocalFileSystem);
            }
        }

        /// <summary>
        /// Gets a list of all available view display sizes.
        /// </summary>
        public ObservableCollection<string> AvailableViewDisplaySizes
        {
            get
            {
                if (availableViewDisplaySizes.IsNullOrEmpty())
                {
                    // Sorted as strings, so the order is text order, not numeric order.
                    availableViewDisplaySizes = settings.AvailableViewDisplaySizes.OrderBy(displaySize => displaySize).ToObservable();
                }

                return availableViewDisplaySizes;
            }
        }

        /// <summary>
        /// Gets or sets the current view display size.
        /// </summary>
        public string CurrentViewDisplaySize
        {
            get
            {
                return currentViewDisplaySize;
            }

            set
            {
                if (string.Equals(currentViewDisplaySize, value, StringComparison.Ordinal))
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                currentViewDisplaySize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the debugger is enabled.
        /// </summary>
        /// <value>True if the debugger is enabled otherwise false.</value>
        public bool IsDebuggerEnabled
        {
            get
            {
                return isDebuggerEnabled;
            }

            set
            {
                if (isDebuggerEnabled == value)
                {
                    // no change
                    return;
                }

                OnPropertyChanging();
                isDebuggerEnabled = value;
                OnPropertyChanged();
                isUpdated = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether application is the approved version.
        /// </summary>
        public bool IsApprovedVersion
        {
            get
            {
                // Asks the location service whether the minor versions match; IsSameVersion below
                // asks whether the versions match, and the update command is enabled only when
                // that is false.
                return ProjectLocationService.Current.DoRenravelMinorVersionsMatch(ApprovedVersion, ApplicationVersion);
            }
        }

        /// <summary>
        /// Gets a value indicating whether application version is the same as the approved version.
        /// </summary>
        public bool IsSameVersion
        {
            get
            {
                return ProjectLocationService.Current.DoRenravelVersionsMatch(ApprovedVersion, ApplicationVersion);
            }
        }

        /// <summary>
        /// Gets the save model prompt helper.
        /// </summary>
        private SaveModelPromptHelper SaveModelPromptHelper
        {
            // Created on first use so the region manager is needed only when an approved-version
            // update is requested.
            get { return saveModelPromptHelper ?? (saveModelPromptHelper = new SaveModelPromptHelper(regionManager)); }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class.
        /// </summary>
        /// <param name="view">The view to associate with this view model.</param>          
        /// <param name="settings">The settings</param>
        /// <param name="regionManager">The region manager.</param>
        public SettingsViewModel(ISettingsView view,
                ISettings settings,
                IRegionManager regionManager)
            : base(view, false)
        {
            // Both collections exist before PerformInitialize because the commands and background
            // tasks it starts read and fill them.
            dependencies = new ObservableCollection<DependencyViewItem>();
            debugProcesses = new ObservableCollection<IProcessDefinition>();

            this.settings = settings;
            this.regionManager = regionManager;

            PerformInitialize();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Handles the settings tab control selection changed.
        /// </summary>
        /// <param name="newTabItem">The new tab item.</param>
        /// <param name="oldTabItem">The old tab item.</param>
        public void HandleSettingsTabControlSelectionChanged(TabItem newTabItem, TabItem oldTabItem)
        {
            // The debug tab is recognized by its element name, so renaming that tab in the view
            // turns the Remove All button off.
            if (newTabItem is not null && newTabItem.Name == "SettingsDebugTabItem")
            {
                IsRemoveAllButtonVisible = true;
                return;
            }

            IsRemoveAllButtonVisible = false;
            OnPropertyChanged(nameof(IsRemoveAllButtonVisible));
        }

        /// <summary>
        /// Commits the changes in the <c>DataEditorViewModel</c>.
        /// </summary>
        public override void CommitChanges()
        {
            try
            {
                // Project-level changes need a save to the project location; with no such change,
                // PerformCommitChanges still runs to store preferences and close the view.
                if (HasProjectSettingsChanged())
                {
                    // Nothing is saved when the local project is not the latest version; the
                    // dialog is shown and the view stays open with its edits.
                    if (!ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current))
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Ok,
                                "The project settings cannot be updated.",
                                "The project is not the latest version. Sync this project and try again.");
                    }
                    else
                    {
                        // Switching element-level security touches every view and element pack, so
                        // all of them must be available for checkout. The save then happens only
                        // in HandleViewElementSecurityChanged, after the user confirms.
                        if (ProjectSupportsAuthorization && (IsViewElementLevelSecurityEnabled != ProjectDefinition.Current.IsViewElementLevelSecurityEnabled))
                        {
                            List<IModelDefinition> allViews = new List<IModelDefinition>();
                            allViews.AddRange(ViewDefinitionService.Current.RetrieveDefinitions(ProjectDefinition.Current.Context));
                            allViews.AddRange(ViewElementPackDefinitionService.Current.RetrieveDefinitions(ProjectDefinition.Current.Context));

                            if (ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, allViews).Values.ToList().Any(versionControlStatusInfo => !versionControlStatusInfo.VersionControlStatus.IsAvailableForCheckout()))
                            {
                                ConfirmationDialogService.Current.Show(
                                        ConfirmationType.Ok,
                                        "View element level security cannot be updated.",
                                        "There are views or element packs with pending changes in the project.");
                            }
                            else
                            {
                                string message, detail;

                                if (IsViewElementLevelSecurityEnabled)
                                {
                                    message = "Are you sure you want to enable element level security?";
                                    detail = "This will enable security at the element level for all secured views.";
                                }
                                else
                                {
                                    message = "Are you sure you want to disable element level security?";
                                    detail = "This will remove security at the element level for all secured views.";
                                }

                                ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, message, detail, HandleViewElementSecurityChanged);
                            }
                        }
                        else
                        {
                            PerformCommitChanges();
                        }
                    }
                }
                else
                {
                    PerformCommitChanges();
                }
            }
            catch (Exception ex)
            {
                // The type name is fetched inside ExceptionLogger.Try so the original exception
                // can still be logged and rethrown if that lookup fails.
                string typeFullName = ExceptionLogger.Try(() => GetType().Name);
                ExceptionLogger.LogException(ex, "committing changes in [{0}]", typeFullName);
                throw;
            }
        }

        /// <summary>
        /// Commits the changes in the element.
        /// </summary>
        protected void PerformProjectCommitChanges()
        {
            // Used by the trial-licence path. Unlike PerformCommitChanges it neither stores
            // preferences nor closes the view. wasUpdated starts true, so the committed event also
            // fires when nothing changed.
            try
            {
                var wasUpdated = true;
                if (HasProjectSettingsChanged())
                {
                    ProjectDco projectDco = GetUpdatedProjectDco();
                    wasUpdated = ProjectLocationService.Current.TryUpdateProjectSettings(ProjectDefinition.Current, projectDco);
                    if (!wasUpdated)
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Ok,
                            "The project settings cannot be updated.",
                            "Updating the project failed.");
                    }
                }

                if (wasUpdated)
                {
                    var eventArgs = new DataEditorEventArgs(this);
                    OnChangesCommitted(eventArgs);
                }
            }
            catch (Exception ex)
            {
                string typeFullName = ExceptionLogger.Try(() => GetType().Name);
                ExceptionLogger.LogException(ex, "committing changes in [{0}]", typeFullName);
                throw;
            }
        }

        /// <summary>
        /// Commits the changes in the element.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            try
            {
                var projectWasUpdated = true;
                if (HasProjectSettingsChanged())
                {
                    using (Infrastructure.UserInterface.WaitCursor.StartWait())
                    {
                        ProjectDco projectDco = GetUpdatedProjectDco();
                        // Compared before the project is updated, so the flag captures the
                        // difference against the settings as they were before this commit.
                        bool isSecurityChanged = ProjectDefinition.Current.IsViewElementLevelSecurityEnabled != IsViewElementLevelSecurityEnabled;
                        projectWasUpdated = ProjectLocationService.Current.TryUpdateProjectSettings(ProjectDefinition.Current, projectDco);
                        // Views are rewritten only after the project save succeeded, and only for
                        // projects that support authorization.
                        if (projectWasUpdated && ProjectSupportsAuthorization && isSecurityChanged)
                        {
                            UpdateProjectSecurity();
                        }
                    }

                    if (!projectWasUpdated)
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Ok,
                            "The project settings cannot be updated.",
                            "Updating the project failed.");
                    }
                }

                // Preferences are saved, the committed event raised and the view closed only on
                // success; after a failed save the view stays open with the user's edits.
                if (projectWasUpdated)
                {
                    UpdatePreferenceSettings();
                    DataEditorEventArgs eventArgs = new DataEditorEventArgs(this);
                    OnChangesCommitted(eventArgs);
                    if (CloseCommand.CanExecute())
                    {
                        CloseCommand.Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                string typeFullName = ExceptionLogger.Try(() => GetType().Name);
                ExceptionLogger.LogException(ex, "committing changes in [{0}]", typeFullName);
                throw;
            }
        }

        /// <summary>
        /// Initializes member variables of the class.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // BuildPath is set here, before the background tasks start, because CalculateDiskSpace
            // measures free space on that path.
            BuildPath = ProjectDefinition.Current.GetBuildPath();
            DebugLogPath = settings.UserSettings.TracingLogFilePath;
            IsDebugModeOn = settings.UserSettings.BuildMode == ProjectBuildMode.Debug;
            IsPerformanceModeOn = settings.UserSettings.GetPerformanceOverlayEnabled();
            ShouldCopyPreviousBuild = settings.UserSettings.CopyPreviousBuild;
            IsDebuggerEnabled = settings.UserSettings.IsDebuggerEnabled;
            IsPreviewAutoRefreshed = settings.UserSettings.GetAutoRefreshViewPreview();
            CurrentLocale = ProjectDefinition.Current.DisplaySettings.DefaultLocale;
            CurrentTheme = ProjectDefinition.Current.DisplaySettings.DefaultTheme;
            CurrentSpinner = ProjectDefinition.Current.DisplaySettings.DefaultSpinner;
            CurrentViewDisplaySize = ProjectDefinition.Current.DisplaySettings.DefaultViewSize;
            IsViewElementLevelSecurityEnabled = ProjectDefinition.Current.IsViewElementLevelSecurityEnabled;
            IsEncryptionKeyProvided = ProjectDefinition.Current.ProjectEncryptionKey.IsNotEmpty();
            // The stored key text is wrapped in a SecureString. Unless the user changes it,
            // GetEncryptedProjectEncryptionKey writes the same text back.
            EncryptionKey = ProjectDefinition.Current.ProjectEncryptionKey.ConvertToSecureString();

            // The database settings view model is created per settings view and disposed by
            // ReleaseDatabaseSettingsResources through CleanupActions.
            DatabaseSettingsViewModel = ServiceFactory.Current.Create<IDatabaseSettingsViewModel>();
            DatabaseSettingsViewModel.IsDatabaseEnabled = ProjectDefinition.Current.IsDatabaseEnabled;

            CleanupActions.Add(ReleaseDatabaseSettingsResources);

            // The tasks below run independently, and their order of completion is not fixed.
            // Results appear as they arrive, and most are applied through the Dispatcher.
            BackgroundTaskUtil.ExecuteAsync(() =>
            {
                SupportedThemes = GetSupportedThemes();
                OnPropertyChanged(nameof(SupportedThemes));
            });

            // calculate disk space asynchronously
            //
            BackgroundTaskUtil.ExecuteAsync(CalculateDiskSpace);
            BackgroundTaskUtil.ExecuteAsync(CalculateDiskSpaceUsed);
            BackgroundTaskUtil.ExecuteAsync(LoadTraceProcesses);

            // calculate project metrics asynchronously
            //
            BackgroundTaskUtil.ExecuteAsync(CalculateProjectMetrics);

            // read project dependencies in the background
            //
            BackgroundTaskUtil.ExecuteAsync(ReadPackageDependencies);
            BackgroundTaskUtil.ExecuteAsync(ReadProjectLicense);
            BackgroundTaskUtil.ExecuteAsync(RetrieveProjectProductIdentifier);
            BackgroundTaskUtil.ExecuteAsync(LoadRegistrationInformation);
            BackgroundTaskUtil.ExecuteAsync(LoadIdentityModels);

            // Shows the logger data provider's text, or empty text when no provider is set.
            RenravelStatus = ExceptionLogger.LoggerDataProvider != null ? ExceptionLogger.LoggerDataProvider.Data.ToString() : string.Empty;

            // The setters above marked isUpdated while seeding values; clearing it makes only
            // later user edits count.
            isUpdated = false;
        }

        /// <summary>
        /// Configures the commands in the <c>ViewModel</c>.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // Commands given a CanExecute method are re-queried through the RaiseCanExecuteChanged
            // calls spread through this class.
            PurgeCommand = new DelegateCommand(PerformPurge, CanPerformPurge);
            RemoveAllCommand = new DelegateCommand(PerformRemoveAll, CanRemoveAll);
            PurgeLogCommand = new DelegateCommand(PerformPurgeLog);
            RemoveTraceProcessCommand = new DelegateCommand<IProcessDefinition>(PerformRemoveTrace);
            NavigateToProcessCommand = new DelegateCommand<IProcessDefinition>(PerformNavigateToProcess);
            NavigateToEntityCommand = new DelegateCommand<IProcessDefinition>(PerformNavigateToEntity);
            InstallProjectLicenseCommand = new DelegateCommand(PerformInstallProjectLicense, CanInstallProjectLicense);
            CopyProjectIdentifierToClipboardCommand = new DelegateCommand(PerformCopyProjectIdentifierToClipboard, CanCopyProjectIdentifierToClipboard);
            UpdateApprovedVersionCommand = new DelegateCommand(PerformUpdateApprovedVersion, CanPerformUpdateApprovedVersion);
            ExtendTrialLicenseCommand = new DelegateCommand(PerformExtendTrialLicense, CanExtendTrialLicense);
            VerifyRegistrationCommand = new DelegateCommand(PerformActivateRenravel);
            ReregisterCommand = new DelegateCommand(PerformReregister);
        }

        /// <summary>
        /// Handles the purge confirmation result.
        /// </summary>
        /// <param name="confirmationResult">The confirmation result.</param>
        protected void HandlePurgeConfirmationResult(ConfirmationResult confirmationResult)
        {
            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                using (Infrastructure.UserInterface.WaitCursor.StartWait())
                {
                    // The flag is set before the work is deferred, so purge is disabled until the
                    // background Dispatcher action has finished.
                    purgeInProgress = true;
                    PurgeCommand.RaiseCanExecuteChanged();
                    Dispatcher.ExecAction(
                        System.Windows.Threading.DispatcherPriority.Background,
                        () =>
                            {
                                // The previous build status is reset before the directory is
                                // cleared. The preview output is deleted too.
                                BuildService.Current.ResetPreviousBuildStatus(ProjectDefinition.Current);
                                BuildService.Current.ClearBuildDirectory(
                                    ProjectDefinition.Current,
                                    removePreview: true);

                                // Both figures are measured again after the build directory is
                                // cleared, which also re-enables purge once usage is above 0.
                                CalculateDiskSpaceUsed();
                                CalculateDiskSpace();
                                purgeInProgress = false;
                                PurgeCommand.RaiseCanExecuteChanged();
                            });
                }
            }
        }

        /// <summary>
        /// Handles the purge log confirmation result.
        /// </summary>
        /// <param name="confirmationResult">The confirmation result.</param>
        protected void HandlePurgeLogConfirmationResult(ConfirmationResult confirmationResult)
        {
            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                using (Infrastructure.UserInterface.WaitCursor.StartWait())
                {
                    try
                    {
                        // Order: execution-service cleanup, then the log file is deleted, then
                        // PrepareTraceLogFile sets up the trace log again. Only an IOException is
                        // turned into a dialog; any other exception propagates.
                        ProcessDefinitionExecutionService.Current.PerformCleanup();
                        FileSystemAccessService.Current.DeleteFile(settings.UserSettings.TracingLogFilePath);
                        settings.UserSettings.PrepareTraceLogFile();
                    }
                    catch (IOException)
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Ok,
                            "The trace log cannot be purged at his time.",
                            "The log file is currently in use.");
                    }
                }
            }
        }
        /// <summary>
        /// Divides by 1024 until the value drops below 1024 and prints up to two decimals.
        /// Examples: 1536 becomes "1.5 KB", 5368709120 becomes "5 GB", and exactly 1024 stays "1024
        /// B" because the loop starts only above 1024.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] suffix = { " B", " KB", " MB", " GB", " TB" };
            int i = 0;
            double dblSByte = bytes;
            if (bytes > 1024)
            {
                i = 0;
                for (var longBytes = bytes; longBytes / 1024 > 0; longBytes /= 1024)
                {
                    // The division uses the integer part left by the previous step: 1572864 gives
                    // 1536, then 1.5 with suffix index 2, so "1.5 MB".
                    dblSByte = longBytes / 1024.0;
                    i++;
                }
            }

            return string.Format("{0:0.##}{1}", dblSByte, suffix[i]);
        }

        /// <summary>
        /// Posts the registration details to the licence server and writes the reply body to
        /// licenseFile. The details come from the registry values that StoreRegistrationSettings
        /// and ActivateRenravel write, not from the view model's properties. Missing values are
        /// sent as empty strings.
        /// </summary>
        private async static Task RemoteRegisterRenravel(string licenseFile, string productId, string groupName, string projectName)
        {
            // The handler and the HttpClient are disposed when the request ends, whether or not it
            // succeeded.
            using (var handler = new RegistrationVerificationService.CustomDelegatingHandler())
            using (var httpClient = HttpClientFactory.Create(handler))
            {
                var command = string.Empty;
                using (RegistryKey registrationKeyClear = Registry.CurrentUser.OpenSubKey(@"Software\Renravel\Registration"))
                {
                    var company = registrationKeyClear.GetValue("Company", string.Empty).ToString();
                    var firstName = registrationKeyClear.GetValue("FirstName", string.Empty).ToString();
                    var lastName = registrationKeyClear.GetValue("LastName", string.Empty).ToString();
                    var emailAddress = registrationKeyClear.GetValue("EmailAddress", string.Empty).ToString();
                    // The seven values go in fixed order: company, first name, last name, email,
                    // product id, group and project name. PostAsJsonAsync sends the whole text as
                    // one JSON string value.
                    command = string.Format(@"[""{0}"",""{1}"",""{2}"",""{3}"",""{4}"",""{5}"",""{6}""]",
                        company, firstName, lastName, emailAddress, productId, groupName, projectName);
                }

                // The base address and the route are joined directly, so the configured base
                // address must end with a separator.
                var uri = string.Format(
                    "{0}{1}",
                    Settings.Current.LicenseServerBaseAddress,
                    "api/ExtendTrialLicense/");
                HttpResponseMessage licenseResponse = await httpClient.PostAsJsonAsync(uri, command);
                if (licenseResponse.IsSuccessStatusCode)
                {
                    HttpContent result = licenseResponse.Content;
                    await result.ReadAsStringAsync();
                    // FileMode.Create replaces any earlier contents of the licence file with the
                    // response body.
                    using (var fileStream = new FileStream(licenseFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await result.CopyToAsync(fileStream).ContinueWith(copyTask =>
                        {
                            fileStream.Close();
                        });
                    }
                }
                else
                {
                    // On a non-success status, the file written above is left as it was.
                    ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    "Unable to extend trial license at this time.",
                    "Extending Trial License failed.");
                }
            }
        }

        /// <summary>
        /// Reports a failure to extend the trial license.
        /// </summary>
        /// <param name="exception">The exception that occurred.</param>
        private static void HandleExtendTrialLicenseFailure(Exception exception)
        {
            // Runs when the background extension fails. It must end the wait cursor started in
            // ExtendTrialLicenseConfirmationResult because the success callback will not run.
            ConfirmationDialogService.Current.Show(
                ConfirmationType.Ok,
                "Unable to extend trial license at this time.",
                "Extending Trial License failed: " + exception.Message);
            Infrastructure.UserInterface.WaitCursor.EndWait();
        }
        
        /// <summary>
        /// Returns an updated project DCO.
        /// </summary>
        /// <returns>The updated project DCO.</returns>
        private ProjectDco GetUpdatedProjectDco()
        {
            // Works on a clone, so the live project definition keeps its values until
            // TryUpdateProjectSettings accepts the new ones.
            ProjectDco result = ProjectDefinition.Current.ProjectDco.Clone() as ProjectDco;

            result.DefaultLocale = CurrentLocale;
            result.DefaultTheme = CurrentTheme;
            result.DefaultSpinner = CurrentSpinner;
            result.DefaultViewSize = CurrentViewDisplaySize;
            result.IsDatabaseEnabled = DatabaseSettingsViewModel.IsDatabaseEnabled;
            result.ProjectEncryptionKey = GetEncryptedProjectEncryptionKey(EncryptionKey, IsEncryptionKeyChanged);

            // For projects without authorization, the clone keeps the stored security value.
            if (ProjectSupportsAuthorization)
            {
                result.IsViewElementLevelSecurityEnabled = IsViewElementLevelSecurityEnabled;
            }

            if (IsProjectLicensingAvailable)
            {
                // A licence fetched into TrialLicenseFile takes precedence over the in-memory
                // content, and is read as base64 like an installed licence.
                if (TrialLicenseFile.IsNotEmpty())
                {
                    result.ProjectLicenseContent = FileSystemAccessService.Current.ReadAllToBase64String(TrialLicenseFile);
                }
                else
                {
                    result.ProjectLicenseContent = ProjectLicenseContent;
                }

                result.ProjectLicenseContentTimestamp = ProjectLicenseTimestamp;
            }

            // Every selected identity option of a selected identity model is dereferenced here.
            // The options are set by LoadIdentityModels, which runs in the background, so a commit
            // expects that load to have finished. Without an identity model the stored identity
            // settings are kept as they are.
            result.IdentityTokenDco = SelectedIdentityModel == null ? ProjectDefinition.Current.IdentityTokenSetting.IdentityTokenDco : new IdentityTokenDco
            {
                IdentifierPropertyId = SelectedIdentityModelIdentifierPropertyOption.Id,
                LoadIdentifierBehaviorId = SelectedIdentityModelLoadIdentifierBehavior.Id,
                LoadSystemIdentifierBehaviorId = SelectedIdentityModelLoadSystemIdentifierBehavior.Id,
                LoadUsernameBehaviorId = SelectedIdentityModelLoadUsernameBehavior.Id,
                GetSecurityGroupsBehaviorId = SelectedIdentityModelGetSecurityGroupsBehavior.Id,
                ModelId = SelectedIdentityModel.Id,
                UsernamePropertyId = SelectedIdentityModelUsernamePropertyOption.Id,
                Type = Convert.ToString(SelectedIdentityType),
                IsDefaultUser =
                    EntityDefinitionService.Current.FindByName("User", OperatingContext)
                                                   .Id == SelectedIdentityModel.Id
            };

            return result;
        }

        /// <summary>
        /// Activates renravel using product id.
        /// </summary>
        /// <param name="activationId">The Activation Id emailed to the customer.</param>
        /// <param name="email">The email address the activation code is associated with.</param>
        private void ActivateRenravel(string activationId, string email)
        {
            // Runs on a background thread (see RegisterRenravel), so the wait cursor is started
            // and ended inside this method.
            Infrastructure.UserInterface.WaitCursor.StartWait();
            
            var result = RegistrationVerificationService.Current.ActivateRenravel(
                RegistrationCompany.Trim(),
                RegistrationFirstName.Trim(),
                RegistrationLastName.Trim(),
                activationId.Trim(),
                email.Trim());
            if (result.IsSuccessStatusCode)
            {
                using (RegistryKey registrationKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
                {
                    // Stores both the plain activation id and an encrypted copy;
                    // CanExtendTrialLicense allows extension only when the two decrypt to the same
                    // id.
                    registrationKey.SetValue("Activation Id", activationId, RegistryValueKind.String);
                    string encryptedProductId = EncryptionUtil.Encrypt(activationId, Settings.Current.DefaultKey);
                    registrationKey.SetValue("Encrypted Activation Id", encryptedProductId, RegistryValueKind.String);
                    CanExtendTrialLicense();
                    // A new activation can change whether extension is allowed, so the command is
                    // re-queried.
                    ExtendTrialLicenseCommand.RaiseCanExecuteChanged();
                }
                
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Information,
                    "Congratulations you have successfully activated VelroLor.",
                    "Activate VelroLor successful.");
            }
            else
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    "Unable to activate VelroLor at this time.",
                    "Activate VelroLor failed.");
            }

            Infrastructure.UserInterface.WaitCursor.EndWait();
        }

        /// <summary>
        /// Reregister VelroLor.
        /// </summary>
        private void ReregisterRenravel()
        {
            Infrastructure.UserInterface.WaitCursor.StartWait();
            // When the check fails it has already shown its own dialog, and no registration
            // request is sent; the cursor is ended on both paths.
            var hasConnection = CheckForInternetConnection();
            if (hasConnection)
            {
                var result = RegistrationVerificationService.Current.ReregisterRenravel(
                    RegistrationCompany.Trim(),
                    RegistrationFirstName.Trim(),
                    RegistrationLastName.Trim(),
                    RegistrationEmail.Trim());
                if (result.IsSuccessStatusCode)
                {
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.Information,
                        "Registration email has been sent.",
                        "Registration email sent.");
                }
                else
                {
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.Ok,
                        "Unable to reregister VelroLor at this time.",
                        "Reregister VelroLor failed.");
                }
            }

            Infrastructure.UserInterface.WaitCursor.EndWait();
        }

        private bool CheckForInternetConnection()
        {
            // Ping.Send throws a PingException when the host cannot be reached at all, for example
            // when its name does not resolve, so not every failure comes back as a reply status.
            Ping ping = new Ping();
            byte[] buffer = new byte[32];
            PingOptions pingOptions = new PingOptions();
            // A single ping with a 32-byte payload and a 1000 ms timeout. Any reply status other
            // than Success counts as offline. The host pinged is the licence server's, from its setting.
            PingReply reply = ping.Send(new Uri(Settings.Current.LicenseServerBaseAddress).Host, 1000, buffer, pingOptions);
            
            if (reply.Status != IPStatus.Success)
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    "Unable to establish internet connection.",
                    "Internet connection failed.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Samples the new information for securing views and makes the appropriate backend changes.
        /// </summary>
        private void UpdateProjectSecurity()
        {
            // Uses the view's new setting. It is called only after the project save succeeded and
            // applies to all secured views in the operating context.
            if (IsViewElementLevelSecurityEnabled)
            {
                ViewSecurityService.Current.EnableAllViewElementLevelSecurity(OperatingContext);
            }
            else
            {
                ViewSecurityService.Current.DisableAllViewElementLevelSecurity(OperatingContext);
            }
        }

        /// <summary>
        /// Saves the changed user preference settings.
        /// </summary>
        private void UpdatePreferenceSettings()
        {
            // isUpdated is set only by preference and trace edits, so a commit that changed only
            // project settings leaves user preferences untouched.
            if (isUpdated)
            {
                var originalDebuggerValue = settings.UserSettings.IsDebuggerEnabled;
                // The debugger stays enabled only together with debug mode: with the debugger
                // checked but debug mode off, false is stored.
                settings.UserSettings.IsDebuggerEnabled = IsDebuggerEnabled && isDebugModeOn;
                // Sessions are started or shut down only when the stored value actually changes,
                // so a commit that keeps the debugger on leaves the running session alone.
                if (originalDebuggerValue != settings.UserSettings.IsDebuggerEnabled)
                {
                    // restart debugging session if it has been turned off and on again
                    if (settings.UserSettings.IsDebuggerEnabled)
                    {
                        DebuggerControlService.Current.StartNewSession(Settings.Current.UserSettings.DebuggingPort);
                    }
                    else
                    {
                        DebuggerControlService.Current.ShutdownDebugSessions();
                    }
                }

                settings.UserSettings.SetAutoRefreshViewPreviewSetting(IsPreviewAutoRefreshed);
                settings.UserSettings.SetPerformanceOverlayEnabledSetting(IsPerformanceModeOn);
                settings.UserSettings.SetBuildMode(isDebugModeOn ? ProjectBuildMode.Debug : ProjectBuildMode.Release);
                settings.UserSettings.SetCopyPreviousBuild(ShouldCopyPreviousBuild);

                // Every listed process was removed while ids had been loaded, so tracing is
                // disabled for all processes in one call.
                if (debugProcesses.IsNullOrEmpty() && !debugProcessIds.IsNullOrEmpty())
                {
                    settings.UserSettings.DisableDiagnosticsForProcesses(DiagnosticMode.Trace);
                }
                else if (!debugProcessIds.IsNullOrEmpty() && !debugProcesses.IsNullOrEmpty() && debugProcesses.Count() != debugProcessIds.Count())
                {
                    var orphanedProccesIds = new HashSet<Identifier>(debugProcessIds);
                    var keepDebugProcessIds = new HashSet<Identifier>(debugProcesses.Select(dp => dp.Id));
                    orphanedProccesIds.ExceptWith(keepDebugProcessIds);
                    foreach (var debugId in orphanedProccesIds)
                    {
                        settings.UserSettings.DisableDiagnosticsForProcess(DiagnosticMode.Trace, debugId);
                    }
                }
            }
        }

        /// <summary>
        /// Installs the trial or full project license.
        /// </summary>
        private void InstallLicense(string licensePath)
        {
            // Content and timestamp both feed HasProjectSettingsChanged, so the installed licence
            // is saved with the project on the next commit.
            ProjectLicenseContent = FileSystemAccessService.Current.ReadAllToBase64String(licensePath);
            ProjectLicenseTimestamp = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Determines if the project settings have changed.
        /// </summary>
        private bool HasProjectSettingsChanged()
        {
            var result =
                CurrentLocale != ProjectDefinition.Current.DisplaySettings.DefaultLocale
                || CurrentTheme != ProjectDefinition.Current.DisplaySettings.DefaultTheme
                || CurrentSpinner != ProjectDefinition.Current.DisplaySettings.DefaultSpinner
                || CurrentViewDisplaySize != ProjectDefinition.Current.DisplaySettings.DefaultViewSize 
                || IsViewElementLevelSecurityEnabled != ProjectDefinition.Current.IsViewElementLevelSecurityEnabled
                || DatabaseSettingsViewModel.IsDatabaseEnabled != ProjectDefinition.Current.IsDatabaseEnabled
                || IsEncryptionKeyChanged;

            // Identity selections are compared by Id. The empty placeholder options carry the
            // empty id, so keeping "none" selected matches an empty stored setting, and no
            // identity model at all matches a missing one.
            result = result 
                || SelectedIdentityModelIdentifierPropertyOption?.Id != ProjectDefinition.Current.IdentityTokenSetting.IdentifierPropertyId
                || SelectedIdentityModelLoadIdentifierBehavior?.Id != ProjectDefinition.Current.IdentityTokenSetting.LoadIdentifierBehaviorId
                || SelectedIdentityModelLoadSystemIdentifierBehavior?.Id != ProjectDefinition.Current.IdentityTokenSetting.LoadSystemIdentifierBehaviorId
                || SelectedIdentityModelLoadUsernameBehavior?.Id != ProjectDefinition.Current.IdentityTokenSetting.LoadUsernameBehaviorId
                || SelectedIdentityModelGetSecurityGroupsBehavior?.Id != ProjectDefinition.Current.IdentityTokenSetting.GetSecurityGroupsBehaviorId
                || SelectedIdentityModel?.Id != ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId
                || SelectedIdentityModelUsernamePropertyOption?.Id != ProjectDefinition.Current.IdentityTokenSetting.UsernamePropertyId;

            // Licence fields are compared only for Application projects, matching where
            // GetUpdatedProjectDco writes them.
            if (IsProjectLicensingAvailable)
            {
                result = result
                    || ProjectLicenseContent != ProjectDefinition.Current.ProjectLicenseContent
                    || ProjectLicenseTimestamp != ProjectDefinition.Current.ProjectLicenseContentTimestamp;
            }

            return result;
        }

        /// <summary>
        /// Adds all dependencies.
        /// </summary>
        private void ReadPackageDependencies()
        {
            // Scans the working directory recursively for core or Renravel assemblies and skips
            // any path containing net5.0. Titles and versions missing from the metadata become
            // null.
            var files = (from currentFile in
                            new DirectoryInfo(".").GetFileSystemInfos("*.dll", SearchOption.AllDirectories)
                        where (currentFile.FullName.Contains(string.Format(@"\{0}\", Settings.Current.CoreDllDirectoryName)) || currentFile.Name.StartsWith("VelroLor"))
                            && !currentFile.FullName.Contains("net5.0")
                        select currentFile).AsParallel();

            // The query is parallel, so files are enumerated in no fixed order; the list is built
            // on this background thread and added on the Dispatcher in one batch.
            var dependencyInfoList = new List<DependencyViewItem>();
            foreach (FileSystemInfo currentFile in files)
            {
                IDictionary<string, string> metadata = ReflectionUtil.GetAssemblyMetadata(currentFile.FullName);
                metadata.TryGetValue("AssemblyTitle", out string assemblyTitle);
                metadata.TryGetValue("AssemblyVersion", out string assemblyVersion);
                dependencyInfoList.Add(new DependencyViewItem(assemblyTitle, assemblyVersion));
            }

            Dispatcher.QueueAction(
                        () => Dependencies.AddRange(dependencyInfoList));
        }

        private void ReadProjectLicense()
        {
            if (IsProjectLicensingAvailable)
            {
                // Values are read on the background thread and applied on the Dispatcher together,
                // so their notifications reach the view on its own thread.
                var projectLicenseContent = ProjectDefinition.Current.ProjectLicenseContent;
                var projectLicenseContentTimestamp = ProjectDefinition.Current.ProjectLicenseContentTimestamp;
                var projectLicense = ProjectDependencyEvaluatorService.Current.DetermineProjectLicense(ProjectDefinition.Current);
                // Without a licence result, the remaining evaluation days default to 0.
                var remainingEvaluationDays = projectLicense?.RemainingEvaluationDays ?? 0;

                Dispatcher.QueueAction(
                            () =>
                            {
                                ProjectLicenseContent = projectLicenseContent;
                                ProjectLicenseTimestamp = projectLicenseContentTimestamp;
                                this.projectLicense = projectLicense;
                                RemainingEvaluationDays = remainingEvaluationDays;

                                // Extension is offered for Application projects whose licence is
                                // not a full version. IsTrialLicense then re-queries the extend
                                // command through its setter.
                                IsExtendTrialLicenseAvailable = ProjectDefinition.Current.ProjectType == ProjectType.Application
                                    && !this.projectLicense.IsFullVersionLicense;

                                IsTrialLicense = this.projectLicense.IsEvaluationLicense
                                    || this.projectLicense.IsEvaluationLicenseExpired;
                            });
            }
        }

        private void RetrieveProjectProductIdentifier()
        {
            if (IsProjectLicensingAvailable)
            {
                // Runs only when licensing is available; the identifier is assigned on the
                // Dispatcher, whose setter enables the copy command.
                var projectProductIdentifier = ProjectDependencyEvaluatorService.Current.DetermineProductIdentifier(ProjectDefinition.Current);

                Dispatcher.QueueAction(() => ProjectProductIdentifier = projectProductIdentifier);
            }
        }

        /// <summary>
        /// Calculates the available disk space
        /// </summary>
        private void CalculateDiskSpace()
        {
            // Measures free space for BuildPath, which Initialize sets before starting this task;
            // it runs in the background at start-up and on the Dispatcher after a purge.
            DiskSpaceAvailable = FormatBytes(FileSystemAccessService.Current.CalculateAvailableFreeSpace(BuildPath));
        }

        private void LoadRegistrationInformation()
        {
            // CreateSubKey opens the key, creating it if it is absent. Values that are missing
            // load as empty strings and are trimmed.
            using (var registrationKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
            {
                RegistrationFirstName = registrationKey.GetValue("FirstName", string.Empty).ToString().Trim();
                RegistrationLastName = registrationKey.GetValue("LastName", string.Empty).ToString().Trim();
                RegistrationCompany = registrationKey.GetValue("Company", string.Empty).ToString().Trim();
                RegistrationEmail = registrationKey.GetValue("EmailAddress", string.Empty).ToString().Trim();
                RegistrationActivationId = registrationKey.GetValue("Activation Id", string.Empty).ToString().Trim();
            }
        }

        private void LoadIdentityModels()
        {
            // Candidates are every entity definition except enumeration entities, together with
            // every data-transfer definition; Union drops duplicates, and the result is sorted by
            // name.
            ObservableCollection<IPropertiesProviderModelDefinition> collection =
            (from entity in EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext)
             where !(entity is EnumerationEntityDefinition)
             select entity as IPropertiesProviderModelDefinition).Union(
                from dataTransfer in DataTransferDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                select dataTransfer as IPropertiesProviderModelDefinition).OrderBy(
                    model => model.Name)
                                                                                                        .ToObservable();

            IdentityModels = collection;
            // A project with no identity model, or whose stored model is gone, keeps the model
            // and its options null. Setting a model triggers the whole chain of option rebuilds
            // below.
            SelectedIdentityModel = IdentityModels.FirstOrDefault(model => model.Id == ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
        }

        private void HandleSelectedIdentityModelPropertyChanged()
        {
            // Data-transfer models are one identity type and every other model counts as an
            // entity.
            SelectedIdentityType = SelectedIdentityModel is DataTransferDefinition ? IdentityType.DataTransfer : IdentityType.Entity;

            // This empty option stands for no selection. It is added to both the identifier list
            // and the username list and is the fallback when the stored id matches nothing.
            var diagnosticsOption = new PropertyOption(string.Empty);
            List<PropertyOption> options =
                 SelectedIdentityModel.Properties.Where(SelectedIdentityModelPropertyIsTrueOrFalseTypeDefinitionOrNotList)
                                                            .Select(property => new PropertyOption(property))
                                                            .ToList();

            options.Add(diagnosticsOption);

            if (SelectedIdentityType == IdentityType.Entity)
            {
                // Only entity models get this pseudo-option for the system identifier; the
                // identifier-behavior filter expects an Integer input when it is chosen.
                var systemIdentifierOption = new PropertyOption("[Identifier]", new StringIdentifier("[Identifier]"));
                options.Add(systemIdentifierOption);
            }

            IdentityModelIdentifierPropertyOptions = options.OrderBy(option => option.Name).ToObservable();
            // The stored id is matched against the unsorted list, which holds the same option
            // instances as the sorted collection. Assigning the option starts the three behavior
            // rebuilds.
            var selectedPropertyOption = options.FirstOrDefault(option => option.Id == ProjectDefinition.Current.IdentityTokenSetting.IdentifierPropertyId);
            SelectedIdentityModelIdentifierPropertyOption = selectedPropertyOption ?? diagnosticsOption;

            List<PropertyOption> propertyOptionsUsername =
                 SelectedIdentityModel.Properties.Where(SelectedIdentityModelPropertyIsTextTypeDefinitionAndNotList)
                                                            .Select(property => new PropertyOption(property))
                                                            .ToList();

            propertyOptionsUsername.Add(diagnosticsOption);

            IdentityModelUsernamePropertyOptions = propertyOptionsUsername.OrderBy(option => option.Name).ToObservable();
            var selectedPropertyOptionUsername = propertyOptionsUsername.FirstOrDefault(option => option.Id == ProjectDefinition.Current.IdentityTokenSetting.UsernamePropertyId);
            // Assigning the username option rebuilds the load-username behaviors.
            SelectedIdentityModelUsernamePropertyOption = selectedPropertyOptionUsername ?? diagnosticsOption;
        }

        /// <summary>
        /// Keeps non-list properties whose type is Text or Integer. Both types are looked up again
        /// for every property tested.
        /// </summary>
        private bool SelectedIdentityModelPropertyIsTrueOrFalseTypeDefinitionOrNotList(EntityDefinitionProperty property)
        {
            ITypeDefinition integerTypeDefinition = TypeDefinitionService.Current.FindByName("Integer", OperatingContext);
            ITypeDefinition textTypeDefinition = TypeDefinitionService.Current.FindByName("Text", OperatingContext);
            ITypeDefinition propertyTypeDefinition = TypeDefinitionService.Current.FindById(property.PropertyTypeId);
            return (
                       propertyTypeDefinition.Equals(textTypeDefinition)
                       || propertyTypeDefinition.Equals(integerTypeDefinition))
                   && !propertyTypeDefinition.IsList();
        }

        private bool SelectedIdentityModelPropertyIsTextTypeDefinitionAndNotList(EntityDefinitionProperty property)
        {
            ITypeDefinition textTypeDefinition = TypeDefinitionService.Current.FindByName("Text", OperatingContext);
            ITypeDefinition propertyTypeDefinition = TypeDefinitionService.Current.FindById(property.PropertyTypeId);
            // Only non-list Text properties can serve as the username.
            return (propertyTypeDefinition.Equals(textTypeDefinition)) && !propertyTypeDefinition.IsList();
        }

        private void HandleSelectedIdentityModelIdentifierPropertyOptionChanged()
        {
            // Lists the model's processes that match the selected identifier, plus an empty
            // option. The stored behavior id is looked up in the sorted list, and the empty option
            // is the fallback.
            var loadIdentifierProcessOption = new ProcessOption(string.Empty);
            List<ProcessOption> processOptions =
                SelectedIdentityModel.ProcessProperties.Where(SelectedIdentityModelProcessPropertyIsTwoInputsAndOneOutput)
                    .Select(process => new ProcessOption(process))
                    .ToList();

            processOptions.Add(loadIdentifierProcessOption);

            IdentityLoadIdentifierBehaviors = processOptions.OrderBy(option => option.Name).ToObservable();

            Identifier loadIdentifierBehaviorId = ProjectDefinition.Current.IdentityTokenSetting.LoadIdentifierBehaviorId;
            ProcessOption selectedProcessOption = IdentityLoadIdentifierBehaviors.FirstOrDefault(behavior => behavior.Id == loadIdentifierBehaviorId);

            SelectedIdentityModelLoadIdentifierBehavior = selectedProcessOption ?? loadIdentifierProcessOption;
        }

        /// <summary>
        /// Same shape as the identifier rebuild, but for load-system-identifier processes and their
        /// stored id.
        /// </summary>
        private void HandleSelectedIdentityModelUsernamePropertyOptionChanged()
        {
            var loadIdentifierProcessOption = new ProcessOption(string.Empty);
            List<ProcessOption> processOptions =
                SelectedIdentityModel.ProcessProperties.Where(SelectedIdentityModelProcessPropertyIsLoadIdentifierBehavior)
                    .Select(process => new ProcessOption(process))
                    .ToList();

            processOptions.Add(loadIdentifierProcessOption);

            IdentityLoadSystemIdentifierBehaviors = processOptions.OrderBy(option => option.Name).ToObservable();

            Identifier loadIdentifierBehaviorId = ProjectDefinition.Current.IdentityTokenSetting.LoadSystemIdentifierBehaviorId;
            ProcessOption selectedProcessOption = IdentityLoadSystemIdentifierBehaviors.FirstOrDefault(behavior => behavior.Id == loadIdentifierBehaviorId);

            SelectedIdentityModelLoadSystemIdentifierBehavior = selectedProcessOption ?? loadIdentifierProcessOption;
        }

        /// <summary>
        /// Accepts a process only with exactly one input and two outputs, and at least one output
        /// compatible with the model's type. With "[Identifier]" chosen, the input must be Integer;
        /// otherwise the input type must equal the chosen property's type, and an option without a
        /// property is rejected.
        /// </summary>
        private bool SelectedIdentityModelProcessPropertyIsTwoInputsAndOneOutput(ProcessEntityDefinitionProperty o)
        {
            if (SelectedIdentityModelIdentifierPropertyOption == null)
            {
                return false;
            }

            int countOfInputs = o.ProcessDefinition.RetrieveInputVariables().ToList().Count;
            int countOfOutputs = o.ProcessDefinition.RetrieveOutputVariables().ToList().Count;
            if (countOfInputs != 1
                || countOfOutputs != 2)
            {
                return false;
            }

            TypeDefinitionAdapter modelAdapter = SelectedIdentityModel.CreateTypeDefinitionAdapter(OperatingContext);

            bool matchingAuthenticationOutput =
                o.ProcessDefinition.RetrieveOutputVariables()
                    .Any(variable => SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(variable.DataType, modelAdapter));

            if (SelectedIdentityModelIdentifierPropertyOption.Name == "[Identifier]")
            {
                ITypeDefinition integerTypeDefinition = TypeDefinitionService.Current.FindByName("Integer", OperatingContext);
                bool matchingIdentifierInput =
                    o.ProcessDefinition.RetrieveInputVariables()
                        .Any(variable => variable.DataType.Equals(integerTypeDefinition));

                return matchingIdentifierInput && matchingAuthenticationOutput;
            }

            if (SelectedIdentityModelIdentifierPropertyOption.Property == null)
            {
                return false;
            }

            bool matchingIdentifierInputIfWeHaveOnePropertyToCompareItTo =
                o.ProcessDefinition.RetrieveInputVariables()
                    .Any(variable => variable.DataType.Id == SelectedIdentityModelIdentifierPropertyOption.Property.PropertyTypeId);

            return matchingIdentifierInputIfWeHaveOnePropertyToCompareItTo && matchingAuthenticationOutput;
        }

        /// <summary>
        /// Accepts processes with no inputs and exactly two outputs, at least one of which is
        /// compatible with the model's type.
        /// </summary>
        private bool SelectedIdentityModelProcessPropertyIsLoadIdentifierBehavior(ProcessEntityDefinitionProperty o)
        {
            if (SelectedIdentityModelIdentifierPropertyOption == null)
            {
                return false;
            }

            int countOfInputs = o.ProcessDefinition.RetrieveInputVariables().ToList().Count;
            int countOfOutputs = o.ProcessDefinition.RetrieveOutputVariables().ToList().Count;
            if (countOfInputs != 0
                || countOfOutputs != 2)
            {
                return false;
            }

            TypeDefinitionAdapter modelAdapter = SelectedIdentityModel.CreateTypeDefinitionAdapter(OperatingContext);

            return
                o.ProcessDefinition.RetrieveOutputVariables()
                    .Any(variable => SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(variable.DataType, modelAdapter));
        }

        private void HandleSelectedIdentityModelIdentifierPropertyOptionChangedForSecurityGroups()
        {
            // The selection is reset to empty first, so projects without authorization, or with no
            // stored match, end up with the empty behavior.
            var securityProcessOption = new ProcessOption(string.Empty);

            SelectedIdentityModelGetSecurityGroupsBehavior = securityProcessOption;

            // The list of security-group behaviors is rebuilt only when the project supports
            // authorization; otherwise the previous list stays as it was.
            if (ProjectSupportsAuthorization)
            {
                List<ProcessOption> processOptions =
                    SelectedIdentityModel.ProcessProperties.Where(SelectedIdentityModelProcessPropertyIsGetSecurityGroupsBehavior)
                        .Select(process => new ProcessOption(process))
                        .ToList();

                processOptions.Add(securityProcessOption);

                IdentityGetSecurityGroupsBehaviors = processOptions.OrderBy(option => option.Name).ToObservable();

                Identifier getGroupsBehaviorId = ProjectDefinition.Current.IdentityTokenSetting.GetSecurityGroupsBehaviorId;
                ProcessOption selectedProcessOption = IdentityGetSecurityGroupsBehaviors.FirstOrDefault(behavior => behavior.Id == getGroupsBehaviorId);

                if (selectedProcessOption != null)
                {
                    SelectedIdentityModelGetSecurityGroupsBehavior = selectedProcessOption;
                }
            }
        }

        /// <summary>
        /// Needs exactly one input and two outputs; some input must be compatible with the model's
        /// type and some output with a list of SecurityGroup.
        /// </summary>
        private bool SelectedIdentityModelProcessPropertyIsGetSecurityGroupsBehavior(ProcessEntityDefinitionProperty o)
        {
            if (SelectedIdentityModelIdentifierPropertyOption == null)
            {
                return false;
            }

            int countOfInputs = o.ProcessDefinition.RetrieveInputVariables().ToList().Count;
            int countOfOutputs = o.ProcessDefinition.RetrieveOutputVariables().ToList().Count;
            if (countOfInputs != 1
                || countOfOutputs != 2)
            {
                return false;
            }

            ITypeDefinition securityGroupTypeDefinition = TypeDefinitionService.Current.FindByName("SecurityGroup", OperatingContext);
            ListTypeDefinition baseListTypeDefinition = new ListTypeDefinition(securityGroupTypeDefinition);

            bool matchingGetGroupsOutput =
                o.ProcessDefinition.RetrieveOutputVariables()
                    .Any(variable => SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(variable.DataType, baseListTypeDefinition));

            TypeDefinitionAdapter modelAdapter = SelectedIdentityModel.CreateTypeDefinitionAdapter(OperatingContext);

            return o.ProcessDefinition.RetrieveInputVariables().Any(variable => SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(variable.DataType, modelAdapter))
                    && matchingGetGroupsOutput;
        }

        /// <summary>
        /// Rebuilt after each username change; the stored load-username id is looked up in the
        /// sorted list, with the empty option as the fallback.
        /// </summary>
        private void HandleSelectedIdentityModelUsernameChanged()
        {
            var loadUsernameProcessOption = new ProcessOption(string.Empty);
            List<ProcessOption> processOptions =
                SelectedIdentityModel.ProcessProperties.Where(SelectedIdentityModelProcessPropertyIsLoadUsernameBehavior)
                    .Select(process => new ProcessOption(process))
                    .ToList();

            processOptions.Add(loadUsernameProcessOption);

            IdentityLoadUsernameBehaviors = processOptions.OrderBy(option => option.Name).ToObservable();

            Identifier loadUsernameBehaviorId = ProjectDefinition.Current.IdentityTokenSetting.LoadUsernameBehaviorId;
            ProcessOption selectedProcessOption = IdentityLoadUsernameBehaviors.FirstOrDefault(behavior => behavior.Id == loadUsernameBehaviorId);

            SelectedIdentityModelLoadUsernameBehavior = selectedProcessOption ?? loadUsernameProcessOption;
        }

        /// <summary>
        /// Needs a chosen property, exactly one input of that property's type and two outputs, one
        /// of which is compatible with the model's type.
        /// </summary>
        private bool SelectedIdentityModelProcessPropertyIsLoadUsernameBehavior(ProcessEntityDefinitionProperty o)
        {
            if (SelectedIdentityModelUsernamePropertyOption == null)
            {
                return false;
            }

            int countOfInputs = o.ProcessDefinition.RetrieveInputVariables().ToList().Count;
            int countOfOutputs = o.ProcessDefinition.RetrieveOutputVariables().ToList().Count;
            if (countOfInputs != 1
                || countOfOutputs != 2)
            {
                return false;
            }

            if (SelectedIdentityModelUsernamePropertyOption.Property != null)
            {
                bool matchingIdentifierInput =
                    o.ProcessDefinition.RetrieveInputVariables()
                        .Any(variable => variable.DataType.Id == SelectedIdentityModelUsernamePropertyOption.Property.PropertyTypeId);

                TypeDefinitionAdapter modelAdapter = SelectedIdentityModel.CreateTypeDefinitionAdapter(OperatingContext);

                bool matchingAuthenticationOutput =
                    o.ProcessDefinition.RetrieveOutputVariables()
                        .Any(variable => SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(variable.DataType, modelAdapter));

                return matchingIdentifierInput && matchingAuthenticationOutput;
            }

            return false;
        }

        private bool SelectedIdentityModelHasCompatibleDataTypesInProcessDefinition(ITypeDefinition processType, ITypeDefinition selectedModelType)
        {
            // All compatibility checks in this class use the Unknown process classification.
            return TypeDefinitionService.Current.AreDataTypesCompatible(processType, selectedModelType, OperatingContext, ProcessClassificationType.Unknown);
        }

        /// <summary>
        /// Calculates the space consumed by each build component.
        /// </summary>
        private void CalculateDiskSpaceUsed()
        {
            // The flag and the placeholder text are set first, and purge is disabled, so the user
            // cannot purge while the count is stale.
            callingComputer = true;
            diskSpaceCalculator = 0;
            DiskSpaceUsed = "Calculating...";
            PurgeCommand.RaiseCanExecuteChanged();

            diskSpaceCalculator = BuildService.Current.CalculateDiskSpaceUsed(ProjectDefinition.Current);
            // The new byte count re-enables purge only if it is above 0 (see CanPerformPurge).
            DiskSpaceUsed = FormatBytes(diskSpaceCalculator);
            callingComputer = false;
            PurgeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Loads the processes that have tracing enabled.
        /// </summary>
        private void LoadTraceProcesses()
        {
            // Ids that no longer resolve to a process are dropped from the shown list but kept in
            // debugProcessIds; processes are ordered by name, then namespace.
            debugProcessIds = settings.UserSettings.GetProcessIdsWithDiagnosticsEnabled(DiagnosticMode.Trace);
            List<IProcessDefinition> traceProcesses = debugProcessIds
                .Select(traceProcessId => ProcessDefinitionService.Current.FindById(traceProcessId))
                .Where(processDefinition => processDefinition != null)
                .OrderBy(processDefinition => processDefinition.Name)
                .ThenBy(processDefinition => processDefinition.Namespace)
                .ToList();

            // The collection is bound to the view, so items are added on the Dispatcher rather
            // than on this background thread.
            Dispatcher.QueueAction(() =>
            {
                foreach (IProcessDefinition traceProcess in traceProcesses)
                {
                    debugProcesses.Add(traceProcess);
                }
            });
            RemoveAllCommand.RaiseCanExecuteChanged();
        }

        private void CalculateProjectMetrics()
        {
            if (AreProjectMetricsAvailable)
            {
                // The busy flag and the result are both set on the Dispatcher, while the
                // calculation itself runs on the background thread.
                Dispatcher.QueueAction(() => IsCalculatingProjectMetrics = true);
                ProjectMetrics metrics = ImplementationManagementService.Current.CalculateMetrics(ProjectDefinition.Current);
                Dispatcher.QueueAction(() =>
                {
                    ProjectMetrics = metrics;
                    IsCalculatingProjectMetrics = false;
                });
            }
        }

        /// <summary>
        /// Retrieves a list of all supported themes.
        /// </summary>
        /// <returns>A list of all supported themes sorted in alphabetical order.</returns>
        private ObservableCollection<string> GetSupportedThemes()
        {
            // Theme names for the current project, sorted with the default string comparer.
            List<string> result =
                ThemeResourceService.Current.RetrieveThemeNamesForProject(ProjectDefinition.Current).OrderBy(theme => theme)
                    .ToList();

            return result.ToObservable();
        }

        /// <summary>
        /// Handles the view element level security changed.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleViewElementSecurityChanged(ConfirmationResult result)
        {
            // Any answer other than Confirm saves nothing and leaves the view open with its edits.
            if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                PerformCommitChanges();
            }
        }

        /// <summary>
        /// Handles the process navigation.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleProcessNavigationResult(ConfirmationResult result)
        {
            // Confirm saves through the OK command before navigating, Discard closes without
            // saving, and any other answer stays on the settings view.
            switch (result.ConfirmationResultType)
            {
                case ConfirmationResultType.Confirm:
                    ExecuteOkCommand();
                    ModelNavigationService.Current.Navigate(processToNavigate, OperatingContext);
                    break;
                case ConfirmationResultType.Discard:
                    ExecuteCancelCommand();
                    ModelNavigationService.Current.Navigate(processToNavigate, OperatingContext);
                    break;
            }
        }
        
        /// <summary>
        /// Handles the entity navigation.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleEntityNavigationResult(ConfirmationResult result)
        {
            switch (result.ConfirmationResultType)
            {
                case ConfirmationResultType.Confirm:
                    ExecuteOkCommand();
                    // Same as process navigation, but it opens the process's owner.
                    ModelNavigationService.Current.Navigate(processToNavigate.Owner, OperatingContext);
                    break;
                case ConfirmationResultType.Discard:
                    ExecuteCancelCommand();
                    ModelNavigationService.Current.Navigate(processToNavigate.Owner, OperatingContext);
                    break;
            }
        }

        /// <summary>
        /// Gets the encrypted project encryption key.
        /// </summary>
        /// <returns>The encrypted project encryption key.</returns>
        private string GetEncryptedProjectEncryptionKey(SecureString secureKey, bool isChanged)
        {
            // A null or empty key yields null for the stored key. A changed key is encrypted with
            // a key built from the default key plus the project id. An unchanged key is the stored
            // text loaded in Initialize and is returned unchanged.
            if (secureKey is not null && secureKey.Length > 0)
            {
                if (isChanged)
                {
                    var projectEncryptionKey = string.Format(
                                        "{0}{1}",
                                        Settings.Current.DefaultKey,
                                        ProjectDefinition.Current.Id.Value);

                    return EncryptionUtil.Encrypt(secureKey.ConvertToUnsecureString(), projectEncryptionKey);
                }

                return secureKey.ConvertToUnsecureString();
            }

            return null;
        }

        /// <summary>
        /// Releases the database settings resources.
        /// </summary>
        private void ReleaseDatabaseSettingsResources()
        {
            // Registered in CleanupActions by Initialize; setting the reference to null makes a
            // second call do nothing.
            if (DatabaseSettingsViewModel is not null)
            {
                DatabaseSettingsViewModel.Dispose();
                DatabaseSettingsViewModel = null;
            }
        }

        private void PerformPurge()
        {
            // The deletion itself happens in HandlePurgeConfirmationResult, and only after the
            // user confirms.
            var confirmationType = ConfirmationType.YesNoWarning;
            var message = "Are you sure you want to delete all previous builds?";
            var detail = "This cannot be undone.";
            ConfirmationDialogService.Current.Show(
                    confirmationType,
                    message,
                    detail,
                    HandlePurgeConfirmationResult);
        }

        private bool CanPerformPurge()
        {
            // Purge stays disabled when 0 bytes are used, while usage is being measured, and while
            // a purge runs.
            return diskSpaceCalculator > 0 && !callingComputer && !purgeInProgress;
        }

        private bool CanRemoveAll()
        {
            return !debugProcesses.IsNullOrEmpty();
        }
        /// <summary>
        /// The list is cleared only in memory; tracing is disabled for these processes by
        /// UpdatePreferenceSettings at commit, so isUpdated is set.
        /// </summary>
        private void PerformRemoveAll()
        {
            debugProcesses.Clear();
            
            OnPropertyChanged(nameof(DiagnosticProcesses));
            OnPropertyChanged(nameof(IsRemoveAllButtonVisible));
            RemoveAllCommand.RaiseCanExecuteChanged();
            isUpdated = true;
        }

        /// <summary>
        /// Performs the purge log.
        /// </summary>
        private void PerformPurgeLog()
        {
            var confirmationType = ConfirmationType.YesNoWarning;
            var message = "Are you sure you want to empty the debug log?";
            var detail = "This cannot be undone.";
            ConfirmationDialogService.Current.Show(confirmationType, message, detail, HandlePurgeLogConfirmationResult);
        }

        /// <summary>
        /// Performs the debug process.
        /// </summary>
        private void PerformRemoveTrace(IProcessDefinition parameter)
        {
            // Removal affects only the displayed list. The stored trace settings change only when
            // UpdatePreferenceSettings runs at commit.
            if (parameter is not null)
            {
                foreach (var process in debugProcesses.ToList())
                {
                    if (process.Id == parameter.Id)
                    {
                        debugProcesses.Remove(parameter);
                    }
                }
            }

            OnPropertyChanged(nameof(DiagnosticProcesses));
            OnPropertyChanged(nameof(IsRemoveAllButtonVisible));
            RemoveAllCommand.RaiseCanExecuteChanged();
            isUpdated = true;
        }

        /// <summary>
        /// Performs install project license.
        /// </summary>
        private void PerformInstallProjectLicense()
        {
            // The filter shows files with the configured licence extension, and the dialog starts
            // on the configured file name.
            var supportedProjectLicensePaths = string.Format("License Files|*.{0}", Settings.Current.ProjectLicenseFileExtension);
            var projectLicenseFile = Settings.Current.ProjectLicenseFileName;
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = supportedProjectLicensePaths,
                FileName = projectLicenseFile
            };

            var dialogResult = fileDialog.ShowDialog();
            if (dialogResult == true)
            {
                var licensePath = fileDialog.FileName;
                // Cancelling the dialog, or choosing a path that does not exist, installs nothing.
                if (licensePath.IsNotEmpty() && FileSystemAccessService.Current.FileExists(licensePath))
                {
                    InstallLicense(licensePath);
                }
            }
        }

        /// <summary>
        /// Performs extend trial license.
        /// </summary>
        private void PerformExtendTrialLicense()
        {
            var confirmationType = ConfirmationType.YesNoWarning;
            var message = "Extend Trial License Confirmation";
            var detail = "Are you sure you want to extend the trial license?";
            ConfirmationDialogService.Current.Show(confirmationType, message, detail, ExtendTrialLicenseConfirmationResult);
        }

        /// <summary>
        /// Handles the extend trial license confirmation result.
        /// </summary>
        /// <param name="result">The result.</param>
        private void ExtendTrialLicenseConfirmationResult(ConfirmationResult result)
        {
            if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                // The wait cursor started here is ended by PerformExtendTrialLicenseCommit on
                // success or by HandleExtendTrialLicenseFailure on failure.
                Infrastructure.UserInterface.WaitCursor.StartWait();
                BackgroundTaskUtil.ExecuteAsync(ExecuteExtendTrialLicense, PerformExtendTrialLicenseCommit, HandleExtendTrialLicenseFailure);
            }
        }

        private void PerformActivateRenravel()
        {
            // Activation calls the registration service, so it runs in the background;
            // ActivateRenravel manages its own wait cursor.
            BackgroundTaskUtil.ExecuteAsync(RegisterRenravel);
        }

        private void RegisterRenravel()
        {
            ActivateRenravel(RegistrationActivationId, RegistrationEmail);
        }

        private void PerformReregister()
        {
            // The registry values are written first, on the calling thread, so the registration
            // data is stored before the background request starts.
            StoreRegistrationSettings();
            BackgroundTaskUtil.ExecuteAsync(ReregisterRenravel);
        }

        /// <summary>
        /// Determines whether the user can install a project license.
        /// </summary>
        /// <returns>true if user can install a project license; otherwise, false.</returns>
        private bool CanInstallProjectLicense()
        {
            return IsProjectLicensingAvailable;
        }

        private bool CanExtendTrialLicense()
        {
            // Both the plain and the encrypted activation id must be present and must match,
            // ignoring case, after decryption; otherwise extension is refused regardless of
            // licence state.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
            {
                var keyValue = key.GetValue("Activation Id", string.Empty).ToString();
                var encrypedKeyValue = EncryptionUtil.Decrypt(key.GetValue("Encrypted Activation Id", string.Empty).ToString(), Settings.Current.DefaultKey);
                if (string.IsNullOrEmpty(keyValue) || string.IsNullOrEmpty(encrypedKeyValue) || string.Equals(keyValue, encrypedKeyValue, StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }

            return IsExtendTrialLicenseAvailable;
        }

        /// <summary>
        /// Determines whether the user can update the approved version of Renravel.
        /// </summary>
        /// <returns>true if user can update the approved version of Renravel; otherwise, false.</returns>
        private bool CanPerformUpdateApprovedVersion()
        {
            // Enabled only while the running version differs from the project's approved version.
            return !IsSameVersion;
        }

        /// <summary>
        /// Updates the approved version once all changes are saved.
        /// </summary>
        private void PerformUpdateApprovedVersion()
        {
            // The helper first makes the user save open items; HandleProjectSaveComplete then
            // records the new version.
            SaveModelPromptHelper.TryPerformAction(
                "All changes must be saved before updating.  Save the following items to continue.",
                HandleProjectSaveComplete);
        }

        /// <summary>
        /// Once everything is saved, the project takes this Renravel's version as its approved version.
        /// </summary>
        private void HandleProjectSaveComplete()
        {
            var projectDco = (ProjectDco)ProjectDefinition.Current.ProjectDco.Clone();
            projectDco.RenravelVersion = ApplicationVersion;
            if (ProjectLocationService.Current.TryUpdateProjectSettings(ProjectDefinition.Current, projectDco))
            {
                // ApprovedVersion is computed from the project, so it needs an explicit
                // notification; the same re-query then disables the update command.
                OnPropertyChanged(() => ApprovedVersion);
                UpdateApprovedVersionCommand.RaiseCanExecuteChanged();
            }
        }

        private void StoreRegistrationSettings()
        {
            // Writes the values that LoadRegistrationInformation, RemoteRegisterRenravel and
            // CanExtendTrialLicense read back.
            using (RegistryKey registrationKey = Registry.CurrentUser.CreateSubKey(@"Software\Renravel\Registration"))
            {
                registrationKey.SetValue("Company", RegistrationCompany.Trim(), RegistryValueKind.String);
                registrationKey.SetValue("FirstName", RegistrationFirstName.Trim(), RegistryValueKind.String);
                registrationKey.SetValue("LastName", RegistrationLastName.Trim(), RegistryValueKind.String);
                registrationKey.SetValue("EmailAddress", RegistrationEmail.Trim(), RegistryValueKind.String);
                registrationKey.SetValue("Activation Id", RegistrationActivationId.Trim(), RegistryValueKind.String);
                string encryptedProductId = EncryptionUtil.Encrypt(RegistrationActivationId, Settings.Current.DefaultKey);
                registrationKey.SetValue("Encrypted Activation Id", encryptedProductId.Trim(), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Copies the project identifier to the clipboard.
        /// </summary>
        private void PerformCopyProjectIdentifierToClipboard()
        {
            // Nothing is copied while the identifier is empty, which mirrors the command's
            // CanExecute.
            if(ProjectProductIdentifier.IsNotEmpty())
            {
                Clipboard.SetDataObject(ProjectProductIdentifier);
            }
        }
        
        private bool CanCopyProjectIdentifierToClipboard()
        {
            return ProjectProductIdentifier.IsNotEmpty();
        }

        /// <summary>
        /// Requests an extended trial license and stores it in the trial license file.
        /// </summary>
        private void ExecuteExtendTrialLicense()
        {
            // A temporary file is created on first use and reused on later extensions, so
            // GetUpdatedProjectDco will read the licence from it.
            if (TrialLicenseFile.IsEmpty())
            {
                TrialLicenseFile = Path.GetTempFileName();
            }

            // Blocks this background thread until the request finishes. The new timestamp then
            // makes HasProjectSettingsChanged report a change, so the licence is saved.
            RemoteRegisterRenravel(TrialLicenseFile, ProjectProductIdentifier, ProjectDefinition.Current.Group, ProjectDefinition.Current.Name).Wait();
            ProjectLicenseTimestamp = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Commits the extended trial license and reloads the project license.
        /// </summary>
        private void PerformExtendTrialLicenseCommit()
        {
            // Saves the project without closing the view, then reloads the licence so the trial
            // flags and remaining days update.
            PerformProjectCommitChanges();
            ReadProjectLicense();
            Infrastructure.UserInterface.WaitCursor.EndWait();
        }

        /// <summary>
        /// Performs the navigate to process.
        /// </summary>
        /// <param name="process">The process.</param>
        private void PerformNavigateToProcess(IProcessDefinition process)
        {
            processToNavigate = process;
            // isUpdated covers only preference and trace edits; with none, the view is closed
            // without saving and the process opens directly.
            if (isUpdated)
            {
                ConfirmationDialogService.Current.Show(
                                    ConfirmationType.ConfirmDiscardCancel,
                                    "Would you like to save before viewing the process?",
                                    "The settings view will be closed.",
                                    HandleProcessNavigationResult);
            }
            else
            {
                ExecuteCancelCommand();
                ModelNavigationService.Current.Navigate(processToNavigate, OperatingContext);
            }
        }
        
        /// <summary>
        /// Performs the navigate to entity.
        /// </summary>
        /// <param name="process">The process.</param>
        private void PerformNavigateToEntity(IProcessDefinition process)
        {
            // Works like process navigation, but it opens the process's owner.
            processToNavigate = process;
            if (isUpdated)
            {
                ConfirmationDialogService.Current.Show(
                                    ConfirmationType.ConfirmDiscardCancel,
                                    "Would you like to save before viewing the entity?",
                                    "The settings view will be closed.",
                                    HandleEntityNavigationResult);
            }
            else
            {
                ExecuteCancelCommand();
                ModelNavigationService.Current.Navigate(processToNavigate.Owner, OperatingContext);
            }
        }
        #endregion // Methods
    }
}
