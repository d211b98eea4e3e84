/*
 * Backs an editor dialog that creates or edits one deployment environment. InitializeModel looks
 * up the saved environment by the navigated id and copies it into change-notifying properties, or
 * uses Settings defaults for a new one. It also fills editable row lists for custom settings, CORS
 * origins and REST, SOAP and gRPC endpoints. The setters of DeploymentType and
 * DatabaseAuthenticationType clear dependent fields, so the order in which fields are populated
 * matters. CanExecuteOkCommand chains validators, and HandlePropertyChanged and the row handlers
 * re-run them as the user types. CommitChanges may first create an Azure web app through a
 * PowerShell script, checks the project version for shared environments and asks before changing
 * the default; SaveTheEnvironment then builds a fresh DeploymentEnvironment from the properties
 * and hands it to DeploymentEnvironmentService.
 */
namespace Renravel.UI.View.DeploymentEnvironments
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Security;
    using System.Xml;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Encryption;
    using Renravel.Common.Extension;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Configuration;
    using MiriRa.Deployment;
    using MiriRa.Project;
    using MiriRa.View;
    using MiriRa.WebService;
    using Renravel.UI.View.ProcessEditor;
    using Microsoft.Win32;
    using Prism.Commands;
    using Prism.Regions;

    /// <summary>
    ///     The view model for an environment editor dialog
    /// </summary>
    public class EnvironmentEditorViewModel : DataEditorViewModel, IEnvironmentEditorViewModel
    {
        /// <summary>
        ///     The default environment as it was when the editor was opened.
        /// </summary>
        private DeploymentEnvironment DefaultEnvironment { get; set; }

        #region Constructors and Destructors  ---------------------------------

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnvironmentEditorViewModel"/> class.
        /// </summary>
        /// <param name="view">
        /// The view.
        /// </param>
        public EnvironmentEditorViewModel(IEnvironmentEditorView view) : base(view)
        {
            // The custom-settings list is assigned through its private setter, which raises change
            // notifications. The CORS list is written to the readonly field because Origins has no
            // setter. All five collections exist before any handler is attached below, so the
            // later Clear and Add calls in InitializeModel never meet a null collection.
            this.Entries = new ObservableCollection<CustomSettingEntryViewItem>();
            this.origins = new ObservableCollection<CorsSettingEntryViewItem>();
            this.RestEndpoints = new ObservableCollection<ServiceEndpointEntryViewItem>();
            this.SoapEndpoints = new ObservableCollection<ServiceEndpointEntryViewItem>();
            this.GrpcEndpoints = new ObservableCollection<ServiceEndpointEntryViewItem>();

            // Each AutoCleanupAction call gets an attach action and the matching detach action.
            // The collection handlers attached here hook the PropertyChanged event of every added
            // row to MonitorCustomSettingChanges and unhook removed rows. That is how a
            // placeholder row the user types into becomes a real entry.
            this.AutoCleanupAction(() => this.Entries.CollectionChanged += this.HandleCustomSettingsCollectionChanged, () => this.Entries.CollectionChanged -= this.HandleCustomSettingsCollectionChanged);
            this.AutoCleanupAction(() => this.Origins.CollectionChanged += this.HandleCorsCollectionChanged, () => this.Origins.CollectionChanged -= this.HandleCorsCollectionChanged);
            // The REST, SOAP and gRPC endpoint lists share one handler. It hooks rows to the same
            // MonitorCustomSettingChanges method, which tells the row kinds apart by casting the
            // sender.
            this.AutoCleanupAction(() => this.RestEndpoints.CollectionChanged += this.HandleEndpointCollectionChanged, () => this.RestEndpoints.CollectionChanged -= this.HandleEndpointCollectionChanged);
            this.AutoCleanupAction(() => this.SoapEndpoints.CollectionChanged += this.HandleEndpointCollectionChanged, () => this.SoapEndpoints.CollectionChanged -= this.HandleEndpointCollectionChanged);
            this.AutoCleanupAction(() => this.GrpcEndpoints.CollectionChanged += this.HandleEndpointCollectionChanged, () => this.GrpcEndpoints.CollectionChanged -= this.HandleEndpointCollectionChanged);
        }

        /// <summary>
        ///     Handle model intialization
        /// </summary>
        /// <param name="navigationContext">Navigation information.</param>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            // The base class is initialized before any lookup below reads ProjectContext or the
            // services.
            base.InitializeModel(navigationContext);

            // The full list of environments is materialized once, so the id lookup below runs over
            // a fixed list.
            var environments = DeploymentEnvironmentService.Current.RetrieveAllEnvironments().ToList();
            // This is a snapshot of the default environment at open time. IsSharedTokenExist reads
            // it later, whereas ValidateDefaultChanged and ValidateDefaultCreated query the
            // service again at commit time.
            this.DefaultEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();

            var editorParameters = new EnvironmentEditorNavigationParameters(navigationContext.Parameters);
            // The id from the navigation parameters is kept even when no saved environment has it.
            // CreateDeploymentEnvironmentByDeploymentType builds the new object with this id, and
            // ValidateUniqueEnvironmentName uses it to skip the environment itself when comparing
            // names.
            this.EnvironmentId = editorParameters.EnvironmentId;

            // Editee stays null when no saved environment carries the id. That marks the dialog as
            // creating a new environment (IsUpdate is false) and makes every populate step below
            // fall back to defaults.
            this.Editee = environments.FirstOrDefault(environment => environment.Id == this.EnvironmentId);

            if (this.Editee != null)
            {
                // Copies the saved values into the properties. See PopulateFields for why the
                // deployment and authentication types are set before the fields their setters
                // would clear.
                this.PopulateFields();
            }
            else
            {
                // A new environment gets the Settings defaults. DeploymentType keeps its field
                // default here, so its setter, and the reset and filter that setter triggers, have
                // not run.
                this.PopulateFieldsForNewItem();
            }

            // The custom-settings and CORS steps each end with PrepareItemCollections, so
            // afterwards both lists end with exactly one placeholder row. For example, a saved
            // environment with two settings and no origins yields Entries of three rows and
            // Origins of one row.
            this.RetrieveCustomSettings();
            this.PopulateCorsSettings();
            this.PopulateRestDocumentationSettings();
            this.RetrieveServiceEndpoints();
            // Only a saved Azure environment fills the subscription and SQL server lists. This
            // step runs after PopulateFields and overwrites DatabaseName and DatabaseServerName
            // with the values kept in AzureSettings.
            if ((this.Editee != null) && (this.Editee.DeploymentType == DeploymentType.MicrosoftAzure))
            {
                this.PopulateAzureDropDown();
            }
            // Runs last because it fills each description source only when that source is still
            // null or empty. An authentication list already rebuilt by the DeploymentType setter
            // during PopulateFields is left as it is.
            this.InitDropDownValues();

            // The view model's own PropertyChanged is paired with HandlePropertyChanged only after
            // all the population steps above have run.
            this.AutoCleanupAction(() => this.PropertyChanged += this.HandlePropertyChanged, () => this.PropertyChanged -= this.HandlePropertyChanged);
        }

        #endregion

        #region IEditorViewModel Members  -------------------------------------

        /// <summary>
        ///     Commits the changes.
        /// </summary>
        public override void CommitChanges()
        {
            // Every exit path ends the wait: the early return on Azure failure, the end of the try
            // block, and the catch before it rethrows.
            WaitCursor.StartWait();
            // An Azure environment without a remote password gets a new web app before it is
            // saved. Switching the type to Azure clears RemotePassword in
            // ResetFieldsByDeploymentType, so a new or converted Azure environment takes this
            // path.
            if ((this.DeploymentType == DeploymentType.MicrosoftAzure) && (this.RemotePassword == null))
            {
                // AzureApplicationName is the part of AzureWebSite before its first dot, or the
                // whole value when it has no dot.
                var appName = this.AzureApplicationName;
                // The script path is the application base directory joined with three names from
                // Settings: the artifact root folder, the Azure artifact folder and the script
                // file name.
                var path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.Current.DeploymentArtifactRootDirectoryName, Settings.Current.AzureDeploymentArtifactDirectoryName), Settings.Current.AzureCreateAppServiceScriptName);
                // With no subscription selected, an empty id is passed. The project group and the
                // derived app name complete the arguments.
                var createResult = PowerShellUtil.CreateWebApp(path, this.SelectedAzureSubscription?.SubscriptionId ?? string.Empty, ProjectDefinition.Current.Group, appName);

                // A null or empty result is reported as the site name being unavailable. The
                // method then returns before the try block, so nothing is saved and the dialog
                // stays open for another name.
                if (createResult.IsNullOrEmpty())
                {
                    ConfirmationDialogService.Current.Show(
                       ConfirmationType.Ok,
                       "Error occurred while creating Azure environment",
                       "Website name '" + appName + "' is not available. Please try a different name.",null);
                    WaitCursor.EndWait();
                    return;
                }
                // The returned text is encrypted with the project key, passing true as the changed
                // flag, and kept in RemotePassword as a secure string.
                // CreateDeploymentEnvironmentByDeploymentType later passes it to
                // EncryptSecureString together with IsRemotePasswordChanged.
                this.RemotePassword = this.EncryptSecureString(createResult.ConvertToSecureString(), true).ConvertToSecureString();
            }
            try
            {
                // Stays true unless a shared environment is involved and the project is not the
                // latest version. In that case only the message is shown and nothing is saved.
                var projectValidated = true;
                // A shared environment is involved when this one is shared now, was shared when
                // opened, or is marked default while the default captured at open time is shared.
                // Only then is the project version checked.
                if (this.IsSharedTokenExist())
                {
                    if (!ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current))
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Ok,
                            "The environment cannot be updated.",
                            "The project is not the latest version. Sync this project and try again.");
                        projectValidated = false;
                    }
                }

                if (projectValidated)
                {
                    // A change of default needs the user's consent. The confirmation callback does
                    // the save, and this method goes on to end the wait cursor without saving.
                    if (this.ValidateDefaultChanged())
                    {
                        var confirmationMessageList = new List<string>
                                                      {
                                                          "Changing the default would update your project settings."
                                                      };

                        // With a database enabled the message list gains a second line, so the
                        // dialog shows one or two messages.
                        if (this.IsDatabaseEnabled)
                        {
                            confirmationMessageList.Add("Regenerating the database would be required.");
                        }

                        // OkCancel lets the user back out. Only a Confirm result reaches
                        // SaveTheEnvironment, through HandleChangeDefaultConfirmation.
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.OkCancel,
                            "Are you sure you want to change the default environment?",
                            confirmationMessageList,
                            this.HandleChangeDefaultConfirmation,
                            false);
                    }
                    else
                    {
                        // The default does not change, so the environment is saved at once with no
                        // prompt.
                        this.SaveTheEnvironment();
                    }
                }

                WaitCursor.EndWait();
            }
            catch (Exception exception)
            {
                // The class name is fetched through ExceptionLogger.Try so the log call has a name
                // for its message format. The bare throw then rethrows the original exception with
                // its stack trace intact.
                var className = ExceptionLogger.Try(this.RetrieveClassName);
                ExceptionLogger.LogException(exception, "committing changes in [{0}]", className);
                WaitCursor.EndWait();
                throw;
            }
        }

        /// <summary>
        ///     Configures the commands exposed by the view model.
        /// </summary>
        protected override void ConfigureCommands()
        {
            // Base commands are configured first, then the three commands this editor adds.
            base.ConfigureCommands();

            // The delete commands take the row to remove as their parameter. Removing a row also
            // restores the placeholder row through PrepareItemCollections.
            this.DeleteSettingEntryCommand = new DelegateCommand<CustomSettingEntryViewItem>(this.RemoveCustomSetting);
            this.DeleteCorsEntryCommand = new DelegateCommand<CorsSettingEntryViewItem>(this.RemoveCorsEntry);
            // The can-execute delegate returns true in every case, so the import command is always
            // enabled.
            this.GetAzurePublishSettingsFileCommand = new DelegateCommand(this.ExecuteGetAzurePublishSettingsFileCommand, this.CanExecuteGetAzurePublishSettingsFileCommand);
        }

        /// <summary>
        ///     Performs the commit changes.
        /// </summary>
        protected override void PerformCommitChanges()
        {
        }

        /// <summary>
        ///     Checks if the user has the necessary information in order to change the environment
        /// </summary>
        /// <returns>True if everything is valid</returns>
        protected override bool CanExecuteOkCommand()
        {
            // Each check runs only while all earlier ones have passed, in this order: name,
            // credentials, web site, unique name, custom settings, CORS, endpoints. For example,
            // an empty EnvironmentName returns false without querying the service for the other
            // environments' names.
            var canDoOkCommand = this.EnvironmentName.IsNotEmpty();

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateCredentials();
            }

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateWebSite();
            }

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateUniqueEnvironmentName();
            }

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateCustomSettings();
            }

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateCorsSettings();
            }

            if (canDoOkCommand)
            {
                canDoOkCommand = this.ValidateServiceEndpointSettings();
            }

            return canDoOkCommand;
        }

        /// <summary>
        ///     Resets the fields depending on the current deployment type.
        /// </summary>
        private void ResetFieldsByDeploymentType()
        {
            // Called from the DeploymentType setter after the new type is stored. It reads the new
            // type and clears the fields that type does not use.
            switch (this.DeploymentType)
            {
                // Local keeps WebServer and WebSite and clears the Azure site and publish file,
                // the remote credentials and the port.
                case DeploymentType.Local:
                    this.AzureWebSite = null;
                    this.AzurePublishSettingsFile = null;
                    this.RemoteUserName = null;
                    this.RemotePassword = null;
                    this.RemotePortNumber = null;
                    break;
                // Azure keeps its site and publish settings and clears the web server, web site
                // and remote fields. The cleared RemotePassword is what later makes CommitChanges
                // create the web app.
                case DeploymentType.MicrosoftAzure:
                    this.WebServer = null;
                    this.WebSite = null;
                    this.RemoteUserName = null;
                    this.RemotePassword = null;
                    this.RemotePortNumber = null;
                    break;
                // Every type other than Local and Azure keeps the remote credentials, the port,
                // and the web server and site; only the Azure fields are cleared.
                default:
                    this.WebServer = null;
                    this.WebSite = null;
                    this.AzureWebSite = null;
                    this.AzurePublishSettingsFile = null;
                    break;
            }

            // The authentication choices are rebuilt after every type change, since they depend on
            // whether the type is Azure.
            this.FilterDatabaseAuthenticationTypeComboSource();
        }

        /// <summary>
        ///     Filter the database authentication type combo source by the current deployment type.
        /// </summary>
        private void FilterDatabaseAuthenticationTypeComboSource()
        {
            // Integrated Authentication is not supported for Azure environments,
            // Therefore, filter the combo source to only include SQL Server Authentication.
            if (this.DeploymentType == DeploymentType.MicrosoftAzure)
            {
                // For Azure the descriptions are built from a list naming the Windows
                // authentication type. Every other type passes an empty list, the same call that
                // InitDropDownValues makes.
                var deploymentTypeString = new List<DatabaseAuthenticationType> { DatabaseAuthenticationType.Windows };
                this.DatabaseAuthenticationDescriptions = EnumDescription.RetrieveEnumDescriptions(deploymentTypeString).ToObservable();
            }
            else
            {
                this.DatabaseAuthenticationDescriptions = EnumDescription.RetrieveEnumDescriptions(Enumerable.Empty<DatabaseAuthenticationType>()).ToObservable();
            }
        }

        /// <summary>
        ///     Resets the fields depending on the current database authentication type.
        /// </summary>
        private void ResetFieldsByDatabaseAuthenticationType()
        {
            // Runs on every change of the authentication type, including the change made while
            // PopulateFields loads a saved environment. That is why PopulateFields loads the user
            // name and password after the type.
            this.DatabaseUserName = null;
            this.DatabasePassword = null;
        }

        /// <summary>
        ///     Validates the credentials required.
        /// </summary>
        /// <returns>True if either the local deployment is chosen or the credentials are valid</returns>
        private bool ValidateCredentials()
        {
            // Starts as true, so a project without a database passes this check, as does an
            // authentication type other than the two below.
            var canDoOkCommand = true;

            // SQL Server authentication needs a database name, a user name and a non-empty
            // password. It also needs a server: a typed server name for any non-Azure type, since
            // IsLocalEnvironment is true for every type but Azure, or a selected SQL server for
            // Azure.
            if (this.IsDatabaseEnabled && (this.DatabaseAuthenticationType == DatabaseAuthenticationType.SqlServer))
            {
                canDoOkCommand =
                     this.DatabaseName.IsNotEmpty() &&
                     this.DatabaseUserName.IsNotEmpty() &&
                     (
                         (this.IsLocalEnvironment && this.DatabaseServerName.IsNotEmpty())
                         ||
                         (this.IsAzureEnvironment && this.SelectedAzureSqlServer != null)
                     ) &&
                     (this.DatabasePassword != null) &&
                     (this.DatabasePassword.Length > 0);
            }
            else if (this.IsDatabaseEnabled && (this.DatabaseAuthenticationType == DatabaseAuthenticationType.Windows))
            {
                // Windows authentication needs only the database name and server name; no
                // credentials are checked.
                canDoOkCommand =
                    this.DatabaseName.IsNotEmpty() &&
                    this.DatabaseServerName.IsNotEmpty();
            }

            return canDoOkCommand;
        }

        /// <summary>
        ///     Populates the fields from the current editee.
        /// </summary>
        private void PopulateFields()
        {
            // Settings is read once here for all the fallbacks below.
            var settings = Settings.Current;
            // Web config parameters are built first. They read Editee's saved values and do not
            // depend on the fields set below.
            this.PopulateViewElementWebConfigData(this.RetrieveViewElementDependencies());
            // The deployment type is set first because its setter clears the web server, site,
            // Azure and remote fields. If it were set later, it would wipe the values loaded
            // below.
            this.DeploymentType = this.Editee.DeploymentType;
            // Likewise, the authentication type setter clears DatabaseUserName and
            // DatabasePassword, so it must come before the lines that load them.
            this.DatabaseAuthenticationType = this.Editee.DatabaseAuthenticationType;
            this.EnvironmentName = this.Editee.Name;
            this.Description = this.Editee.Description;
            // Default status comes from the service, not from a flag on the environment object.
            this.IsDefault = DeploymentEnvironmentService.Current.IsDefaultEnvironment(this.Editee);
            this.IsShared = this.Editee.IsShared;

            this.DatabaseName = this.Editee.DatabaseName;
            // The password field holds the stored encrypted text. At save time EncryptSecureString
            // returns this text unchanged unless IsDatabasePasswordChanged is set.
            this.DatabasePassword = this.Editee.EncryptedDatabasePassword.ConvertToSecureString();
            this.DatabaseServerName = this.Editee.DatabaseServerName;
            this.DatabaseUserName = this.Editee.DatabaseUserName;
            // The date is held as text formatted by ToShortDateString in the current culture,
            // falling back to the Settings default when the environment has none.
            // StoreEnvironmentGeneralInformation parses it back with Convert.ToDateTime.
            this.SystemDate = this.Editee.SystemDate.HasValue ? this.Editee.SystemDate.Value.ToShortDateString() : settings.DefaultSystemDate.ToShortDateString();
            // Empty saved values fall back to the Settings defaults for currency code, symbol,
            // decimal count, session timeout and max JSON length. MaxRequestLength and
            // ExecutionTimeout have no fallback and are copied as stored.
            this.CurrencyCode = this.Editee.CurrencyCode.IsNotEmpty() ? this.Editee.CurrencyCode : settings.DefaultCurrencyCode;
            this.CurrencySymbol = this.Editee.CurrencySymbol.IsNotEmpty() ? this.Editee.CurrencySymbol : settings.DefaultCurrencySymbol;
            this.CurrencyDecimalCount = this.Editee.CurrencyDecimalCount.IsNotEmpty() ? this.Editee.CurrencyDecimalCount : settings.DefaultCurrencyDecimalCount;
            this.SessionTimeout = this.Editee.SessionTimeout.IsNotEmpty() ? this.Editee.SessionTimeout : settings.DefaultSessionTimeout;
            this.MaxRequestLength = this.Editee.MaxRequestLength;
            this.ExecutionTimeout = this.Editee.ExecutionTimeout;
            this.MaxJsonLength = this.Editee.MaxJsonLength.IsNotEmpty() ? this.Editee.MaxJsonLength : settings.DefaultMaxJsonLength;
            this.UseSingleSignOn = this.Editee.UseSingleSignOn;

            // The concrete subclass follows from DeploymentType, and each cast below relies on the
            // saved object being of the matching type.
            switch (this.Editee.DeploymentType)
            {
                case DeploymentType.Local:
                    {
                        var localEnvironment = (LocalDeploymentEnvironment)this.Editee;
                        this.WebServer = localEnvironment.WebServer;
                        this.WebSite = localEnvironment.WebSite;
                    }

                    break;

                case DeploymentType.MicrosoftAzure:
                    {
                        var azureEnvironment = (AzureEnvironment)this.Editee;
                        // The Base64 content is set before the profile name is parsed, because
                        // GetProfileNameFromPublishSettingsFile reads this property.
                        this.AzurePublishSettingsFileContent = azureEnvironment.AzureSettings.AzurePublishSettingsFileContent;
                        this.AzureWebSite = azureEnvironment.AzureSettings.AzureWebSite;
                        this.AzurePublishSettingsFile = this.GetProfileNameFromPublishSettingsFile();
                        // Azure keeps its remote password in AzureRemotePassword rather than in
                        // EncryptedRemotePassword.
                        this.RemotePassword = azureEnvironment.AzureRemotePassword.ConvertToSecureString();
                    }

                    break;

                default:
                    {
                        // Every type other than Local and Azure is loaded as a remote environment,
                        // with port, user name and encrypted password.
                        var remoteEnvironment = (RemoteDeploymentEnvironment)this.Editee;
                        this.WebServer = remoteEnvironment.WebServer;
                        this.WebSite = remoteEnvironment.WebSite;
                        this.RemotePortNumber = remoteEnvironment.RemotePortNumber;
                        this.RemoteUserName = remoteEnvironment.RemoteUserName;
                        this.RemotePassword = remoteEnvironment.EncryptedRemotePassword.ConvertToSecureString();
                    }

                    break;
            }
        }

        /// <summary>
        ///     Retrieves the distinct view elements of the project's views that provide web config parameters.
        /// </summary>
        /// <returns>The view element dependencies.</returns>
        private IEnumerable<IViewElementDefinition> RetrieveViewElementDependencies()
        {
            // Each view definition's dependencies are flattened into one list, filtered to web
            // config parameter providers, and reduced to one element per Id. An element used by
            // several views is therefore processed once.
            return ViewDefinitionService.Current.RetrieveDefinitions(this.ProjectContext).ToList()
                .Select(viewDefinition => viewDefinition.RetrieveViewElementDependencies())
                .ToList()
                .SelectMany(view => view)
                .ToList()
                .FindAll(element => element.IsWebConfigParameterProvider)
                .DistinctBy(element => element.Id);
        }

        /// <summary>
        ///     Populates the view element web config data, as well as the <see cref="WebServer"/> and <see cref="WebSite"/> if no value was retrieved.
        /// </summary>
        /// <param name="viewElementList">
        ///     The list of view element dependencies.
        /// </param>
        private void PopulateViewElementWebConfigData(IEnumerable<IViewElementDefinition> viewElementList)
        {
            // New containers are built on each call, replacing any earlier dictionary and mime map
            // list.
            this.WebConfigParameters = new Dictionary<string, EnvironmentWebConfigParameter>();
            this.WebConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>();

            List<IViewElementDefinition> viewElementContainer = viewElementList.ToList();

            // Checks if its necessary to display the WebConfiguration tab.
            this.HasWebConfigParameterProviders = viewElementContainer.ToList().Count > 0;

            // Without providers, the dictionary and the list stay empty, and the store methods
            // skip them at save time.
            if (!this.HasWebConfigParameterProviders)
            {
                return;
            }

            // True only when editing a saved environment that already stores parameter values.
            // Otherwise each parameter starts with an empty value.
            bool currentEnvironmentNotNull = this.Editee != null;
            currentEnvironmentNotNull = currentEnvironmentNotNull && !this.Editee.ViewElementWebConfigParameters.IsNullOrEmpty();

            // Aggregates all WebConfigParameter's and MimeMap's that a element (View, View Element, Http:Service) have.
            foreach (var viewElement in viewElementContainer)
            {
                foreach (var wcParameter in viewElement.WebConfigParameters)
                {
                    // Stays empty unless a saved value is found below.
                    string parameterValue = string.Empty;

                    // If the environment is not brand new and there's already WebConfig Parameters being stored in the environment, then retrieves the values already stored. 
                    if (currentEnvironmentNotNull)
                    {
                        // A saved value matches on both the parameter name and the id of the
                        // element using it. When several saved values match, the first one is
                        // taken.
                        IEnumerable<EnvironmentWebConfigParameter> webConfigMatch = this.Editee.ViewElementWebConfigParameters.Select(savedWcParameter => savedWcParameter).Where(savedWcParameter => savedWcParameter.ParameterName.Equals(wcParameter.ParameterName) && savedWcParameter.UsedByViewElementId.Equals(wcParameter.UsedByViewElementId));

                        if (!webConfigMatch.IsNullOrEmpty())
                        {
                            parameterValue = webConfigMatch.First().ParameterValue;
                        }
                    }

                    // Each entry records the providing element's display name and id, and whether
                    // a value is required.
                    var environmentWebConfigParameter = new EnvironmentWebConfigParameter(wcParameter.ParameterName, parameterValue, viewElement.DisplayName, viewElement.Id, wcParameter.IsValueRequired);

                    // The dictionary is keyed by parameter name. When another view element already
                    // added the same name, the key also carries this view element's id.
                    var parameterKey = this.WebConfigParameters.ContainsKey(wcParameter.ParameterName) ? $"{viewElement.Id}:{wcParameter.ParameterName}" : wcParameter.ParameterName;
                    // The first provider of a name is stored under the bare name. A later provider
                    // of the same name is stored under its own id followed by the name. For
                    // example, parameter Key from element A and then from element B is stored
                    // under Key and B:Key.
                    this.WebConfigParameters.Add(parameterKey, environmentWebConfigParameter);

                    {
                        // Each parameter's PropertyChanged is routed to HandlePropertyChanged,
                        // which re-evaluates the OK command when a ParameterValue changes.
                        void HandleWebConfigParameterPropertyChangedAction() => environmentWebConfigParameter.PropertyChanged += this.HandlePropertyChanged;
                        void HandleWebConfigParameterPropertyChangedRemove() => environmentWebConfigParameter.PropertyChanged -= this.HandlePropertyChanged;

                        this.AutoCleanupAction(HandleWebConfigParameterPropertyChangedAction, HandleWebConfigParameterPropertyChangedRemove);
                    }
                }

                // Mime maps from every provider are appended in order, so a map supplied by two
                // elements appears twice.
                if (viewElement.WebConfigMimeMaps.IsNotEmpty())
                {
                    this.WebConfigMimeMaps.AddRange(viewElement.WebConfigMimeMaps);
                }
            }
        }

        /// <summary>
        ///     Populates the fields for a new environment.
        /// </summary>
        private void PopulateFieldsForNewItem()
        {
            // A new environment has no Editee to read, so every provider parameter starts empty
            // and the other fields take the Settings defaults.
            var settings = Settings.Current;
            this.PopulateViewElementWebConfigData(this.RetrieveViewElementDependencies());
            this.SystemDate = settings.DefaultSystemDate.ToShortDateString();
            this.CurrencyCode = settings.DefaultCurrencyCode;
            this.CurrencySymbol = settings.DefaultCurrencySymbol;
            this.CurrencyDecimalCount = settings.DefaultCurrencyDecimalCount;
            this.SessionTimeout = settings.DefaultSessionTimeout;
            this.MaxJsonLength = settings.DefaultMaxJsonLength;
        }

        /// <summary>
        ///     Populates the Rest documentation settings.
        /// </summary>
        private void PopulateRestDocumentationSettings()
        {
            // Resets all document settings
            this.RestDescription = null;
            // All nine documentation fields are cleared first, so no value from an earlier call
            // survives.
            this.RestVersion = null;
            this.RestTermsOfService = null;
            this.RestTitle = null;
            this.RestContactName = null;
            this.RestContactUrl = null;
            this.RestContactEmail = null;
            this.RestLicenseUrl = null;
            this.RestLicenseName = null;

            // An environment with saved documentation settings loads all nine values as stored,
            // including nulls.
            if ((this.Editee != null) && (this.Editee.RestInformationSettings != null))
            {
                // Populates the existing document setting values
                this.RestDescription = this.Editee.RestInformationSettings.Description;
                this.RestVersion = this.Editee.RestInformationSettings.Version;
                this.RestTermsOfService = this.Editee.RestInformationSettings.TermsOfService;
                this.RestTitle = this.Editee.RestInformationSettings.Title;
                this.RestContactName = this.Editee.RestInformationSettings.ContactName;
                this.RestContactUrl = this.Editee.RestInformationSettings.ContactUrl;
                this.RestContactEmail = this.Editee.RestInformationSettings.ContactEmail;
                this.RestLicenseUrl = this.Editee.RestInformationSettings.LicenseUrl;
                this.RestLicenseName = this.Editee.RestInformationSettings.LicenseName;
            }
            else
            {
                // Populate the document settings with predefined values
                this.RestDescription = ProjectDefinition.Current.Group;
                // Without saved settings, the description, version, title and both URLs get preset
                // values. Because these are not empty, IsRestDocumentationInformationPresent is
                // true at save time unless the user clears every field.
                this.RestVersion = "1.0";
                this.RestTitle = ProjectDefinition.Current.Name;
                this.RestContactUrl = "http://ContactURL";
                this.RestLicenseUrl = "http://LicenseURL";
            }
        }

        /// <summary>
        ///     Populate Azure dropdowns.
        /// </summary>
        private void PopulateAzureDropDown()
        {
            // Pre-populate dropdowns
            if (this.Editee?.AzureSettings != null)
            {
                // The saved Azure database name and server overwrite the values set earlier by
                // PopulateFields.
                this.DatabaseName = this.Editee.AzureSettings.AzureDatabaseName;
                this.DatabaseServerName = this.Editee.AzureSettings.AzureDatabaseServer;

                if (this.Editee.AzureSettings.AzureSubscription != null)
                {
                    // A copy of the saved subscription is the only item offered, and it is
                    // selected, so the subscription check in ValidateWebSite passes for a saved
                    // Azure environment.
                    var subscription = new AzureSubscription
                    {
                        SubscriptionId = this.Editee.AzureSettings.AzureSubscription.SubscriptionId,
                        SubscriptionName = this.Editee.AzureSettings.AzureSubscription.SubscriptionName
                    };
                    this.AzureSubscriptions = new ObservableCollection<AzureSubscription> { subscription };
                    this.SelectedAzureSubscription = subscription;
                    if (this.Editee.AzureSettings.AzureSubscription.AzureSqlServers != null)
                    {
                        // The server list is built only when the saved subscription lists SQL
                        // servers; otherwise AzureSqlServers keeps its previous value.
                        this.AzureSqlServers = new ObservableCollection<AzureSqlServer>();
                        foreach (var azure in this.Editee.AzureSettings.AzureSubscription.AzureSqlServers)
                        {
                            // The display text joins the subscription name and the server name,
                            // for example Sub1 - sql1.
                            var azureSqlServer = new AzureSqlServer
                            {
                                ServerDisplayName = $"{this.Editee.AzureSettings.AzureSubscription.SubscriptionName} - {azure.ServerName}",
                                ServerName = azure.ServerName
                            };
                            this.AzureSqlServers.Add(azureSqlServer);
                            // Each server is selected as it is added, so the last one ends up
                            // selected. Each selection also rewrites DatabaseServerName through
                            // the setter, replacing the value set above; with servers a then b,
                            // the name ends as b.database.windows.net.
                            this.SelectedAzureSqlServer = azureSqlServer;
                        }
                    }
                }

                // The Azure site is taken again from AzureSettings, after the server selection
                // above.
                this.AzureWebSite = this.Editee.AzureSettings.AzureWebSite;
            }
        }

        /// <summary>
        ///     Populates the custom settings.
        /// </summary>
        private void RetrieveCustomSettings()
        {
            // The selection is cleared before the list is rebuilt, so it never points at a row
            // that was removed.
            this.SelectedItem = null;
            this.Entries.Clear();

            if ((this.Editee != null) && this.Editee.CustomSettings.IsNotEmpty())
            {
                foreach (var customSetting in this.Editee.CustomSettings)
                {
                    // Each saved name and value pair becomes one row, in saved order.
                    var entryViewItem = new CustomSettingEntryViewItem(customSetting.Name, customSetting.Value);
                    this.Entries.Add(entryViewItem);
                }
            }

            // Appends the placeholder row that the view offers for a new entry.
            this.PrepareItemCollections();
        }

        /// <summary>
        ///     Populate the service endpoints for REST, SOAP, and gRPC.
        /// </summary>
        private void RetrieveServiceEndpoints()
        {
            // All three lists are rebuilt from the project's current service references. An
            // endpoint saved for a reference or address that no longer exists gets no row.
            this.RestEndpoints.Clear();
            this.SoapEndpoints.Clear();
            this.GrpcEndpoints.Clear();

            // REST
            var restServiceReferenceDefinitions = RestServiceReferenceDefinitionService.Current.RetrieveDefinitions(this.ProjectContext);
            // Process definitions are materialized so the lookup inside the loops can scan them
            // repeatedly.
            var restServiceProcessDefinitions = RestServiceProcessDefinitionService.Current.RetrieveDefinitions(this.ProjectContext).ToList();
            foreach (var restServiceReference in restServiceReferenceDefinitions)
            {
                foreach (var restServiceAddress in restServiceReference.ServiceAddresses)
                {
                    // Finds the process tied to this reference and address, if any. Its BaseUrl
                    // takes precedence over the address as the endpoint's original value.
                    var restServiceProcess = restServiceProcessDefinitions.FirstOrDefault(process => process.ServiceReference.Id == restServiceReference.Id && process.ServiceAddressProcessReference.ServiceAddressId == restServiceAddress.Id);
                    if (this.Editee != null && this.Editee.RestServiceEndpoints.IsNotEmpty())
                    {
                        // A saved override is kept only if both the name and the effective
                        // original value still match. If the original URL has changed, the row
                        // starts again with an empty new value.
                        var dependencyEndpoint = this.Editee.RestServiceEndpoints.FirstOrDefault(endpoint => (endpoint.Name.Equals(restServiceAddress.Name) && endpoint.OriginalValue.Equals(restServiceProcess?.BaseUrl ?? restServiceAddress.Address)));
                        if (dependencyEndpoint != null)
                        {
                            // The saved row is restored with its original value and the user's
                            // replacement value.
                            this.RestEndpoints.Add(new ServiceEndpointEntryViewItem(dependencyEndpoint.Name, dependencyEndpoint.OriginalValue, dependencyEndpoint.NewValue));
                        }
                        else
                        {
                            // No saved override matched, so the row shows the current original
                            // value and an empty new value.
                            this.RestEndpoints.Add(new ServiceEndpointEntryViewItem(restServiceAddress.Name, restServiceProcess?.BaseUrl ?? restServiceAddress.Address, string.Empty));
                        }
                    }
                    else
                    {
                        // With no saved REST endpoints at all, every address gets a fresh row.
                        this.RestEndpoints.Add(new ServiceEndpointEntryViewItem(restServiceAddress.Name, restServiceProcess?.BaseUrl ?? restServiceAddress.Address, string.Empty));
                    }
                }
            }

            // SOAP
            var soapServiceReferenceDefinitions = SoapServiceReferenceDefinitionService.Current.RetrieveDefinitions(this.ProjectContext);
            // SOAP rows are named by the process's ConfigurationName when a process exists,
            // otherwise by the reference name. They use the process's DefaultAddress in preference
            // to the address.
            var soapServiceProcessDefinitions = SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(this.ProjectContext).ToList();
            foreach (var soapServiceReference in soapServiceReferenceDefinitions)
            {
                foreach (var soapServiceAddress in soapServiceReference.ServiceAddresses)
                {
                    var soapServiceProcess = soapServiceProcessDefinitions.FirstOrDefault(process => process.ServiceReference.Id == soapServiceReference.Id && process.ServiceAddressProcessReference.ServiceAddressId == soapServiceAddress.Id);
                    if (this.Editee != null && this.Editee.SoapServiceEndpoints.IsNotEmpty())
                    {
                        // The saved endpoint must match the same derived name and original address
                        // for its new value to be kept.
                        var dependencyEndpoint = this.Editee.SoapServiceEndpoints.FirstOrDefault(endpoint => (endpoint.Name.Equals(soapServiceProcess?.ConfigurationName ?? soapServiceReference.Name) && endpoint.OriginalValue.Equals(soapServiceProcess?.DefaultAddress ?? soapServiceAddress.Address)));
                        if (dependencyEndpoint != null)
                        {
                            this.SoapEndpoints.Add(new ServiceEndpointEntryViewItem(dependencyEndpoint.Name, dependencyEndpoint.OriginalValue, dependencyEndpoint.NewValue));
                        }
                        else
                        {
                            this.SoapEndpoints.Add(new ServiceEndpointEntryViewItem(soapServiceProcess?.ConfigurationName ?? soapServiceReference.Name, soapServiceProcess?.DefaultAddress ?? soapServiceAddress.Address, string.Empty));
                        }
                    }
                    else
                    {
                        this.SoapEndpoints.Add(new ServiceEndpointEntryViewItem(soapServiceProcess?.ConfigurationName ?? soapServiceReference.Name, soapServiceProcess?.DefaultAddress ?? soapServiceAddress.Address, string.Empty));
                    }
                }
            }

            // gRPC
            var grpcServiceReferenceDefinitions = GrpcServiceReferenceDefinitionService.Current.RetrieveDefinitions(this.ProjectContext);
            // gRPC rows always use the reference name; only the address prefers the process's
            // DefaultAddress.
            var grpcServiceProcessDefinitions = GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(this.ProjectContext).ToList();
            foreach (var grpcServiceReference in grpcServiceReferenceDefinitions)
            {
                foreach (var grpcServiceAddress in grpcServiceReference.ServiceAddresses)
                {
                    var grpcServiceProcess = grpcServiceProcessDefinitions.FirstOrDefault(process => process.ServiceReference.Id == grpcServiceReference.Id && process.ServiceAddressProcessReference.ServiceAddressId == grpcServiceAddress.Id);
                    if (this.Editee != null && this.Editee.GrpcServiceEndpoints.IsNotEmpty())
                    {
                        // Matching follows the same rule as REST and SOAP, with the reference name
                        // as the key.
                        var dependencyEndpoint = this.Editee.GrpcServiceEndpoints.FirstOrDefault(endpoint => (endpoint.Name.Equals(grpcServiceReference.Name) && endpoint.OriginalValue.Equals(grpcServiceProcess?.DefaultAddress ?? grpcServiceAddress.Address)));
                        if (dependencyEndpoint != null)
                        {
                            this.GrpcEndpoints.Add(new ServiceEndpointEntryViewItem(dependencyEndpoint.Name, dependencyEndpoint.OriginalValue, dependencyEndpoint.NewValue));
                        }
                        else
                        {
                            this.GrpcEndpoints.Add(new ServiceEndpointEntryViewItem(grpcServiceReference.Name, grpcServiceProcess?.DefaultAddress ?? grpcServiceAddress.Address, string.Empty));
                        }
                    }
                    else
                    {
                        this.GrpcEndpoints.Add(new ServiceEndpointEntryViewItem(grpcServiceReference.Name, grpcServiceProcess?.DefaultAddress ?? grpcServiceAddress.Address, string.Empty));
                    }
                }
            }
        }

        /// <summary>
        ///     Populates the cors settings.
        /// </summary>
        private void PopulateCorsSettings()
        {
            // Origins are rebuilt from scratch, and each saved origin string becomes one row.
            this.Origins.Clear();

            if ((this.Editee != null) && this.Editee.CorsOrigins.IsNotEmpty())
            {
                foreach (var corsSetting in this.Editee.CorsOrigins)
                {
                    var entryViewItem = new CorsSettingEntryViewItem(corsSetting);
                    this.Origins.Add(entryViewItem);
                }
            }

            // Ensures both lists end with one placeholder row after the rebuild.
            this.PrepareItemCollections();
        }

        /// <summary>
        ///     Inits the drop down values.
        /// </summary>
        private void InitDropDownValues()
        {
            // Each description source is filled only when it is still null or empty, so a source
            // already built earlier is kept.
            if (this.DeploymentTypeDescriptions.IsNullOrEmpty())
            {
                this.DeploymentTypeDescriptions = EnumDescription.RetrieveEnumDescriptions(Enumerable.Empty<DeploymentType>()).ToObservable();
            }

            if (this.DatabaseAuthenticationDescriptions.IsNullOrEmpty())
            {
                this.DatabaseAuthenticationDescriptions = EnumDescription.RetrieveEnumDescriptions(Enumerable.Empty<DatabaseAuthenticationType>()).ToObservable();
            }
        }

        /// <summary>
        ///     Saves the environment once the change of the default environment was confirmed.
        /// </summary>
        /// <param name="confirmationResult">The result of the confirmation dialog.</param>
        private void HandleChangeDefaultConfirmation(ConfirmationResult confirmationResult)
        {
            // Any result other than Confirm does nothing, leaving the dialog open with the user's
            // edits.
            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                // The save is queued through the view model's Dispatcher rather than run inline in
                // the dialog callback.
                this.Dispatcher.ExecAction(this.SaveTheEnvironment);
            }
        }

        /// <summary>
        ///     Saves the environment.
        /// </summary>
        private void SaveTheEnvironment()
        {
            // A new object is built from the current properties; Editee itself is not modified.
            var deploymentEnvironment = this.PrepareDeploymentEnvironmentToBeSaved();

            // Saves only the deployment environment information.
            if (DeploymentEnvironmentService.Current.TrySaveEnvironment(deploymentEnvironment, ProjectDefinition.Current))
            {
                // Sets the default, if necessary
                if (this.ValidateDefaultChanged() || this.ValidateDefaultCreated())
                {
                    // When the default changed, or none existed and IsDefault is set, the saved
                    // environment is passed to SetDefaultEnvironment. Both checks query the
                    // service again after the save.
                    DeploymentEnvironmentService.Current.SetDefaultEnvironment(deploymentEnvironment);
                }

                // Listeners of ChangesCommitted are notified before the dialog closes.
                var eventData = new DataEditorEventArgs(this);
                this.OnChangesCommitted(eventData);

                // The dialog closes only if its close command currently allows it.
                if (this.CloseCommand.CanExecute())
                {
                    this.CloseCommand.Execute();
                }
            }
            else
            {
                // A failed save leaves the dialog open and does not touch the default.
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    "The deployment environment cannot be updated.",
                    "Updating the project failed.");
            }
        }

        /// <summary>
        ///     Prepares the deployment environment to be saved.
        /// </summary>
        /// <returns>A variable of type <see cref="DeploymentEnvironment"/></returns>
        private DeploymentEnvironment PrepareDeploymentEnvironmentToBeSaved()
        {
            // The order matters. The type-specific object must exist first, and
            // StoreAzureInformation reads the DeploymentType set there.
            // StoreEnvironmentGeneralInformation then overwrites the DatabaseServerName set for
            // Azure with the view model's DatabaseServerName.
            DeploymentEnvironment deploymentEnvironment = this.CreateDeploymentEnvironmentByDeploymentType();
            this.StoreEnvironmentGeneralInformation(deploymentEnvironment);
            this.StoreViewElementWebConfigParameters(deploymentEnvironment);
            this.StoreRestDocumentationInformation(deploymentEnvironment);
            this.StoreAzureInformation(deploymentEnvironment);
            this.StoreCustomSettings(deploymentEnvironment);
            this.StoreCorsSettings(deploymentEnvironment);
            this.StoreServiceEndpointSettings(deploymentEnvironment);

            return deploymentEnvironment;
        }

        /// <summary>
        ///     Create the deployment environment by the deployment code in the view.
        /// </summary>
        /// <returns>A variable of type <see cref="DeploymentEnvironment"/></returns>
        private DeploymentEnvironment CreateDeploymentEnvironmentByDeploymentType()
        {
            DeploymentEnvironment deploymentEnvironment;
            switch (this.DeploymentType)
            {
                case DeploymentType.Local:
                    // A local environment carries only its web server and web site beyond the
                    // general fields.
                    deploymentEnvironment = new LocalDeploymentEnvironment(this.EnvironmentId) { WebServer = this.WebServer, WebSite = this.WebSite, DeploymentType = DeploymentType.Local };
                    break;

                case DeploymentType.MicrosoftAzure:
                    // The Azure remote password is encrypted only when IsRemotePasswordChanged is
                    // set. The server name is built from the selected SQL server, and becomes just
                    // .database.windows.net when none is selected.
                    deploymentEnvironment = new AzureEnvironment(this.EnvironmentId) { AzurePublishSettingsFileContent = this.AzurePublishSettingsFileContent, AzureWebSite = this.AzureWebSite, AzurePublishSettingsFile = this.AzurePublishSettingsFile, DeploymentType = DeploymentType.MicrosoftAzure, AzureRemotePassword = this.EncryptSecureString(this.RemotePassword, this.IsRemotePasswordChanged), DatabaseServerName = $"{this.SelectedAzureSqlServer?.ServerName}.database.windows.net"};
                    break;

                default:
                    // Every other type becomes a RemoteDeploymentEnvironment. The initializer sets
                    // Remote and the next line replaces it with the actual type, so a Production
                    // environment stays Production.
                    deploymentEnvironment = new RemoteDeploymentEnvironment(this.EnvironmentId) { WebServer = this.WebServer, WebSite = this.WebSite, RemotePortNumber = this.RemotePortNumber, RemoteUserName = this.RemoteUserName, EncryptedRemotePassword = this.EncryptSecureString(this.RemotePassword, this.IsRemotePasswordChanged), DeploymentType = DeploymentType.Remote };
                    deploymentEnvironment.DeploymentType = this.DeploymentType;
                    break;
            }

            // Any authentication type other than SqlServer is stored as Windows.
            if (this.DatabaseAuthenticationType == DatabaseAuthenticationType.SqlServer)
            {
                deploymentEnvironment.DatabaseAuthenticationType = DatabaseAuthenticationType.SqlServer;
            }
            else
            {
                deploymentEnvironment.DatabaseAuthenticationType = DatabaseAuthenticationType.Windows;
            }

            return deploymentEnvironment;
        }

        /// <summary>
        ///     Stores the general information for the new environment.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreEnvironmentGeneralInformation(DeploymentEnvironment deploymentEnvironment)
        {
            // Settings is read once here for the fallbacks below.
            var settings = Settings.Current;
            deploymentEnvironment.Name = this.EnvironmentName;
            deploymentEnvironment.Description = this.Description;
            deploymentEnvironment.IsShared = this.IsShared;
            deploymentEnvironment.DatabaseName = this.DatabaseName;
            // An unchanged password round-trips the encrypted text loaded by PopulateFields; a
            // changed password is encrypted now.
            deploymentEnvironment.EncryptedDatabasePassword = this.EncryptSecureString(this.DatabasePassword, this.IsDatabasePasswordChanged);
            deploymentEnvironment.DatabaseServerName = this.DatabaseServerName;
            deploymentEnvironment.DatabaseUserName = this.DatabaseUserName;
            // The text is parsed with the current culture, and empty text falls back to the
            // Settings date. Text that does not parse makes Convert.ToDateTime throw a
            // FormatException, which reaches the catch in CommitChanges.
            deploymentEnvironment.SystemDate = this.SystemDate.IsNotEmpty() ? Convert.ToDateTime(this.SystemDate) : settings.DefaultSystemDate;
            // Blank values fall back to the Settings defaults, the same as in PopulateFields;
            // MaxRequestLength and ExecutionTimeout are copied as they are.
            deploymentEnvironment.CurrencyCode = this.CurrencyCode.IsNotEmpty() ? this.CurrencyCode : settings.DefaultCurrencyCode;
            deploymentEnvironment.CurrencySymbol = this.CurrencySymbol.IsNotEmpty() ? this.CurrencySymbol : settings.DefaultCurrencySymbol;
            deploymentEnvironment.CurrencyDecimalCount = this.CurrencyDecimalCount.IsNotEmpty() ? this.CurrencyDecimalCount : settings.DefaultCurrencyDecimalCount;
            deploymentEnvironment.SessionTimeout = this.SessionTimeout.IsNotEmpty() ? this.SessionTimeout : settings.DefaultSessionTimeout;
            deploymentEnvironment.MaxRequestLength = this.MaxRequestLength;
            deploymentEnvironment.ExecutionTimeout = this.ExecutionTimeout;
            deploymentEnvironment.MaxJsonLength = this.MaxJsonLength.IsNotEmpty() ? this.MaxJsonLength : settings.DefaultMaxJsonLength;
            deploymentEnvironment.UseSingleSignOn = this.UseSingleSignOn;
        }

        /// <summary>
        ///     Stores the view element web config parameters.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreViewElementWebConfigParameters(DeploymentEnvironment deploymentEnvironment)
        {
            // Only the dictionary's values are copied. The composite keys are not stored, since
            // each parameter carries its own element id.
            if (this.WebConfigParameters.IsNotEmpty())
            {
                deploymentEnvironment.ViewElementWebConfigParameters = new List<EnvironmentWebConfigParameter>();

                foreach (var wcParameter in this.WebConfigParameters)
                {
                    deploymentEnvironment.ViewElementWebConfigParameters.Add(wcParameter.Value);
                }
            }

            // When the project has no parameters or no mime maps, these properties are left as the
            // new object has them.
            if (this.WebConfigMimeMaps.IsNotEmpty())
            {
                deploymentEnvironment.ViewElementWebConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>();

                foreach (var mimeMap in this.WebConfigMimeMaps)
                {
                    deploymentEnvironment.ViewElementWebConfigMimeMaps.Add(mimeMap);
                }
            }
        }

        /// <summary>
        ///     Stores the documentation information for the new environment.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreRestDocumentationInformation(DeploymentEnvironment deploymentEnvironment)
        {

            // Documentation is stored only when at least one of the nine fields has text;
            // otherwise the settings are set to null.
            if (this.IsRestDocumentationInformationPresent())
            {
                if (deploymentEnvironment.RestInformationSettings == null)
                {
                    // The freshly built environment may have no settings object yet, so one is
                    // created before the fields are copied.
                    deploymentEnvironment.RestInformationSettings = new RestInformationSettings();
                }

                deploymentEnvironment.RestInformationSettings.Description = this.RestDescription;
                deploymentEnvironment.RestInformationSettings.Version = this.RestVersion;
                deploymentEnvironment.RestInformationSettings.TermsOfService = this.RestTermsOfService;
                deploymentEnvironment.RestInformationSettings.Title = this.RestTitle;
                deploymentEnvironment.RestInformationSettings.ContactName = this.RestContactName;
                deploymentEnvironment.RestInformationSettings.ContactUrl = this.RestContactUrl;
                deploymentEnvironment.RestInformationSettings.ContactEmail = this.RestContactEmail;
                deploymentEnvironment.RestInformationSettings.LicenseUrl = this.RestLicenseUrl;
                deploymentEnvironment.RestInformationSettings.LicenseName = this.RestLicenseName;
            }
            else
            {
                deploymentEnvironment.RestInformationSettings = null;
            }
        }

        /// <summary>
        ///     Stores the information for the Azure environment if it is an Azure deployment.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreAzureInformation(DeploymentEnvironment deploymentEnvironment)
        {
            // Cleared first, so only Azure environments carry Azure settings.
            deploymentEnvironment.AzureSettings = null;
            if (deploymentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
            {
                // The database name, server and site are copied from the current fields.
                deploymentEnvironment.AzureSettings = new AzureSettings { AzureDatabaseName = this.DatabaseName, AzureDatabaseServer = this.DatabaseServerName, AzureWebSite = this.AzureWebSite };
                if (this.SelectedAzureSubscription != null)
                {
                    // A copy of the subscription is stored only when one is selected. A SQL server
                    // is stored only when one is also selected, as a single-item list.
                    deploymentEnvironment.AzureSettings.AzureSubscription = new AzureSubscription { SubscriptionId = this.SelectedAzureSubscription.SubscriptionId, SubscriptionName = this.SelectedAzureSubscription.SubscriptionName };
                    if (this.SelectedAzureSqlServer != null)
                    {
                        deploymentEnvironment.AzureSettings.AzureSubscription.AzureSqlServers = new ObservableCollection<AzureSqlServer>();
                        var azureSqlServer = new AzureSqlServer
                        {
                            ServerDisplayName = $"{deploymentEnvironment.AzureSettings.AzureSubscription.SubscriptionName} - {this.SelectedAzureSqlServer.ServerName}",
                            ServerName = this.SelectedAzureSqlServer.ServerName
                        };
                        deploymentEnvironment.AzureSettings.AzureSubscription.AzureSqlServers.Add(azureSqlServer);
                    }
                }
            }
        }

        /// <summary>
        ///     Validates if its necessary to store documentation information for the current deployment environment.
        /// </summary>
        /// <returns>True if there are not empty rest documentation fields. False otherwise.</returns>
        private bool IsRestDocumentationInformationPresent()
        {
            // Any single non-empty field is enough to return true.
            return this.RestDescription.IsNotEmpty() ||
                   this.RestVersion.IsNotEmpty() ||
                   this.RestTermsOfService.IsNotEmpty() ||
                   this.RestTitle.IsNotEmpty() ||
                   this.RestContactName.IsNotEmpty() ||
                   this.RestContactUrl.IsNotEmpty() ||
                   this.RestContactEmail.IsNotEmpty() ||
                   this.RestLicenseUrl.IsNotEmpty() ||
                   this.RestLicenseName.IsNotEmpty();
        }

        /// <summary>
        ///     Stores the custom settings.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreCustomSettings(DeploymentEnvironment deploymentEnvironment)
        {
            // Placeholder rows are skipped, and the rest are stored sorted by setting name, so the
            // saved order does not depend on the order of entry.
            var validCustomSettings =
                from entry in this.Entries
                where entry.IsPlaceHolder == false
                orderby entry.SettingName
                select entry;
            foreach (var customSetting in validCustomSettings)
            {
                deploymentEnvironment.CustomSettings.Add(
                    new DeploymentEnvironmentSetting { Name = customSetting.SettingName, Value = customSetting.CurrentValue });
            }
        }

        /// <summary>
        ///     Stores the cors settings.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreCorsSettings(DeploymentEnvironment deploymentEnvironment)
        {
            // Origins follow the same rule: non-placeholder rows only, sorted by origin text.
            var validCorsSettings =
                from entry in this.Origins
                where entry.IsPlaceHolder == false
                orderby entry.Origin
                select entry;
            foreach (var corsSetting in validCorsSettings)
            {
                deploymentEnvironment.CorsOrigins.Add(
                    corsSetting.Origin);
            }
        }

        /// <summary>
        ///     Stores the service endpoint settings.
        /// </summary>
        /// <param name="deploymentEnvironment">
        ///     The deployment environment.
        /// </param>
        private void StoreServiceEndpointSettings(DeploymentEnvironment deploymentEnvironment)
        {
            // Endpoint rows of each kind are stored without placeholders and sorted by name.
            // Original and new values are kept together so RetrieveServiceEndpoints can match them
            // the next time the editor opens.
            var validRestEndpointSettings =
                from entry in this.RestEndpoints
                where entry.IsPlaceHolder == false
                orderby entry.Name
                select entry;
            foreach (var restEndpointSetting in validRestEndpointSettings)
            {
                deploymentEnvironment.RestServiceEndpoints.Add(
                    new ServiceEndpointSetting { Name = restEndpointSetting.Name, OriginalValue = restEndpointSetting.OriginalValue, NewValue = restEndpointSetting.NewValue });
            }

            var validSoapEndpointSettings =
                from entry in this.SoapEndpoints
                where entry.IsPlaceHolder == false
                orderby entry.Name
                select entry;
            foreach (var soapEndpointSetting in validSoapEndpointSettings)
            {
                deploymentEnvironment.SoapServiceEndpoints.Add(
                    new ServiceEndpointSetting { Name = soapEndpointSetting.Name, OriginalValue = soapEndpointSetting.OriginalValue, NewValue = soapEndpointSetting.NewValue });
            }

            var validGrpcEndpointSettings =
                from entry in this.GrpcEndpoints
                where entry.IsPlaceHolder == false
                orderby entry.Name
                select entry;
            foreach (var grpcEndpointSetting in validGrpcEndpointSettings)
            {
                deploymentEnvironment.GrpcServiceEndpoints.Add(
                    new ServiceEndpointSetting { Name = grpcEndpointSetting.Name, OriginalValue = grpcEndpointSetting.OriginalValue, NewValue = grpcEndpointSetting.NewValue });
            }
        }

        /// <summary>
        ///     Encrypt secure string.
        /// </summary>
        /// <param name="toEncrypt">the secure string to encrypt.</param>
        /// <param name="isSecureStringChanged">Indicate if secure string has changed.</param>
        /// <returns>The encrypted string.</returns>
        private string EncryptSecureString(SecureString toEncrypt, bool isSecureStringChanged)
        {
            // Only a value flagged as changed is encrypted. An unflagged value is returned as its
            // plain text, which for a loaded password is the stored encrypted form.
            if (isSecureStringChanged)
            {
                // The key joins the Settings default key with the project's id, so different
                // projects use different keys.
                var encryptionKey = $"{Settings.Current.DefaultKey}{ProjectDefinition.Current.Id.Value}";
                return EncryptionUtil.Encrypt(toEncrypt.ConvertToUnsecureString(), encryptionKey);
            }
            return toEncrypt.ConvertToUnsecureString();
        }

        /// <summary>
        ///     Handles the property changed.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;

            // The OK command is re-evaluated only for the fields its validators read, plus a
            // ParameterValue change on a web config parameter. SelectedAzureSqlServer is not
            // listed, but its setter writes DatabaseServerName, which is.
            if ((propertyName == this.GetPropertyName(viewModel => viewModel.EnvironmentName)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DeploymentType)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DatabaseAuthenticationType)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DatabaseName)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DatabaseUserName)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DatabasePassword)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.DatabaseServerName)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.WebServer)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.WebSite)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.RemotePassword)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.RemoteUserName)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.RemotePortNumber)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.AzurePublishSettingsFileContent)) ||
                (propertyName == this.GetPropertyName(viewModel => viewModel.AzureWebSite)) ||
                ((sender.GetType() == typeof(EnvironmentWebConfigParameter)) && (propertyName == ((EnvironmentWebConfigParameter)sender).GetPropertyName(webConfigParameter => webConfigParameter.ParameterValue))))
            {
                // Makes the bound OK button query CanExecuteOkCommand again.
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Calls the validation to verify if it's necessary to create a shared token in the view.
        /// </summary>
        private bool IsSharedTokenExist()
        {
            // A shared environment is involved if the checkbox is set now or the saved environment
            // was shared.
            bool containSharedEnvironment = this.IsShared || (this.Editee != null && this.Editee.IsShared);

            // A shared default environment counts only while this environment is marked default.
            if (!containSharedEnvironment && this.IsDefault && this.DefaultEnvironment != null && this.DefaultEnvironment.IsShared)
            {
                containSharedEnvironment = true;
            }

            return containSharedEnvironment;
        }

        /// <summary>
        ///     Verify if it's necessary to change the default environment.
        /// </summary>
        private bool ValidateDefaultChanged()
        {
            // Stays false when no default exists; ValidateDefaultCreated covers that case.
            bool currentEnvironmentIsDefault = false;
            DeploymentEnvironment currentDefaultEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
            if (currentDefaultEnvironment != null)
            {
                // If this environment is the current default, a change means IsDefault was
                // cleared; for any other environment, a change means IsDefault was set. Example:
                // the default is A. Editing B with IsDefault checked returns true, and editing A
                // with it still checked returns false.
                if (currentDefaultEnvironment.Id.Equals(this.EnvironmentId))
                {
                    currentEnvironmentIsDefault = !this.IsDefault;
                }
                else
                {
                    currentEnvironmentIsDefault = this.IsDefault;
                }
            }

            return currentEnvironmentIsDefault;
        }

        /// <summary>
        ///     Verify if a default environment has been created.
        /// </summary>
        private bool ValidateDefaultCreated()
        {
            // True only when no default exists yet and this environment is marked default.
            return (DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment() == null) && this.IsDefault;
        }

        /// <summary>
        ///     Handles the custom settings collection change.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandleCustomSettingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added rows are hooked, so typing into them reaches MonitorCustomSettingChanges.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is CustomSettingEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged += this.MonitorCustomSettingChanges;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // On removal the selection is cleared and the removed rows are unhooked. The OK
                // command is then re-evaluated, since a duplicate or invalid row may be gone.
                this.SelectedItem = null;
                foreach (var item in e.OldItems)
                {
                    if (item is CustomSettingEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged -= this.MonitorCustomSettingChanges;
                    }
                }

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Handles the custom settings collection change.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandleCorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // CORS rows follow the same add and remove pattern as custom-setting rows.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is CorsSettingEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged += this.MonitorCustomSettingChanges;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.SelectedItem = null;
                foreach (var item in e.OldItems)
                {
                    if (item is CorsSettingEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged -= this.MonitorCustomSettingChanges;
                    }
                }

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Handles the endpoint collection change.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandleEndpointCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Endpoint rows of all three kinds follow the same add and remove pattern.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is ServiceEndpointEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged += this.MonitorCustomSettingChanges;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.SelectedItem = null;
                foreach (var item in e.OldItems)
                {
                    if (item is ServiceEndpointEntryViewItem viewItem)
                    {
                        viewItem.PropertyChanged -= this.MonitorCustomSettingChanges;
                    }
                }

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Monitor custom setting changed.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void MonitorCustomSettingChanges(object sender, PropertyChangedEventArgs e)
        {
            // One handler serves all three row kinds. The sender is tested against each type, and
            // only the matching block runs.
            var entryViewItem = sender as CustomSettingEntryViewItem;
            if (entryViewItem != null && entryViewItem.HasChanges)
            {
                // The first change to a placeholder row turns it into a real entry, and
                // PrepareItemCollections appends a fresh placeholder. For example, Entries of
                // [placeholder] becomes [edited row, new placeholder] once a name is typed.
                entryViewItem.IsPlaceHolder = false;
                this.PrepareItemCollections();
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }

            // CORS rows behave the same way: the edited row stops being a placeholder and a new
            // placeholder is appended.
            var corsEntryViewItem = sender as CorsSettingEntryViewItem;
            if (corsEntryViewItem != null && corsEntryViewItem.HasChanges)
            {
                corsEntryViewItem.IsPlaceHolder = false;
                this.PrepareItemCollections();
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }

            // Endpoint rows lose the placeholder flag when changed, but no new row is added, since
            // the endpoint lists are fixed by the project's references.
            var dependencyEntryViewItem = sender as ServiceEndpointEntryViewItem;
            if (dependencyEntryViewItem != null && dependencyEntryViewItem.HasChanges)
            {
                dependencyEntryViewItem.IsPlaceHolder = false;
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Prepare the item collection entries.
        /// </summary>
        private void PrepareItemCollections()
        {
            // A placeholder is added to each list only when none is present, so repeated calls
            // never pile up empty rows.
            var itemExists = this.Entries.Any(entry => entry.IsPlaceHolder);
            if (!itemExists)
            {
                this.Entries.Add(new CustomSettingEntryViewItem());
            }

            itemExists = this.Origins.Any(entry => entry.IsPlaceHolder);
            if (!itemExists)
            {
                this.Origins.Add(new CorsSettingEntryViewItem());
            }
        }

        /// <summary>
        ///     Validates that no other environment has the same name.
        /// </summary>
        /// <returns>True if the environment name is unique.</returns>
        private bool ValidateUniqueEnvironmentName()
        {
            // The name must differ from the name of every other environment, compared with ==, so
            // the match is case-sensitive. The environment being edited is skipped by id, so
            // keeping its own name passes.
            return !DeploymentEnvironmentService.Current.RetrieveAllEnvironments().Any(environment => !Equals(environment.Id, this.EnvironmentId) && this.EnvironmentName == environment.Name);
        }

        /// <summary>
        ///     Validates the custom settings.
        /// </summary>
        /// <returns>True if all custom settings are valid.</returns>
        private bool ValidateCustomSettings()
        {
            // Only non-placeholder rows are checked for a missing name or value, but the duplicate
            // count groups every row by name. One group of two rows named Key gives a count of 2,
            // and the check fails.
            var validSettings =
                from customSetting in this.Entries
                where (customSetting.IsPlaceHolder == false)
                select customSetting;

            // Empty Name or Value
            var countInvalidCustomSetting = validSettings.Where(customSettingItem => customSettingItem.SettingName.IsNullOrEmpty() || customSettingItem.CurrentValue.IsNullOrEmpty()).Count();

            // Duplicate Name
            var countDuplicateCustomSetting =
                (from customSetting in this.Entries
                 group customSetting by customSetting.SettingName)
                    .Where(grouping => grouping.Count() > 1)
                    .Sum(grouping => grouping.Count());

            return countInvalidCustomSetting == 0 && countDuplicateCustomSetting == 0;
        }

        /// <summary>
        ///     Validates the cors settings.
        /// </summary>
        /// <returns>True if all cors settings are valid.</returns>
        private bool ValidateCorsSettings()
        {
            Uri uri;

            // An origin is invalid only when it is non-empty and Uri.TryCreate rejects it as both
            // relative and absolute; empty origins pass. Any origin text that appears in two rows
            // fails the duplicate check.
            var validSettings =
                from customSetting in this.Origins
                where (customSetting.IsPlaceHolder == false)
                select customSetting;

            // Invalid origin
            var countInvalidCorsSetting = validSettings.Where(corsSettingItem => (!corsSettingItem.Origin.IsNullOrEmpty()) && (Uri.TryCreate(corsSettingItem.Origin, UriKind.RelativeOrAbsolute, out uri) == false)).Count();

            // Duplicate Name
            var countDuplicateCorsSetting =
                (from corsSetting in this.Origins
                 group corsSetting by corsSetting.Origin)
                    .Where(grouping => grouping.Count() > 1)
                    .Sum(grouping => grouping.Count());

            return countInvalidCorsSetting == 0 && countDuplicateCorsSetting == 0;
        }

        /// <summary>
        ///     Validates the service endpoint settings.
        /// </summary>
        /// <returns>True if all service endpoint settings are valid.</returns>
        private bool ValidateServiceEndpointSettings()
        {
            // For each endpoint kind, a non-placeholder row with a non-empty new value must parse
            // as a relative or absolute URI. Empty new values are allowed and mean no override.
            var countInvalidRestEndpointSetting = this.RestEndpoints.Where(endpoint => endpoint.IsPlaceHolder == false && !endpoint.NewValue.IsNullOrEmpty() && Uri.TryCreate(endpoint.NewValue, UriKind.RelativeOrAbsolute, out _) == false).Count();
            var countInvalidSoapEndpointSetting = this.SoapEndpoints.Where(endpoint => endpoint.IsPlaceHolder == false && !endpoint.NewValue.IsNullOrEmpty() && Uri.TryCreate(endpoint.NewValue, UriKind.RelativeOrAbsolute, out _) == false).Count();
            var countInvalidGrpcEndpointSetting = this.GrpcEndpoints.Where(endpoint => endpoint.IsPlaceHolder == false && !endpoint.NewValue.IsNullOrEmpty() && Uri.TryCreate(endpoint.NewValue, UriKind.RelativeOrAbsolute, out _) == false).Count();

            return countInvalidRestEndpointSetting == 0 && countInvalidSoapEndpointSetting == 0 && countInvalidGrpcEndpointSetting == 0;
        }

        /// <summary>
        ///     Reads certificate from publish settings file, gets the profileName portion, the file name and sets properties on this instance.
        /// </summary>
        /// <returns>
        ///     File name.
        /// </returns>
        private string GetProfileNameFromPublishSettingsFile()
        {
            // Returns null when there is no stored publish settings content.
            XmlDocument xmlDoc = this.CreateXmlDocument();

            if (xmlDoc != null)
            {
                // Reads the profileName attribute of the first publishProfile element.
                return xmlDoc.SelectSingleNode("//publishData/publishProfile").Attributes["profileName"].Value;
            }

            return null;
        }

        /// <summary>
        ///     Creates a file from the xml stored in this instance object.
        /// </summary>
        /// <returns>The file.</returns>
        private XmlDocument CreateXmlDocument()
        {
            // Empty or null content yields no document, so callers check for null.
            if (string.IsNullOrEmpty(this.AzurePublishSettingsFileContent))
            {
                return null;
            }

            // The content is the Base64 text produced by ReadAllToBase64String; it is decoded and
            // read as UTF-8 XML.
            byte[] data = Convert.FromBase64String(this.AzurePublishSettingsFileContent);
            string decodedString = System.Text.Encoding.UTF8.GetString(data);
            // A null XmlResolver stops the document from resolving external resources while it
            // loads.
            var xmlToParse = new XmlDocument { XmlResolver = null };
            xmlToParse.LoadXml(decodedString);

            return xmlToParse;
        }

        /// <summary>
        /// Checks the site fields the chosen deployment type uses: web server and site for every
        /// non-Azure type, or an Azure site plus a selected subscription for Azure.
        /// </summary>
        private bool ValidateWebSite()
        {
            bool validWebSite = true;
            switch (this.DeploymentType)
            {
                case DeploymentType.Local:
                    validWebSite = this.WebServer.IsNotEmpty() && this.WebSite.IsNotEmpty();
                    break;
                case DeploymentType.MicrosoftAzure:
                    validWebSite = this.AzureWebSite.IsNotEmpty() && this.SelectedAzureSubscription != null;
                    break;
                default:
                    validWebSite = this.WebServer.IsNotEmpty() && this.WebSite.IsNotEmpty();
                    break;
            }
            return validWebSite;
        }

        /// <summary>
        ///     Removes a setting entry from the collection of entries, if found.
        /// </summary>
        /// <param name="customSettingEntryViewItem">
        ///     The custom entry view model.
        /// </param>
        private void RemoveCustomSetting(CustomSettingEntryViewItem customSettingEntryViewItem)
        {
            // Remove does nothing when the row is not in the list. Removing the placeholder itself
            // makes PrepareItemCollections add a new one.
            this.Entries.Remove(customSettingEntryViewItem);
            this.PrepareItemCollections();
            this.OkButtonCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Removes a cors entry from the collection of entries, if found.
        /// </summary>
        /// <param name="corsSettingEntryViewItem">
        ///     The cors entry view model.
        /// </param>
        private void RemoveCorsEntry(CorsSettingEntryViewItem corsSettingEntryViewItem)
        {
            // Same as for custom settings: the row is removed, a placeholder is restored if
            // needed, and OK is re-evaluated.
            this.Origins.Remove(corsSettingEntryViewItem);
            this.PrepareItemCollections();
            this.OkButtonCommand.RaiseCanExecuteChanged();
        }

        #endregion

        /// <summary>
        ///     Executes the get azure publish settings file.
        /// </summary>
        private void ExecuteGetAzurePublishSettingsFileCommand()
        {
            // The dialog lists only files with the publishsettings extension.
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Publish Settings|*.publishsettings" };

            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only true, meaning the user picked a file,
            // continues.
            if (result == true)
            {
                // Open document
                string filename = dlg.FileName;

                if (filename.IsNotEmpty() && FileSystemAccessService.Current.FileExists(filename))
                {
                    // The file is kept as Base64 text in AzurePublishSettingsFileContent. That
                    // property is what CreateXmlDocument decodes and what is saved with the
                    // environment.
                    this.AzurePublishSettingsFileContent = FileSystemAccessService.Current.ReadAllToBase64String(filename);
                    XmlDocument xmlDoc = this.CreateXmlDocument();

                    // checks if publishsettings file is valid
                    if (xmlDoc?.SelectSingleNode("//publishData/publishProfile") == null)
                    {
                        // A file without a publishProfile element clears the site, profile name
                        // and database fields and stops here.
                        this.ClearAzureControlsWithData();
                        return;
                    }
                    // A valid profile fills the site, profile name and database fields.
                    this.DisplayAzureInformation(xmlDoc);
                }
            }
        }

        /// <summary>
        ///     Determines whether this instance [can execute import azure publish settings] the specified parameter.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance [can execute import azure publish settings] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteGetAzurePublishSettingsFileCommand()
        {
            return true;
        }

        /// <summary>
        ///     Clears the controls with data.
        /// </summary>
        private void ClearAzureControlsWithData()
        {
            // Clears the fields a publish profile fills; DatabaseUserName is not among them.
            this.AzureWebSite = null;
            this.AzurePublishSettingsFile = null;
            this.DatabaseName = null;
            this.DatabaseServerName = null;
            this.DatabasePassword = null;
        }

        /// <summary>
        ///     Displays the azure publishing profile information.
        /// </summary>
        /// <param name="xmlDoc">The element to pull the azure settings from.</param>
        private void DisplayAzureInformation(XmlDocument xmlDoc)
        {
            if (xmlDoc != null)
            {
                this.AzureWebSite = xmlDoc.SelectSingleNode("//publishData/publishProfile").Attributes["destinationAppUrl"].Value.RemoveAll("http://");
                this.AzurePublishSettingsFile = xmlDoc.SelectSingleNode("//publishData/publishProfile").Attributes["profileName"].Value;
                // The connection string is split on semicolons and each part on the equals sign.
                // For example, Data Source=s1;Initial Catalog=db1 sets DatabaseServerName to s1
                // and DatabaseName to db1. Keys are matched exactly, and other keys are ignored.
                foreach (var conn in xmlDoc.SelectSingleNode("//publishData/publishProfile").Attributes["SQLServerDBConnectionString"].Value.Split(';'))
                {
                    var conVal = conn.Split('=');
                    switch (conVal[0])
                    {
                        case "Data Source":
                            this.DatabaseServerName = conVal[1];
                            break;
                        case "Initial Catalog":
                            this.DatabaseName = conVal[1];
                            break;
                        case "User Id":
                            this.DatabaseUserName = conVal[1];
                            break;
                        case "Password":
                            // The password goes straight into a secure string;
                            // IsDatabasePasswordChanged is not touched here.
                            this.DatabasePassword = conVal[1].ConvertToSecureString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the type name.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> containing the type name.
        /// </returns>
        private string RetrieveClassName()
        {
            // Supplies the runtime type name for the exception log message in CommitChanges.
            return this.GetType().Name;
        }

        #region Properties  ---------------------------------------------------

        /// <summary>
        ///     Gets or sets a value indicating whether this is the update scenario.
        /// </summary>
        /// <summary>
        /// The saved environment being edited; null for a new one.
        /// </summary>
        public DeploymentEnvironment Editee { get; private set; }

        /// <summary>
        /// True when InitializeModel found a saved environment for the navigated id.
        /// </summary>
        public bool IsUpdate => this.Editee != null;

        /// <summary>
        ///     Gets or sets a value indicating whether this is the default.
        /// </summary>
        public bool IsDefault
        {
            get => this.isDefault;

            set
            {
                // Setters in this region return early when the value is unchanged, so repeating an
                // assignment raises no notification.
                if (this.isDefault == value)
                {
                    return;
                }

                this.OnPropertyChanging("IsDefault");
                this.isDefault = value;
                this.OnPropertyChanged("IsDefault");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this is the shared.
        /// </summary>
        public bool IsShared
        {
            get => this.isShared;

            set
            {
                if (this.isShared == value)
                {
                    return;
                }

                this.OnPropertyChanging("IsShared");
                this.isShared = value;
                this.OnPropertyChanged("IsShared");
            }
        }

        /// <summary>
        ///     Gets or sets the type of the deployment.
        /// </summary>
        public DeploymentType DeploymentType
        {
            get => this.deploymentType;

            set
            {
                if (this.deploymentType == value)
                {
                    return;
                }

                // Besides DeploymentType itself, the three derived flags are announced, since each
                // is computed from it. The field reset runs after the notifications.
                this.OnPropertyChanging("IsLocalEnvironment");
                this.OnPropertyChanging("IsRemoteEnvironment");
                this.OnPropertyChanging("IsAzureEnvironment");
                this.OnPropertyChanging("DeploymentType");
                this.deploymentType = value;
                this.OnPropertyChanged("IsLocalEnvironment");
                this.OnPropertyChanged("IsRemoteEnvironment");
                this.OnPropertyChanged("IsAzureEnvironment");
                this.OnPropertyChanged("DeploymentType");

                // Updates the fieds with the current deployment types
                this.ResetFieldsByDeploymentType();
            }
        }

        /// <summary>
        ///     Gets or sets the database name.
        /// </summary>
        public string DatabaseName
        {
            get => this.databaseName;

            set
            {
                if (string.Equals(this.databaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("DatabaseName");
                this.databaseName = value;
                this.OnPropertyChanged("DatabaseName");
            }
        }

        /// <summary>
        ///     Gets or sets the database password.
        /// </summary>
        public SecureString DatabasePassword
        {
            // The getter is private, so bindings can write the password but cannot read it back.
            private get => this.databasePassword;

            set
            {
                // SecureString does not override Equals, so this compares references, and any new
                // instance counts as a change.
                if (Equals(this.databasePassword, value))
                {
                    return;
                }

                this.OnPropertyChanging("DatabasePassword");
                this.databasePassword = value;
                this.OnPropertyChanged("DatabasePassword");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is database password changed.
        /// </summary>
        /// <value><c>true</c> if this instance is database password changed; otherwise, <c>false</c>.</value>
        public bool IsDatabasePasswordChanged
        {
            // StoreEnvironmentGeneralInformation reads this flag to decide whether
            // EncryptSecureString encrypts the database password.
            get => this.isDatabasePasswordChanged;

            set
            {
                if (this.isDatabasePasswordChanged == value)
                {
                    return;
                }

                this.OnPropertyChanging("IsDatabasePasswordChanged");
                this.isDatabasePasswordChanged = value;
                this.OnPropertyChanged("IsDatabasePasswordChanged");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is remote password changed.
        /// </summary>
        /// <value><c>true</c> if this instance is remote password changed; otherwise, <c>false</c>.</value>
        public bool IsRemotePasswordChanged
        {
            // CreateDeploymentEnvironmentByDeploymentType reads this flag to decide whether the
            // remote or Azure password is encrypted.
            get => this.isRemotePasswordChanged;

            set
            {
                if (this.isRemotePasswordChanged == value)
                {
                    return;
                }

                this.OnPropertyChanging("IsRemotePasswordChanged");
                this.isRemotePasswordChanged = value;
                this.OnPropertyChanged("IsRemotePasswordChanged");
            }
        }

        /// <summary>
        ///     Gets or sets the database server name.
        /// </summary>
        public string DatabaseServerName
        {
            get => this.databaseServerName;

            set
            {
                if (string.Equals(this.databaseServerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("DatabaseServerName");
                this.databaseServerName = value;
                this.OnPropertyChanged("DatabaseServerName");
            }
        }

        /// <summary>
        ///     Gets or sets the database user name.
        /// </summary>
        public string DatabaseUserName
        {
            get => this.databaseUserName;

            set
            {
                if (string.Equals(this.databaseUserName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("DatabaseUserName");
                this.databaseUserName = value;
                this.OnPropertyChanged("DatabaseUserName");
            }
        }

        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        public string Description
        {
            get => this.description;

            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("Description");
                this.description = value;
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the web server.
        /// </summary>
        public string WebServer
        {
            get => this.webServer;

            set
            {
                if (string.Equals(this.webServer, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("WebServer");
                this.webServer = value;
                this.OnPropertyChanged("WebServer");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the web.
        /// </summary>
        public string WebSite
        {
            get => this.webSite;

            set
            {
                if (string.Equals(this.webSite, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("WebSite");
                this.webSite = value;
                this.OnPropertyChanged("WebSite");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the azure publish settings file.
        /// </summary>
        public string AzurePublishSettingsFile
        {
            get => this.azurePublishSettingsFile;

            set
            {
                if (string.Equals(this.azurePublishSettingsFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("AzurePublishSettingsFile");
                this.azurePublishSettingsFile = value;
                this.OnPropertyChanged("AzurePublishSettingsFile");
            }
        }

        /// <summary>
        ///     Gets or sets the azure publish settings file content.
        /// </summary>
        public string AzurePublishSettingsFileContent
        {
            get => this.azurePublishSettingsFileContent;

            set
            {
                if (string.Equals(this.azurePublishSettingsFileContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("AzurePublishSettingsFileContent");
                this.azurePublishSettingsFileContent = value;
                this.OnPropertyChanged("AzurePublishSettingsFileContent");
            }
        }

        /// <summary>
        ///     Gets or sets the azure application name.
        /// </summary>
        public string AzureApplicationName
        {
            // Derived from AzureWebSite. Null gives an empty string, app1.host gives app1, and a
            // value with no dot is returned whole.
            get
            {
                if (this.AzureWebSite == null)
                {
                    return string.Empty;
                }

                var dotIndex = this.AzureWebSite.IndexOf(".");
                return dotIndex < 0 ? this.AzureWebSite : this.AzureWebSite.Substring(0, dotIndex);
            }
        }

        /// <summary>
        ///     Gets or sets the azure web site.
        /// </summary>
        public string AzureWebSite
        {
            get => this.azureWebSite;

            set
            {
                if (string.Equals(this.azureWebSite, value, StringComparison.Ordinal))
                {
                    return;
                }

                // AzureApplicationName is derived from this value, so its notifications are raised
                // together with the site's.
                this.OnPropertyChanging("AzureApplicationName");
                this.OnPropertyChanging("AzureWebSite");
                this.azureWebSite = value;
                this.OnPropertyChanged("AzureApplicationName");
                this.OnPropertyChanged("AzureWebSite");
            }
        }

        /// <summary>
        ///     Gets or sets the remote port number.
        /// </summary>
        public string RemotePortNumber
        {
            get => this.remotePortNumber;

            set
            {
                if (string.Equals(this.remotePortNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RemotePortNumber");
                this.remotePortNumber = value;
                this.OnPropertyChanged("RemotePortNumber");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the remote user.
        /// </summary>
        public string RemoteUserName
        {
            get => this.remoteUserName;

            set
            {
                if (string.Equals(this.remoteUserName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RemoteUserName");
                this.remoteUserName = value;
                this.OnPropertyChanged("RemoteUserName");
            }
        }

        /// <summary>
        ///     Gets or sets the remote password.
        /// </summary>
        public SecureString RemotePassword
        {
            private get => this.remotePassword;

            set
            {
                if (Equals(this.remotePassword, value))
                {
                    return;
                }

                this.OnPropertyChanging("RemotePassword");
                this.remotePassword = value;
                this.OnPropertyChanged("RemotePassword");
            }
        }

        /// <summary>
        ///     Gets the get azure publish settings file command.
        /// </summary>
        public DelegateCommand GetAzurePublishSettingsFileCommand
        {
            get => this.getAzurePublishSettingsFileCommand;

            set
            {
                if (Equals(this.getAzurePublishSettingsFileCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging("GetAzurePublishSettingsFileCommand");
                this.getAzurePublishSettingsFileCommand = value;
                this.OnPropertyChanged("GetAzurePublishSettingsFileCommand");
            }
        }

        /// <summary>
        ///     Gets the delete setting entry command.
        /// </summary>
        public DelegateCommand<CustomSettingEntryViewItem> DeleteSettingEntryCommand
        {
            get => this.deleteSettingEntryCommand;

            set
            {
                this.OnPropertyChanging("DeleteSettingEntryCommand");

                if (Equals(this.deleteSettingEntryCommand, value))
                {
                    return;
                }

                this.deleteSettingEntryCommand = value;
                this.OnPropertyChanged("DeleteSettingEntryCommand");
            }
        }

        /// <summary>
        ///     Gets the delete cors entry command.
        /// </summary>
        public DelegateCommand<CorsSettingEntryViewItem> DeleteCorsEntryCommand
        {
            get => this.deleteCorsEntryCommand;

            set
            {
                this.OnPropertyChanging("DeleteCorsEntryCommand");

                if (Equals(this.deleteCorsEntryCommand, value))
                {
                    return;
                }

                this.deleteCorsEntryCommand = value;
                this.OnPropertyChanged("DeleteCorsEntryCommand");
            }
        }

        /// <summary>
        ///     Gets or sets the database authentication type.
        /// </summary>
        public DatabaseAuthenticationType DatabaseAuthenticationType
        {
            get => this.databaseAuthenticationType;

            set
            {
                if (this.databaseAuthenticationType == value)
                {
                    return;
                }

                // When changing the DatabaseAuthentication type, raise property changed on model to update
                // the IsDatabaseCredentialsEnabled flag which will be used on the IsEnabled for the username and password fields
                this.OnPropertyChanging("IsDatabaseCredentialsEnabled");
                this.OnPropertyChanging("DatabaseAuthenticationType");
                this.databaseAuthenticationType = value;
                this.OnPropertyChanged("IsDatabaseCredentialsEnabled");
                this.OnPropertyChanged("DatabaseAuthenticationType");
                // Clearing the credentials after the new type is stored means every switch of
                // authentication type starts with an empty user name and password.
                this.ResetFieldsByDatabaseAuthenticationType();
            }
        }

        /// <summary>
        ///     Gets or sets the entries.
        /// </summary>
        public ObservableCollection<CustomSettingEntryViewItem> Entries
        {
            get => this.entries;

            private set
            {
                this.OnPropertyChanging("Entries");

                if (Equals(this.Entries, value))
                {
                    return;
                }

                this.entries = value;
                this.OnPropertyChanged("Entries");
            }
        }

        /// <summary>
        ///     Gets the origins.
        /// </summary>
        public ObservableCollection<CorsSettingEntryViewItem> Origins => this.origins;

        /// <summary>
        ///     Gets or sets the REST endpoints.
        /// </summary>
        public ObservableCollection<ServiceEndpointEntryViewItem> RestEndpoints
        {
            get => this.restEndpoints;

            private set
            {
                // The derived service-reference flags are announced together with the list.
                this.OnPropertyChanging("HasRestServiceReferences");
                this.OnPropertyChanging("HasAnyServiceReferences");
                this.OnPropertyChanging("RestEndpoints");

                if (Equals(this.RestEndpoints, value))
                {
                    return;
                }

                this.restEndpoints = value;
                this.OnPropertyChanged("HasRestServiceReferences");
                this.OnPropertyChanged("HasAnyServiceReferences");
                this.OnPropertyChanged("RestEndpoints");
            }
        }

        /// <summary>
        ///     Gets or sets the SOAP endpoints.
        /// </summary>
        public ObservableCollection<ServiceEndpointEntryViewItem> SoapEndpoints
        {
            get => this.soapEndpoints;

            private set
            {
                this.OnPropertyChanging("HasSoapServiceReferences");
                this.OnPropertyChanging("HasAnyServiceReferences");
                this.OnPropertyChanging("SoapEndpoints");

                if (Equals(this.SoapEndpoints, value))
                {
                    return;
                }

                this.soapEndpoints = value;
                this.OnPropertyChanged("HasSoapServiceReferences");
                this.OnPropertyChanged("HasAnyServiceReferences");
                this.OnPropertyChanged("SoapEndpoints");
            }
        }

        /// <summary>
        ///     Gets or sets the gRPC endpoints.
        /// </summary>
        public ObservableCollection<ServiceEndpointEntryViewItem> GrpcEndpoints
        {
            get => this.grpcEndpoints;

            private set
            {
                this.OnPropertyChanging("HasGrpcServiceReferences");
                this.OnPropertyChanging("HasAnyServiceReferences");
                this.OnPropertyChanging("GrpcEndpoints");

                if (Equals(this.GrpcEndpoints, value))
                {
                    return;
                }

                this.grpcEndpoints = value;
                this.OnPropertyChanged("HasGrpcServiceReferences");
                this.OnPropertyChanged("HasAnyServiceReferences");
                this.OnPropertyChanged("GrpcEndpoints");
            }
        }

        /// <summary>
        ///     Gets or sets the selected item.
        /// </summary>
        public CustomSettingEntryViewItem SelectedItem
        {
            get => this.selectedItem;

            set
            {
                if (Equals(this.selectedItem, value))
                {
                    return;
                }

                this.OnPropertyChanging("SelectedItem");
                this.selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is local environment.
        /// </summary>
        public bool IsLocalEnvironment => this.DeploymentType != DeploymentType.MicrosoftAzure;

        /// <summary>
        ///     Gets a value indicating whether this instance is remote environment.
        /// </summary>
        public bool IsRemoteEnvironment => this.DeploymentType == DeploymentType.PreProduction || this.DeploymentType == DeploymentType.Production || this.DeploymentType == DeploymentType.Remote;

        /// <summary>
        ///     Gets a value indicating whether this is the database enabled.
        /// </summary>
        public bool IsDatabaseEnabled => ProjectDefinition.Current.IsDatabaseEnabled;

        /// <summary>
        ///     Gets a value indicating whether this instance is database credentials enabled.
        /// </summary>
        public bool IsDatabaseCredentialsEnabled => this.IsDatabaseEnabled && (this.DatabaseAuthenticationType == DatabaseAuthenticationType.SqlServer);

        /// <summary>
        ///     Gets a value indicating whether this instance is azure environment.
        /// </summary>
        public bool IsAzureEnvironment => this.DeploymentType == DeploymentType.MicrosoftAzure;

        /// <summary>
        ///     Gets the environment identifier.
        /// </summary>
        public Identifier EnvironmentId
        {
            get => this.environmentId;

            private set
            {
                if (this.environmentId == value)
                {
                    return;
                }

                this.OnPropertyChanging("EnvironmentId");
                this.environmentId = value;
                this.OnPropertyChanged("EnvironmentId");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the environment.
        /// </summary>
        public string EnvironmentName
        {
            get => this.environmentName;

            set
            {
                if (string.Equals(this.environmentName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("EnvironmentName");
                this.environmentName = value;
                this.OnPropertyChanged("EnvironmentName");
            }
        }

        /// <summary>
        ///     Gets or sets the system date.
        /// </summary>
        public string SystemDate
        {
            get => this.systemDate;

            set
            {
                if (string.Equals(this.systemDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("SystemDate");
                this.systemDate = value;
                this.OnPropertyChanged("SystemDate");
            }
        }

        /// <summary>
        ///     Gets or sets the currency code.
        /// </summary>
        public string CurrencyCode
        {
            get => this.currencyCode;

            set
            {
                if (string.Equals(this.currencyCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("CurrencyCode");
                this.currencyCode = value;
                this.OnPropertyChanged("CurrencyCode");
            }
        }

        /// <summary>
        ///     Gets or sets the currency symbol.
        /// </summary>
        public string CurrencySymbol
        {
            get => this.currencySymbol;

            set
            {
                if (string.Equals(this.currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("CurrencySymbol");
                this.currencySymbol = value;
                this.OnPropertyChanged("CurrencySymbol");
            }
        }

        /// <summary>
        ///     Gets or sets the currency decimal count.
        /// </summary>
        public string CurrencyDecimalCount
        {
            get => this.currencyDecimalCount;

            set
            {
                if (string.Equals(this.currencyDecimalCount, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("CurrencyDecimalCount");
                this.currencyDecimalCount = value;
                this.OnPropertyChanged("CurrencyDecimalCount");
            }
        }

        /// <summary>
        ///     Gets or sets the session timeout.
        /// </summary>
        public string SessionTimeout
        {
            get => this.sessionTimeout;

            set
            {
                if (string.Equals(this.sessionTimeout, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("SessionTimeout");
                this.sessionTimeout = value;
                this.OnPropertyChanged("SessionTimeout");
            }
        }

        /// <summary>
        ///     Gets or sets the max request length.
        /// </summary>
        public string MaxRequestLength
        {
            get => this.maxRequestLength;

            set
            {
                if (string.Equals(this.maxRequestLength, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("MaxRequestLength");
                this.maxRequestLength = value;
                this.OnPropertyChanged("MaxRequestLength");
            }
        }

        /// <summary>
        ///     Gets or sets the execution timeout.
        /// </summary>
        public string ExecutionTimeout
        {
            get => this.executionTimeout;

            set
            {
                if (string.Equals(this.executionTimeout, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("ExecutionTimeout");
                this.executionTimeout = value;
                this.OnPropertyChanged("ExecutionTimeout");
            }
        }

        /// <summary>
        ///     Gets or sets the max JSON length.
        /// </summary>
        public string MaxJsonLength
        {
            get => this.maxJsonLength;

            set
            {
                if (string.Equals(this.maxJsonLength, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("MaxJsonLength");
                this.maxJsonLength = value;
                this.OnPropertyChanged("MaxJsonLength");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is single sign on enabled.
        /// </summary>
        public bool UseSingleSignOn
        {
            get => this.useSingleSignOn;

            set
            {
                if (this.useSingleSignOn == value)
                {
                    return;
                }

                this.OnPropertyChanging("UseSingleSignOn");
                this.useSingleSignOn = value;
                this.OnPropertyChanged("UseSingleSignOn");
            }
        }

        /// <summary>
        ///     Gets or sets the REST description.
        /// </summary>
        public string RestDescription
        {
            get => this.restDescription;

            set
            {
                if (string.Equals(this.restDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestDescription");
                this.restDescription = value;
                this.OnPropertyChanged("RestDescription");
            }
        }

        /// <summary>
        ///     Gets or sets the REST version.
        /// </summary>
        public string RestVersion
        {
            get => this.restVersion;

            set
            {
                if (string.Equals(this.restVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestVersion");
                this.restVersion = value;
                this.OnPropertyChanged("RestVersion");
            }
        }

        /// <summary>
        ///     Gets or sets the REST terms of service.
        /// </summary>
        public string RestTermsOfService
        {
            get => this.restTermsOfService;

            set
            {
                if (string.Equals(this.restTermsOfService, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestTermsOfService");
                this.restTermsOfService = value;
                this.OnPropertyChanged("RestTermsOfService");
            }
        }

        /// <summary>
        ///     Gets or sets the REST title.
        /// </summary>
        public string RestTitle
        {
            get => this.restTitle;

            set
            {
                if (string.Equals(this.restTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestTitle");
                this.restTitle = value;
                this.OnPropertyChanged("RestTitle");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the REST contact.
        /// </summary>
        public string RestContactName
        {
            get => this.restContactName;

            set
            {
                if (string.Equals(this.restContactName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestContactName");
                this.restContactName = value;
                this.OnPropertyChanged("RestContactName");
            }
        }

        /// <summary>
        ///     Gets or sets the REST contact URL.
        /// </summary>
        public string RestContactUrl
        {
            get => this.restContactUrl;

            set
            {
                if (string.Equals(this.restContactUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestContactUrl");
                this.restContactUrl = value;
                this.OnPropertyChanged("RestContactUrl");
            }
        }

        /// <summary>
        ///     Gets or sets the REST contact email.
        /// </summary>
        public string RestContactEmail
        {
            get => this.restContactEmail;

            set
            {
                if (string.Equals(this.restContactEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestContactEmail");
                this.restContactEmail = value;
                this.OnPropertyChanged("RestContactEmail");
            }
        }

        /// <summary>
        ///     Gets or sets the REST license URL.
        /// </summary>
        public string RestLicenseUrl
        {
            get => this.restLicenseUrl;

            set
            {
                if (string.Equals(this.restLicenseUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestLicenseUrl");
                this.restLicenseUrl = value;
                this.OnPropertyChanged("RestLicenseUrl");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the REST license.
        /// </summary>
        public string RestLicenseName
        {
            get => this.restLicenseName;

            set
            {
                if (string.Equals(this.restLicenseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging("RestLicenseName");
                this.restLicenseName = value;
                this.OnPropertyChanged("RestLicenseName");
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has any service references.
        /// </summary>
        public bool HasAnyServiceReferences => this.HasRestServiceReferences || this.HasGrpcServiceReferences || this.HasSoapServiceReferences;

        /// <summary>
        ///     Gets a value indicating whether this instance has REST service references.
        /// </summary>
        public bool HasRestServiceReferences => this.RestEndpoints.Any();

        /// <summary>
        ///     Gets a value indicating whether this instance has SOAP service references.
        /// </summary>
        public bool HasSoapServiceReferences => this.SoapEndpoints.Any();

        /// <summary>
        ///     Gets a value indicating whether this instance has gRPC service references.
        /// </summary>
        public bool HasGrpcServiceReferences => this.GrpcEndpoints.Any();

        /// <summary>
        ///     Gets or sets a value indicating whether this instance has web config parameters.
        /// </summary>
        public bool HasWebConfigParameterProviders
        {
            get => this.hasWebConfigParameterProviders;

            set
            {
                if (this.hasWebConfigParameterProviders == value)
                {
                    return;
                }

                this.OnPropertyChanging("HasWebConfigParameterProviders");
                this.hasWebConfigParameterProviders = value;
                this.OnPropertyChanged("HasWebConfigParameterProviders");
            }
        }

        /// <summary>
        /// Gets or sets the list of web.config parameters.
        /// </summary>
        public Dictionary<string, EnvironmentWebConfigParameter> WebConfigParameters
        {
            get => this.webConfigParameters;

            set
            {
                this.OnPropertyChanging("WebConfigParameters");

                if (Equals(this.WebConfigParameters, value))
                {
                    return;
                }

                this.webConfigParameters = value;
                this.OnPropertyChanged("WebConfigParameters");
            }
        }

        /// <summary>
        ///     Gets or sets the list of web.config mime maps.
        /// </summary>
        public List<EnvironmentWebConfigMimeMap> WebConfigMimeMaps
        {
            get => this.webConfigMimeMaps;

            set
            {
                this.OnPropertyChanging("WebConfigMimeMaps");

                if (Equals(this.WebConfigMimeMaps, value))
                {
                    return;
                }

                this.webConfigMimeMaps = value;
                this.OnPropertyChanged("WebConfigMimeMaps");
            }
        }

        /// <summary>
        ///     Gets or sets the deployment type descriptions.
        /// </summary>
        public ObservableCollection<EnumDescription> DeploymentTypeDescriptions
        {
            get => this.deploymentTypeDescriptions;

            private set
            {
                this.OnPropertyChanging("DeploymentTypeDescriptions");

                if (Equals(this.DeploymentTypeDescriptions, value))
                {
                    return;
                }

                this.deploymentTypeDescriptions = value;
                this.OnPropertyChanged("DeploymentTypeDescriptions");
            }
        }

        /// <summary>
        ///     Gets or sets the database authentication descriptions.
        /// </summary>
        public ObservableCollection<EnumDescription> DatabaseAuthenticationDescriptions
        {
            get => this.databaseAuthenticationDescriptions;

            private set
            {
                this.OnPropertyChanging("DatabaseAuthenticationDescriptions");

                if (Equals(this.DatabaseAuthenticationDescriptions, value))
                {
                    return;
                }

                this.databaseAuthenticationDescriptions = value;
                this.OnPropertyChanged("DatabaseAuthenticationDescriptions");
            }
        }

        /// <summary>
        ///     Gets or sets the list of Azure subscriptions.
        /// </summary>
        public ObservableCollection<AzureSubscription> AzureSubscriptions
        {
            get => this.azureSubscriptions;

            set
            {
                this.OnPropertyChanging("AzureSubscriptions");

                if (Equals(this.AzureSubscriptions, value))
                {
                    return;
                }

                this.azureSubscriptions = value;
                this.OnPropertyChanged("AzureSubscriptions");
            }
        }

        /// <summary>
        ///     Gets or sets the selected Azure subscription.
        /// </summary>
        public AzureSubscription SelectedAzureSubscription
        {
            get => this.selectedAzureSubscription;

            set
            {
                if (Equals(this.selectedAzureSubscription, value))
                {
                    return;
                }

                this.OnPropertyChanging("SelectedAzureSubscription");
                this.selectedAzureSubscription = value;
                this.OnPropertyChanged("SelectedAzureSubscription");
            }
        }

        /// <summary>
        ///     Gets or sets the list of Azure SQL servers.
        /// </summary>
        public ObservableCollection<AzureSqlServer> AzureSqlServers
        {
            get => this.azureSqlServers;

            set
            {
                this.OnPropertyChanging("AzureSqlServers");

                if (Equals(this.AzureSqlServers, value))
                {
                    return;
                }

                this.azureSqlServers = value;
                this.OnPropertyChanged("AzureSqlServers");
            }
        }

        /// <summary>
        ///     Gets or sets the selected Azure SQL servers.
        /// </summary>
        public AzureSqlServer SelectedAzureSqlServer
        {
            get => this.selectedAzureSqlServer;

            set
            {
                if (Equals(this.selectedAzureSqlServer, value))
                {
                    return;
                }

                this.OnPropertyChanging("SelectedAzureSqlServer");
                this.selectedAzureSqlServer = value;
                this.OnPropertyChanged("SelectedAzureSqlServer");

                // Selecting a server also rewrites DatabaseServerName as the server name plus
                // .database.windows.net; clearing the selection leaves just that suffix.
                this.DatabaseServerName = $"{this.selectedAzureSqlServer?.ServerName}.database.windows.net";
            }
        }

        #endregion

        //  ---------------------------------------------------

        #region Fields

        /// <summary>
        ///     The database authentication type.
        /// </summary>
        private DatabaseAuthenticationType databaseAuthenticationType;

        /// <summary>
        ///     The deployment type.
        /// </summary>
        private DeploymentType deploymentType;

        /// <summary>
        ///     The default environment.
        /// </summary>
        private DeploymentEnvironment defaultEnvironment;

        /// <summary>
        ///     The editee.
        /// </summary>
        private DeploymentEnvironment editee;

        /// <summary>
        ///     The is default.
        /// </summary>
        private bool isDefault;

        /// <summary>
        ///     The is shared.
        /// </summary>
        private bool isShared;

        /// <summary>
        ///     The database name.
        /// </summary>
        private string databaseName;

        /// <summary>
        ///     The database password.
        /// </summary>
        private SecureString databasePassword;

        /// <summary>
        ///     The is database password changed.
        /// </summary>
        private bool isDatabasePasswordChanged;

        /// <summary>
        ///     The is remote password changed.
        /// </summary>
        private bool isRemotePasswordChanged;

        /// <summary>
        ///     The database server name.
        /// </summary>
        private string databaseServerName;

        /// <summary>
        ///     The database user name.
        /// </summary>
        private string databaseUserName;

        /// <summary>
        ///     The description.
        /// </summary>
        private string description;

        /// <summary>
        ///     The web server.
        /// </summary>
        private string webServer;

        /// <summary>
        ///     The web site.
        /// </summary>
        private string webSite;

        /// <summary>
        ///     The azure publish settings file.
        /// </summary>
        private string azurePublishSettingsFile;

        /// <summary>
        ///     The azure publish settings file content.
        /// </summary>
        private string azurePublishSettingsFileContent;

        /// <summary>
        ///     The azure web site.
        /// </summary>
        private string azureWebSite;

        /// <summary>
        ///     The remote port number.
        /// </summary>
        private string remotePortNumber;

        /// <summary>
        ///     The remote user name.
        /// </summary>
        private string remoteUserName;

        /// <summary>
        ///     The remote password.
        /// </summary>
        private SecureString remotePassword;

        /// <summary>
        ///     The get azure publish settings file command.
        /// </summary>
        private DelegateCommand getAzurePublishSettingsFileCommand;

        /// <summary>
        ///     The delete setting entry command.
        /// </summary>
        private DelegateCommand<CustomSettingEntryViewItem> deleteSettingEntryCommand;

        /// <summary>
        ///     The delete cors entry command.
        /// </summary>
        private DelegateCommand<CorsSettingEntryViewItem> deleteCorsEntryCommand;

        /// <summary>
        ///     The entries.
        /// </summary>
        private ObservableCollection<CustomSettingEntryViewItem> entries;

        /// <summary>
        /// Readonly and exposed only through Origins, so the list object never changes; only its
        /// rows do.
        /// </summary>
        private readonly ObservableCollection<CorsSettingEntryViewItem> origins;

        /// <summary>
        ///     The REST endpoints.
        /// </summary>
        private ObservableCollection<ServiceEndpointEntryViewItem> restEndpoints;

        /// <summary>
        ///     The SOAP endpoints.
        /// </summary>
        private ObservableCollection<ServiceEndpointEntryViewItem> soapEndpoints;

        /// <summary>
        ///     The gRPC endpoints.
        /// </summary>
        private ObservableCollection<ServiceEndpointEntryViewItem> grpcEndpoints;

        /// <summary>
        ///     The selected item.
        /// </summary>
        private CustomSettingEntryViewItem selectedItem;

        /// <summary>
        ///     The environment identifier.
        /// </summary>
        private Identifier environmentId;

        /// <summary>
        ///     The environment name.
        /// </summary>
        private string environmentName;

        /// <summary>
        ///     The system date.
        /// </summary>
        private string systemDate;

        /// <summary>
        ///     The currency code.
        /// </summary>
        private string currencyCode;

        /// <summary>
        ///     The currency symbol.
        /// </summary>
        private string currencySymbol;

        /// <summary>
        ///     The currency decimal count.
        /// </summary>
        private string currencyDecimalCount;

        /// <summary>
        ///     The session timeout.
        /// </summary>
        private string sessionTimeout;

        /// <summary>
        ///     The max request length.
        /// </summary>
        private string maxRequestLength;

        /// <summary>
        ///     The execution timeout.
        /// </summary>
        private string executionTimeout;

        /// <summary>
        ///     The max json length.
        /// </summary>
        private string maxJsonLength;

        /// <summary>
        ///     The _use single sign on.
        /// </summary>
        private bool useSingleSignOn;

        /// <summary>
        ///     The REST description.
        /// </summary>
        private string restDescription;

        /// <summary>
        ///     The REST version.
        /// </summary>
        private string restVersion;

        /// <summary>
        ///     The REST terms of service.
        /// </summary>
        private string restTermsOfService;

        /// <summary>
        ///     The REST title.
        /// </summary>
        private string restTitle;

        /// <summary>
        ///     The REST contact name.
        /// </summary>
        private string restContactName;

        /// <summary>
        ///     The REST contact URL.
        /// </summary>
        private string restContactUrl;

        /// <summary>
        ///     The REST contact email.
        /// </summary>
        private string restContactEmail;

        /// <summary>
        ///     The REST license URL.
        /// </summary>
        private string restLicenseUrl;

        /// <summary>
        ///     The REST license name.
        /// </summary>
        private string restLicenseName;

        /// <summary>
        ///     The has web config parameter providers.
        /// </summary>
        private bool hasWebConfigParameterProviders;

        /// <summary>
        ///     The web config parameters.
        /// </summary>
        private Dictionary<String, EnvironmentWebConfigParameter> webConfigParameters;

        /// <summary>
        ///     The web config mime maps.
        /// </summary>
        private List<EnvironmentWebConfigMimeMap> webConfigMimeMaps;

        /// <summary>
        ///     The deployment type descriptions.
        /// </summary>
        private ObservableCollection<EnumDescription> deploymentTypeDescriptions;

        /// <summary>
        ///     The database authentication descriptions.
        /// </summary>
        private ObservableCollection<EnumDescription> databaseAuthenticationDescriptions;

        /// <summary>
        /// Gets or sets the list of Azure subscriptions.
        /// </summary>
        private ObservableCollection<AzureSubscription> azureSubscriptions;

        /// <summary>
        /// Gets or sets the selected Azure subscription.
        /// </summary>
        private AzureSubscription selectedAzureSubscription;

        /// <summary>
        /// Gets or sets the list of Azure SQL servers.
        /// </summary>
        private ObservableCollection<AzureSqlServer> azureSqlServers;

        /// <summary>
        /// Gets or sets the selected Azure SQL servers.
        /// </summary>
        private AzureSqlServer selectedAzureSqlServer;

        #endregion
    }
}
