/*
 * Narrows the model definition service to one definition type, which must be a reference type
 * implementing IModelDefinition. FindById, FindAllByName and RetrieveDefinitions redeclare the
 * base members with typed results and hide them. Save, SaveAll and DeleteAll take typed parameters
 * and overload the base members, so an implementation must supply both sets. It also adds name
 * lookups, partial text search and duplicate-name checks.
 */
#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Project;

#endregion

namespace MiriRa.Common
{
    public interface IModelDefinitionServiceBase<TModelDefinition> : IModelDefinitionService
        where TModelDefinition : class, IModelDefinition
    {
        void DeleteAll(IEnumerable<TModelDefinition> modelsToDelete, IProjectDefinition projectDefinition,
            IOperatingContext operatingContext, Action<TModelDefinition> postDeleteAction = null);

        IEnumerable<TModelDefinition> FindAllByName(string name);

        /// <summary>
        /// Returns null when no definition has the identifier, and the identifier must not be null.
        /// </summary>
        [CanBeNull]
        TModelDefinition FindById([NotNull] Identifier identifier);

        TModelDefinition FindByName([NotNull] string name);

        IEnumerable<TModelDefinition> FindByPartialText(string partialTextSearch, IOperatingContext operatingContext);

        IEnumerable<TModelDefinition> RetrieveDefinitions(IOperatingContext operatingContext);

        void Save(TModelDefinition modelDefinition, IOperatingContext operatingContext);

        void SaveAll(IEnumerable<TModelDefinition> modelsToSave, IOperatingContext operatingContext,
            Action<TModelDefinition> postSaveAction = null);

        /// <summary>
        /// With no extra model types passed, the params array is empty.
        /// </summary>
        bool IsDuplicateName(string modelName, ILibraryDefinition libraryDefinition,
            IOperatingContext operatingContext, params ModelType[] additionalModelTypes);

        bool IsDuplicateName(IModelDefinition modelDefinition,
            IOperatingContext operatingContext, params ModelType[] additionalModelTypes);
    }
}
