/*
 * Turns one entity definition into generated code, returned as a string.
 */
#region

using MiriRa.BoundedContext;

#endregion

namespace MiriRa.Entity
{
    public interface IEntityCodeGenerator
    {
        string Generate(IEntityDefinition entityDefinition, IOperatingContext operatingContext);
    }
}
