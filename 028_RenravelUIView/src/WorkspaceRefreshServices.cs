using System;

namespace Renravel.UI.View
{
    /// <summary>
    /// Tells the service data providers to reload after a refactoring changed the services.
    /// </summary>
    public class ServiceProvider
    {
        public static ServiceProvider Current { get; } = new ServiceProvider();

        public event EventHandler ProviderRefreshed;

        public void RefreshProvider() => ProviderRefreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Asks for the generated code to be produced again after a refactoring removed models it used.
    /// </summary>
    public class CodeProviderService
    {
        public static CodeProviderService Current { get; } = new CodeProviderService();

        public event EventHandler GenerationRequested;

        public void Generate() => GenerationRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the open navigation tree to reload after a refactoring removed one of its artifacts.
    /// </summary>
    public class ArtifactNavigationService
    {
        public static ArtifactNavigationService Current { get; } = new ArtifactNavigationService();

        public event EventHandler ActiveNavigationTreeRefreshed;

        public void RefreshActiveNavigationTree() => ActiveNavigationTreeRefreshed?.Invoke(this, EventArgs.Empty);
    }
}
