/*
 * Four process kinds, Normal through Implementation, valued 0 to 3.
 */
namespace MiriRa.Process
{
    public enum ProcessType
    {
        Normal,
        Derived,
        UiAction,
        Implementation
    }
}
