namespace VelroLor.Core.Model
{
    /// <summary>
    /// State of a persistable entity relative to the data store.
    /// </summary>
    public enum InMemoryState
    {
        Unchanged,
        Added,
        Changed,
        Cached
    }
}
