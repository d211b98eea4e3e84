using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Entity definition inside an extended view pack, exposing the entity it extends.
    /// </summary>
    public class ExtendedViewEntityDefinition : ExtendedEntityDefinition
    {
        private readonly IEntityDefinition extendedEntityDefinition;

        public override IEntityDefinition ExtendedEntity => extendedEntityDefinition;
    }
}
