/*
 * Distinguishes process files from entity files; Process is 0.
 */
namespace MiriRa.Events
{
    public enum FileType
    {
        Process = 0,
        Entity = 1
    }
}
