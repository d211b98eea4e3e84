namespace Renravel.Common.ServiceLocation
{
    public enum ExecutionThread
    {
        /// <summary>
        /// Caller is 0 and therefore the default value.
        /// </summary>
        Caller = 0,
        Background
    }

    public interface IServiceFactory
    {
        /// <summary>
        /// The overloads pass one or two constructor parameters of generic types.
        /// </summary>
        TService Create<TService>();
        object Create(System.Type serviceType);
        TService Create<TService, TParam>(TParam parameter);
        TService Create<TService, TParam, TSecondaryParam>(TParam parameter, TSecondaryParam secondaryParameter);

        /// <summary>
        /// Unlike Create, this returns the single shared instance.
        /// </summary>
        TService GetSingleton<TService>();

        bool IsRegistered(System.Type type);
    }

    public enum InitializationPoint
    {
        /// <summary>
        /// Executes after the bootstrapper has successfully completed.
        /// </summary>
        PostBootstrapperRun = 0,

        /// <summary>
        /// Executes before the shell has been initialized.
        /// </summary>
        PreInitializeShell,
        ApplicationStartupComplete,
        ApplicationStartupInitialized,
        OnLogin,
    }
}
