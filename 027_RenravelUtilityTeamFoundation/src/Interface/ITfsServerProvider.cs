namespace Renravel.Utility.TeamFoundation.Interface
{
    /// <summary>
    /// Represents a class that provides access a class that implements the <see cref="TfsServer"/> class.
    /// </summary>
    public interface ITfsServerProvider
    {
        /// <summary>
        /// Gets the TFS server.
        /// </summary>
        TfsServer Server { get; }
    }
}
