using System.ComponentModel;

namespace Renravel.UI.View.Shell
{
    /// <summary>
    /// The shell's project pane; clicking the project (or a load the user asked for) opens or closes it.
    /// </summary>
    public class ProjectPaneViewModel : INotifyPropertyChanged
    {
        public static ProjectPaneViewModel Current { get; } = new ProjectPaneViewModel();

        public bool IsExpanded { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void ToggleExpansion() => IsExpanded = !IsExpanded;
    }
}
