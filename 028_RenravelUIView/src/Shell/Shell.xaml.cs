using System.Windows;

namespace Renravel.UI.View.Shell
{
	/// <summary>
	/// Interaction logic for the studio's main window.
	/// </summary>
	public partial class Shell : IShellView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Shell" /> class; started maximized unless
		/// the studio was started with -windowed.
		/// </summary>
		public Shell()
		{
			InitializeComponent();
			if (App.StartupWindowedMode)
			{
				WindowState = System.Windows.WindowState.Normal;
			}
		}

		private IShellViewModel ShellViewModel => (IShellViewModel)DataContext;

		private void OnBuildClick(object sender, RoutedEventArgs e) => ShellViewModel.ExecuteNavigateBuildCommand();

		private void OnUnitTestClick(object sender, RoutedEventArgs e) => ShellViewModel.ExecuteNavigateUnitTestCommand();

		private void OnSettingsClick(object sender, RoutedEventArgs e) => ShellViewModel.ExecuteNavigateToSettingsCommand();

		private void OnEnvironmentsClick(object sender, RoutedEventArgs e) => ShellViewModel.ExecuteNavigateToEnvironmentsCommand();

		private void OnInheritanceDiagramClick(object sender, RoutedEventArgs e) => ShellViewModel.ExecuteNavigateToEntityInheritanceDiagramCommand();
	}
}
