namespace Renravel.UI.View.DeploymentEnvironments
{
    using Renravel.Common.Configuration;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Configuration;
    using MiriRa.Project;
    using MiriRa.Registration;
    using Renravel.UI.Common.UserControls;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for EnvironmentEditorView.xaml
    /// </summary>
    public partial class EnvironmentEditorView : ViewUserControlBase, IEnvironmentEditorView
    {
        /// <summary>
        /// The environment editor fields.
        /// </summary>
        private readonly List<EnvironmentEditorFieldEditorBase> EnvironmentEditorFields;

        /// <summary>
        /// A value indicating whether this view has been initialized with its data.
        /// </summary>
        private bool IsDataLoading;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentEditorView"/> class.
        /// </summary>
        public EnvironmentEditorView()
        {
            this.InitializeComponent();

            this.EnvironmentEditorFields = new List<EnvironmentEditorFieldEditorBase>();
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public new IEnvironmentEditorViewModel ViewModel
        {
            get
            {
                return (IEnvironmentEditorViewModel)base.DataContext;
            }

            set
            {
                // Skips reassignment and the change notification when the same view model is set
                // again.
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                base.DataContext = value;
                this.OnPropertyChanged(() => this.ViewModel);
            }
        }

        /// <summary>
        /// Initializes this view.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();

            // Without a view model there is nothing to load, and IsDataLoading stays false, so
            // password edits are ignored.
            if (this.ViewModel != null)
            {
                // fill in password representations if the model is not new
                if (this.ViewModel.IsUpdate)
                {
                    // For an existing environment the boxes show a fixed mask instead of the
                    // stored password. This gives the user something to replace. The view model's
                    // passwords stay untouched until the user types.
                    this.DatabasePasswordBox.Password = "******";
                    this.RemotePasswordBox.Password = "******";
                }

                // Set before any user input can arrive and only after the placeholders above are
                // assigned. The placeholder assignment therefore does not pass the password
                // handlers' guard, so it is not recorded as a changed password.
                this.IsDataLoading = true;
                this.LoadEnvironmentEditorFields();
                this.RefreshIncludedMimeMapsDisplay();
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Field editors are disposed after the base cleanup. The list holds only the editors
            // created by CreateFieldEditor.
            foreach (var regex in this.EnvironmentEditorFields)
            {
                regex.Dispose();
            }
        }

        /// <summary>
        /// Refreshes the included mime maps display.
        /// </summary>
        private void RefreshIncludedMimeMapsDisplay()
        {
            // Nothing is shown when there are no web.config providers or no mime maps. Entries are
            // appended to the text block, not replacing what it holds.
            if (this.ViewModel.HasWebConfigParameterProviders && this.ViewModel.WebConfigMimeMaps.IsNotEmpty())
            {
                Dictionary<string, string> viewElementMimeMapTypes = new Dictionary<string, string>();

                foreach (EnvironmentWebConfigMimeMap mimeMap in this.ViewModel.WebConfigMimeMaps)
                {
                    string existingMimeMapText = string.Empty;
                    if (viewElementMimeMapTypes.ContainsKey(mimeMap.UsedByViewElementName))
                    {
                        existingMimeMapText = viewElementMimeMapTypes[mimeMap.UsedByViewElementName];
                    }

                    // A separator is added only when the element already has text, so the first
                    // entry never starts with a comma.
                    if (!existingMimeMapText.IsNullOrEmpty())
                    {
                        existingMimeMapText += ", ";
                    }

                    // Maps are grouped per view element into one comma-separated line. For
                    // example, two maps for "Grid" give "Grid includes: text/css (.css), image/png
                    // (.png)".
                    existingMimeMapText += $"{mimeMap.MimeType} ({mimeMap.FileExtension})";
                    viewElementMimeMapTypes[mimeMap.UsedByViewElementName] = existingMimeMapText;
                }

                foreach (var mimeMapEntry in viewElementMimeMapTypes)
                {
                    var viewElementName = new Bold(new Run($"{mimeMapEntry.Key} includes:"));
                    this.IncludedViewElementMimeMapsTextBlock.Inlines.Add(viewElementName);

                    var mimeMapTypes = new Run($" {mimeMapEntry.Value}\n");
                    this.IncludedViewElementMimeMapsTextBlock.Inlines.Add(mimeMapTypes);
                }
            }
        }

        /// <summary>
        /// Loads the environment editor fields.
        /// </summary>
        private void LoadEnvironmentEditorFields()
        {
            if (this.ViewModel.HasWebConfigParameterProviders)
            {
                List<EnvironmentWebConfigParameter> environmentFields = new List<EnvironmentWebConfigParameter>();
                foreach (var field in this.ViewModel.WebConfigParameters)
                {
                    environmentFields.Add(field.Value);
                }

                // Fields come from a dictionary with no guaranteed order, so they are sorted by
                // parameter name to give a stable display order.
                IOrderedEnumerable<EnvironmentWebConfigParameter> sortedFields = environmentFields.OrderBy(field => field.ParameterName);
                this.CreateAndLoadFieldEditors(this.ViewElementWebConfigParametersStackPanel, sortedFields);
            }
        }

        /// <summary>
        /// Creates and loads the field editors.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="sortedFields">The sorted fields.</param>
        private void CreateAndLoadFieldEditors(StackPanel panel, IOrderedEnumerable<EnvironmentWebConfigParameter> sortedFields)
        {
            sortedFields = sortedFields.OrderBy(field => field.ParameterName);

            foreach (var field in sortedFields)
            {
                var element = this.CreateFieldEditor(field);
                if (element != null)
                {
                    panel.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Creates the field editor.
        /// </summary>
        /// <param name="field">The field.</param>
        private DockPanel CreateFieldEditor(EnvironmentWebConfigParameter field)
        {
            DockPanel groupHeaderBorder = null;
            // Every parameter gets a plain text box editor, whatever its type.
            var fieldEditor = EnvironmentEditorFieldEditorFactory.Create("TextBox");
            if (fieldEditor != null)
            {
                // Each created editor is kept so that Dispose can release it together with the
                // view.
                this.EnvironmentEditorFields.Add(fieldEditor);

                groupHeaderBorder = new DockPanel()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0, 1, 0, 0),
                    Background = Application.Current.Resources["RenravelTextBoxBackground"] as Brush,
                    LastChildFill = true
                };

                var parameterName = new RenravelTextBlock
                {
                    Margin = new Thickness(10, 6, 5, 0),
                    Foreground = Application.Current.Resources["TextSecondaryForeground"] as Brush,
                    Background = Application.Current.Resources["RenravelTextBoxBackground"] as Brush,
                    Text = field.ParameterName
                };
                
                // The tooltip wording depends on whether the value is required. The field name
                // itself is shown either way.
                if (field.IsValueRequired)
                {
                    parameterName.ToolTip = "The view element " + field.UsedByViewElementName + " requires this value.";
                }
                else
                {
                    parameterName.ToolTip = "The view element " + field.UsedByViewElementName + " may require this value.";
                }

                DockPanel.SetDock(parameterName, Dock.Left);
                groupHeaderBorder.Children.Add(parameterName);

                // Only required parameters get the red asterisk beside the name.
                if (field.IsValueRequired)
                {
                    var requiredFlag = new RenravelTextBlock()
                    {
                        Foreground = Brushes.Red,
                        Background = Application.Current.Resources["RenravelTextBoxBackground"] as Brush,
                        Text = "*"
                    };

                    groupHeaderBorder.Children.Add(requiredFlag);
                }

                // The editor adds its own control into the same panel and binds it to the
                // parameter through the view model.
                fieldEditor.Create(this.ViewModel, groupHeaderBorder, field, this.ViewModel.OperatingContext);
            }

            // Returns null when the factory yields no editor. The caller skips null, so that
            // parameter is not shown.
            return groupHeaderBorder;
        }

        /// <summary>
        /// Handles the PasswordChanged event of the DatabasePasswordBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDatabasePasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.IsDataLoading)
            {
                // Only runs once IsDataLoading is true. Any change after loading, including a
                // Clear(), marks the password as changed and passes the box's current
                // SecurePassword to the view model.
                this.ViewModel.IsDatabasePasswordChanged = true;
                this.ViewModel.DatabasePassword = this.DatabasePasswordBox.SecurePassword;
            }
        }

        /// <summary>
        /// Handles the PasswordChanged event of the RemotePasswordBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRemotePasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.IsDataLoading)
            {
                // Same rule as the database password. After loading, every change, including
                // clearing the box, is recorded as a user change.
                this.ViewModel.IsRemotePasswordChanged = true;
                this.ViewModel.RemotePassword = this.RemotePasswordBox.SecurePassword;
            }
        }

