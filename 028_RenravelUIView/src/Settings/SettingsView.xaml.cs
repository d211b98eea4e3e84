using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.View.Settings
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml.
	/// </summary>
	public partial class SettingsView : ISettingsView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsView" /> class.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hands a change of tab to the view model (the debug tab shows the Remove All button).
		/// </summary>
		private void SettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles from the selectors inside the tabs: only the tab control's own change counts.
			if (e.OriginalSource == sender && DataContext is ISettingsViewModel viewModel)
			{
				viewModel.HandleSettingsTabControlSelectionChanged(e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null, e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null);
			}
		}

		/// <summary>
		/// A PasswordBox cannot be bound, so the typed key is handed to the view model here and marked as changed.
		/// </summary>
		private void OnEncryptionKeyPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext is ISettingsViewModel viewModel)
			{
				viewModel.EncryptionKey = EncryptionKeyPasswordBox.SecurePassword;
				viewModel.IsEncryptionKeyChanged = true;
			}
		}
	}
}
