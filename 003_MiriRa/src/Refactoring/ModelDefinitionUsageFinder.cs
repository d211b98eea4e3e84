/*
 * Base for finders that search one kind of model definition for usages. It bridges the untyped
 * IModelDefinitionUsageFinder to a typed FindUsages and reports which model types it serves.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public abstract class ModelDefinitionUsageFinder<TModelDefinition> : IModelDefinitionUsageFinder<TModelDefinition>
        where TModelDefinition : IModelDefinition
    {
        /// <summary>
        /// Filled lazily by ModelTypes with the single model type associated with TModelDefinition,
        /// then reused on later reads.
        /// </summary>
        private ModelType[] modelTypes;

        public abstract IList<IFoundUsage> FindUsages(TModelDefinition modelDefinition);

        public virtual ModelType[] ModelTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.modelTypes ?? (this.modelTypes = new[] { typeof(TModelDefinition).AssociatedModelType() }); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IList<IFoundUsage> IModelDefinitionUsageFinder.FindUsages(IModelDefinition modelDefinition)
        {
            // Direct cast: passing a definition of another type throws InvalidCastException rather
            // than returning no usages.
            return this.FindUsages((TModelDefinition)modelDefinition);
        }
    }
}
