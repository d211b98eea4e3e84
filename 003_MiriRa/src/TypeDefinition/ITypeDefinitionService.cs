/*
 * Declares a registry of type definitions built on IInheritanceService. It covers registering and
 * unregistering single types and model types; finding types by id, name, predicate or descent;
 * compatibility and emptiness tests; and currency lookups. Most queries take an operating context.
 * Single-type registration, removal of model types, lookup by id and missing-type creation do not.
 */
using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Enumeration;
using MiriRa.Process;

namespace MiriRa.TypeDefinition
{
    public interface ITypeDefinitionService : IInheritanceService<ITypeDefinition>
    {
        /// <summary>
        /// Has a setter on the interface, so any code holding the service can change the timestamp,
        /// not just implementations.
        /// </summary>
        long LastUpdateTimestamp { get; set; }

        bool AreDataTypesCompatible(ITypeDefinition destinationType, ITypeDefinition sourceType,
            IOperatingContext operatingContext, ProcessClassificationType processClassificationType);
        /// <summary>
        /// This overload adds an out flag for whether a cast is needed. C# requires it to be
        /// assigned before every normal return.
        /// </summary>
        bool AreDataTypesCompatible(ITypeDefinition destinationType, ITypeDefinition sourceType,
            IOperatingContext operatingContext, ProcessClassificationType processClassificationType, out bool isCastingRequired);
        bool IsIdentityDataType(ITypeDefinition variableDataType, IOperatingContext operatingContext);
        bool CanAcceptEmpty(ITypeDefinition typeDefinition);
        ITypeDefinition CreateMissingType(Identifier missingTypeId);
        ITypeDefinition FindById(Identifier identifier);
        ITypeDefinition FindByName(string name, IOperatingContext operatingContext);
        IEnumerable<ITypeDefinition> FindDescendantGraph(ITypeDefinition baseType, IOperatingContext operatingContext);
        ITypeDefinition FindMostExtendedVersion(ITypeDefinition typeDefinition, IOperatingContext operatingContext);

        ITypeDefinition FindMostExtendedVersion(Identifier identifier,
            IOperatingContext operatingContext);

        /// <summary>
        /// The generic argument has no constraint. Callers that omit includeQueryServices pass
        /// false.
        /// </summary>
        IEnumerable<ITypeDefinition> FindQueryableTypeDefinitions<TTypeDefinition>(IOperatingContext operatingContext, bool includeQueryServices = false);
        IEnumerable<ITypeDefinition> FindTypeDefinitions(Func<ITypeDefinition, bool> predicate, IOperatingContext operatingContext);
        EnumerationEntryCollection GetCurrencyDefinitionEnumerationEntries(IOperatingContext operatingContext);
        Identifier GetDefaultCurrencyCodeId();
        bool IsEmpty(ITypeDefinition typeDefinition, IOperatingContext operatingContext);
        void RegisterModelType(IModelDefinition modelDefinition, IOperatingContext operatingContext);
        void RegisterModelTypes(IEnumerable<IModelDefinition> modelDefinitions, IOperatingContext operatingContext);
        void RegisterType(ITypeDefinition typeDefinition);
        IEnumerable<ITypeDefinition> RetrieveDeclarableDataTypes(IOperatingContext operatingContext);
        IEnumerable<ITypeDefinition> RetrieveEnumTypes(IOperatingContext operatingContext);
        /// <summary>
        /// RegisterModelTypes takes a context but this removal does not, and its "UnRegister"
        /// casing differs from UnregisterType below.
        /// </summary>
        void UnRegisterModelTypes(IEnumerable<IModelDefinition> modelDefinitions);
        void UnregisterType(ITypeDefinition typeDefinition);
    }
}