        /// <summary>
        /// Called when CustomSettingsDataGridGotFocus
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCustomSettingsDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            var selectedCell = e.OriginalSource as DataGridCell;

            // If the cell is not selected, select the parent row.
            if (selectedCell != null && selectedCell.IsSelected == false)
            {
                selectedCell.FindParentOfType<DataGridRow>().IsSelected = true;
            }
            else if (selectedCell != null)
            {
                // BeginEdit is called only when the cell is not already editing, so an edit in
                // progress is not restarted.
                if (selectedCell.IsEditing == false)
                {
                    this.CustomSettingsDataGrid.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Handles the GotFocus event of the Cell control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCorsSettingsDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            var selectedCell = e.OriginalSource as DataGridCell;

            // If the cell is not selected, select the parent row.
            if (selectedCell != null && selectedCell.IsSelected == false)
            {
                selectedCell.FindParentOfType<DataGridRow>().IsSelected = true;
            }
            else if (selectedCell != null)
            {
                if (selectedCell.IsEditing == false)
                {
                    this.CorsSettingsDataGrid.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Handles the GotFocus event of the RestServiceEndpoints control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRestServiceEndpointDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            var selectedCell = e.OriginalSource as DataGridCell;

            // If the cell is not selected, select the parent row.
            if (selectedCell != null && selectedCell.IsSelected == false)
            {
                selectedCell.FindParentOfType<DataGridRow>().IsSelected = true;
            }
            else if (selectedCell != null)
            {
                if (selectedCell.IsEditing == false)
                {
                    this.RestServiceEndpointsDataGrid.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Handles the GotFocus event of the SoapServiceEndpointDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSoapServiceEndpointDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            var selectedCell = e.OriginalSource as DataGridCell;

            // If the cell is not selected, select the parent row.
            if (selectedCell != null && selectedCell.IsSelected == false)
            {
                selectedCell.FindParentOfType<DataGridRow>().IsSelected = true;
            }
            else if (selectedCell != null)
            {
                if (selectedCell.IsEditing == false)
                {
                    this.SoapServiceEndpointsDataGrid.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Handles the GotFocus event of the GrpcServiceEndpointDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnGrpcServiceEndpointDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            var selectedCell = e.OriginalSource as DataGridCell;

            // If the cell is not selected, select the parent row.
            if (selectedCell != null && selectedCell.IsSelected == false)
            {
                selectedCell.FindParentOfType<DataGridRow>().IsSelected = true;
            }
            else if (selectedCell != null)
            {
                if (selectedCell.IsEditing == false)
                {
                    this.GrpcServiceEndpointsDataGrid.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the CustomSettingsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnSettingsDataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any selection change starts editing the current cell of the grid.
            if (e.AddedItems != null)
            {
                this.CustomSettingsDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the CorsSettingsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnCorsSettingsDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                this.CorsSettingsDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Called when RestServiceEndpointDataGridSelectionChanged
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnRestServiceEndpointDataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                this.RestServiceEndpointsDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Called when soapServiceEndpointDataGridSelectionChanged
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnSoapServiceEndpointDataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                this.SoapServiceEndpointsDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Called when grpcServiceEndpointDataGridSelectionChanged
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnGrpcServiceEndpointDataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                this.GrpcServiceEndpointsDataGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Handles the time when DataLookupEnvironmentTypeComboBox's drop down list is closed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnDataLookupAzureSubscriptionComboBoxIsDropDownOpen(object sender, System.EventArgs e)
        {
            // select RM as default for Azure deployment environment
            this.DataLookupAuthenticationTypeComboBox.SelectedIndex = 0;

            // Subscriptions are fetched only for Azure targets. For other targets the handler only
            // resets the authentication type.
            if (this.ViewModel.DeploymentType == DeploymentType.MicrosoftAzure)
            {
                // The wait cursor covers the script call, which runs synchronously on the UI
                // thread.
                WaitCursor.StartWait();

                // The script path is built from the application's base directory plus the
                // configured artifact and Azure folder names, so it does not depend on the current
                // working directory.
                var artifactDirectory = Path.Combine(
                Settings.Current.DeploymentArtifactRootDirectoryName,
                Settings.Current.AzureDeploymentArtifactDirectoryName);
                artifactDirectory = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, artifactDirectory);
                string script = Path.Combine(artifactDirectory, Settings.Current.AzureGetSubscriptionsScriptName);
                this.ViewModel.AzureSubscriptions = PowerShellUtil.GetAzureSubscriptions(script);

                if (this.ViewModel.AzureSubscriptions != null && this.ViewModel.AzureSubscriptions.Any())
                {
                    // The first subscription becomes the default selection. The site and database
                    // proposals are made only when at least one subscription came back.
                    this.DataLookupAzureSubscriptionComboBox.SelectedIndex = 0;

                    var registrationDetails = RegistrationVerificationService.Current.GetRegistrationTokenDetails();
                    // Site name is the part of the registered email before "@", with dots turned
                    // into hyphens, followed by the project name. For example, "a.b@host" in
                    // project "Shop" gives "a-b-Shop.azurewebsites.net". An email without "@"
                    // makes IndexOf return -1, and Substring then throws.
                    this.ViewModel.AzureWebSite = string.Format("{0}-{1}.azurewebsites.net", registrationDetails.Email.Substring(0, registrationDetails.Email.IndexOf("@")).Replace('.', '-'), ProjectDefinition.Current.Name);
                    // Database name is the project name with "Db" appended, so project "Shop"
                    // gives "ShopDb".
                    this.ViewModel.DatabaseName = string.Format("{0}Db", ProjectDefinition.Current.Name);

                    // Servers from every subscription are merged into one list rather than
                    // filtered by the selected subscription.
                    this.ViewModel.AzureSqlServers = this.ViewModel.AzureSubscriptions.SelectMany(subscription => subscription.AzureSqlServers).ToObservable();
                }

                WaitCursor.EndWait();
            }
        }

        /// <summary>
        /// Handles the time when DataLookupAuthenticationTypeComboBox's drop down list is closed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnDataLookupAuthenticationTypeComboBoxIsDropDownClosed(object sender, System.EventArgs e)
        {
            // Clearing both boxes raises PasswordChanged. After loading, that marks both passwords
            // as changed with an empty value, so switching authentication type forces the user to
            // re-enter them.
            this.DatabasePasswordBox.Clear();
            this.RemotePasswordBox.Clear();
        }

        /// <summary>
        /// On select cell text of datagrid control when edit begins.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataGridPreparingCellForEditEventArgs"/> instance containing the event data.</param>
        private void OnSelectCellTextOnDataGridBeginningEdit(object sender, System.Windows.Controls.DataGridPreparingCellForEditEventArgs e)
        {
            // Only template columns are handled. Other column types keep the grid's default
            // editing behaviour.
            if (!(e.Column is DataGridTemplateColumn))
            {
                return;
            }

            // Leaves the event alone when the template's editing element contains no TextBox.
            var editingTextbox = e.EditingElement.FindChildOfType<TextBox>();
            if (editingTextbox == null)
            {
                return;
            }

            // Focus is given to the inner text box first so that the edit which follows applies to
            // it.
            editingTextbox.Focus();
            ((DataGrid)sender).BeginEdit();
        }
    }
}
