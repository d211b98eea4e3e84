/*
 * Wraps an existing entity definition. Its name and id are passed to the base constructor, and the
 * definition itself is returned as ExtendedEntity.
 */
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.View
{
    public class ExtendedViewEntityDefinition : ExtendedEntityDefinition
    {
        private readonly IEntityDefinition extendedEntityDefinition;

        /// <summary>
        /// The extended definition must not be null, because its Name and Id are read before the
        /// constructor body runs.
        /// </summary>
        public ExtendedViewEntityDefinition(Identifier identifier, IEntityDefinition extendedEntityDefinition, LibraryDco libraryDco)
            : base(extendedEntityDefinition.Name, identifier, extendedEntityDefinition.Id, libraryDco)
        {
            this.extendedEntityDefinition = extendedEntityDefinition;
        }

        public override IEntityDefinition ExtendedEntity => extendedEntityDefinition;
    }
}
