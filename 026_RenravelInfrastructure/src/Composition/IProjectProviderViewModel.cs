using MiriRa.Project;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Callers must check ProjectDefinition for null, because the model may not be a project
    /// definition.
    /// </summary>
    public interface IProjectProviderViewModel
    {
        /// <summary>
        /// This property is null if the viewmodel's model is not a project definition.
        /// </summary>
        IProjectDefinition ProjectDefinition { get; }
    }
}
