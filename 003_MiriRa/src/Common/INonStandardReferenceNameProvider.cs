/*
 * Exposes one read-only string, NonStandardReferenceName, to implementing types.
 */
namespace MiriRa.Common
{
    public interface INonStandardReferenceNameProvider
    {
        string NonStandardReferenceName { get; }
    }
}
