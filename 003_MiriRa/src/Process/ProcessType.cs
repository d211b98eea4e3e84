namespace MiriRa.Process
{
    /// <summary>
    /// Derived means the process has a base process.
    /// </summary>
    public enum ProcessType
    {
        Normal,
        Derived,
        Core = 2,
        Process = 3,
        Standard = 4,
        Subprocess = 5,
        SignatureBased = 6
    }
}
