/*
 * Declares lookups from model elements to related ones: canonical, originator and replacement
 * entities, replacement types and element packs, and logical descendants and source properties. It
 * also declares normalized names and a few entity tests. Eight members take an operating context;
 * the property lookup, the derived test and the name methods do not. One member writes view file
 * uses statements for a build context.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Translation
{
    public interface ITranslationModelManagementService
    {
        IEntityDefinition FindCanonicalEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext);
        IEnumerable<IEntityDefinition> FindLogicalDescendants(IEntityDefinition entityDefinition, IOperatingContext operatingContext);
        EntityDefinitionProperty FindLogicalSourceProperty(EntityDefinitionProperty property);
        /// <summary>
        /// Starts from a variable definition rather than an entity, unlike the other entity
        /// lookups.
        /// </summary>
        IEntityDefinition FindOriginatorEntity(IVariableDefinition variableDefinition, IOperatingContext operatingContext);
        IViewElementPackDefinition FindReplacementElementPack(IViewElementPackDefinition elementPack, IOperatingContext operatingContext);
        IEntityDefinition FindReplacementEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext);
        ITypeDefinition FindReplacementType(ITypeDefinition typeDefinition, IOperatingContext operatingContext);
        bool IsDerivedEntity(IEntityDefinition entityDefinition);
        /// <summary>
        /// Takes the child property as well as the entity.
        /// </summary>
        bool IsParentReferenceModified(IEntityDefinition entityDefinition, ChildEntityDefinitionProperty childProperty, IOperatingContext operatingContext);
        bool IsUsedImplementationEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext);
        string RetrieveNormalizedName(IEntityDefinition entityDefinition);
        string RetrieveNormalizedName(ITypeDefinition typeDefinition);
        string RetrieveNormalizedQualifiedName(ITypeDefinition typeDefinition);
        string RetrieveNormalizedQualifiedName(IEntityDefinition entityDefinition);
        void TranslateViewFileUsesStatements(string destinationViewPath, IBuildContext buildContext);
    }
}
