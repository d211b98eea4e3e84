namespace Renravel.UI.View.Settings
{
    /// <summary>
    /// An assembly listed on the settings screen's dependencies tab: its title and version.
    /// </summary>
    public class DependencyViewItem
    {
        public string Title { get; }

        public string Version { get; }

        public DependencyViewItem(string title, string version)
        {
            Title = title;
            Version = version;
        }

        public override string ToString() => $"{Title} {Version}";
    }
}
