/*
 * Declares one database update call, controlled by flags to regenerate or optimize the database.
 */
#region

using MiriRa.BoundedContext;

#endregion

namespace MiriRa.Data
{
    public interface IDataChangeExecutionService
    {
        void UpdateDatabase(
            bool regenerateDatabase,
            IOperatingContext operatingContext,
            bool optimizeDatabase);
    }
}
