/*
 * Model resource with a read-only file path. UpdateReferenceResource is the only member of the
 * interface that accepts a new path.
 */
using MiriRa.Common;

namespace MiriRa.ExternalService
{
    public interface IExternalReferenceResource : IModelDefinitionResource
    {
        string ExternalFilePath { get; }

        void UpdateReferenceResource(string externalFilePath);
    }
}
