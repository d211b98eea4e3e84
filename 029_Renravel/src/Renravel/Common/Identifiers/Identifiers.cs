/*
 * Two contracts for objects that expose an Identifier; one is read-only and equatable, the other
 * can replace its id.
 */
namespace Renravel.Common.Identifiers
{
    public interface IChangeableIdentifierProvider
    {
        Identifier CompatibleId { get; }

        void SetId(Identifier newId);

        void SetId(Identifier newId, bool isCompatible);
    }

    public interface IIdentifierProvider : System.IEquatable<IIdentifierProvider>
    {
        Identifier Id { get; }
    }
}
