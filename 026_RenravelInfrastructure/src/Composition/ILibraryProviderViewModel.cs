using MiriRa.Project;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Inherits ProjectDefinition as well. Either definition may be null, depending on what kind of
    /// model the view model holds.
    /// </summary>
    public interface ILibraryProviderViewModel : IProjectProviderViewModel
    {
        /// <summary>
        /// This property is null if the viewmodel's model is not a library definition.
        /// </summary>
        ILibraryDefinition LibraryDefinition { get; }
    }
}
