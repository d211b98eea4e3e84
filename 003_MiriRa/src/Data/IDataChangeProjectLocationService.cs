using MiriRa.Project;

namespace MiriRa.Data
{
    /// <summary>
    /// The project location service that keeps the data change scripts under version control.
    /// </summary>
    public interface IDataChangeProjectLocationService : IProjectLocationService
    {
    }
}
