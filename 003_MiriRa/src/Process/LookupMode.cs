/*
 * Chooses between two lookup positions: Before with value 0 and After with value 1.
 */
namespace MiriRa.Process
{
    public enum LookupMode
    {
        Before,
        After
    }
}
