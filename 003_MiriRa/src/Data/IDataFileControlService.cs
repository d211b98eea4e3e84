using VelroLor.DataMaintenance.Interface;

namespace MiriRa.Data
{
    /// <summary>
    /// Version control of the data and script files the data maintenance reads and writes.
    /// </summary>
    public interface IDataFileControlService : IFileControl
    {
    }
}
