/*
 * Declares the untyped contract for a service that holds one kind of model definition, exposed
 * through Models and tagged by ModelType. It covers loading definitions from data carriers, lookup
 * by name or identifier, saving and deleting one model or many, and marking all definitions
 * immutable. Change tracking comes from IChangeTrackable. Many members take an IOperatingContext
 * from the caller.
 */
#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Project;

#endregion

namespace MiriRa.Common
{
    public interface IModelDefinitionService : IChangeTrackable, IEditableComponentService
    {
        IEnumerable<IModelDefinition> Models { get; }

        ModelType ModelType { get; }

        void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// The callback is optional and defaults to null, so callers with no per-model follow-up
        /// can leave it out.
        /// </summary>
        void DeleteAll(IEnumerable<IModelDefinition> modelsToDelete, IProjectDefinition projectDefinition,
            IOperatingContext operatingContext, Action<IModelDefinition> postDeleteAction = null);

        IEnumerable<IModelDefinition> FindAllByName(string name);

        IModelDefinition FindById(Identifier identifier);

        void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext);

        void MarkAllImmutable();

        void OnModelModified(IModelDefinition updatedModel);

        void RegisterAllModelTypes(IOperatingContext operatingContext);

        void RemoveAllDefinitions();

        void RemoveDefinition(IModelDefinition modelDefinition);

        IEnumerable<IModelDefinition> RetrieveDefinitions(IOperatingContext operatingContext);

        long RetrieveLastUpdateTimestampForModel(IModelDefinition modelDefinition);

        void Save(IModelDefinition modelDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// As with DeleteAll, the per-model callback defaults to null.
        /// </summary>
        void SaveAll(IEnumerable<IModelDefinition> modelsToSave, IOperatingContext operatingContext,
            Action<IModelDefinition> postSaveAction = null);
    }
}
