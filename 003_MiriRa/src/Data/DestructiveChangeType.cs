/*
 * Kinds of destructive change; None is 0 and the rest follow as 1 to 4.
 */
namespace MiriRa.Data
{
    public enum DestructiveChangeType
    {
        None = 0,
        Delete,
        Required,
        List,
        DataType
    }
}
