/*
 * Status values for a database update; None is 0, the enum default.
 */
namespace MiriRa.Data
{
    public enum DatabaseUpdateStatus
    {
        None = 0,
        Begin = 1,
        Complete = 2,
        Error = 3,
        DataLossError = 4,
        Cancelled = 5
    }
}
