namespace MiriRa.Translation
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.View;

    /// <summary>
    /// Provides the processor for IL namespace imports definition
    /// </summary>
    public class ILNamespaceProcessor
    {
        /// <summary>
        /// Extracts the unique references.
        /// </summary>
        /// <param name="referenceTracker">The reference tracker.</param>
        /// <param name="operatingContext"> The operating Context</param>
        /// <returns>A collection of unique references</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ILNamespaceReference> ExtractUniqueReferences(IEnumerable<INamespaceProvider> referenceTracker, IOperatingContext operatingContext)
        {
            try
            {
                // The set relies on ILNamespaceReference equality by qualified name and keyword,
                // so two providers resolving to the same model and name yield one import.
                var uniqueReferences = new HashSet<ILNamespaceReference>();

                // Entities, element packs and view element types are collected first and resolved
                // after the loop, so each distinct definition is looked up for its replacement
                // only once.
                var entityReferences = new HashSet<IEntityDefinition>();
                var elementPackReferences = new HashSet<IViewElementPackDefinition>();
                var typeReferences = new HashSet<ITypeDefinition>();

                // Each provider falls into exactly one bucket: the first match wins and the
                // continue statements skip the later checks.
                foreach (INamespaceProvider referencedObject in referenceTracker)
                {
                    // The entity lookup runs before the element pack lookup, so an id known to
                    // both services is treated as an entity.
                    var referenceEntity = EntityDefinitionService.Current.FindById(referencedObject.Id);
                    if (referenceEntity != null)
                    {
                        entityReferences.Add(referenceEntity);
                        continue;
                    }

                    var referenceElementPack = ViewElementPackDefinitionService.Current.FindById(referencedObject.Id);
                    if (referenceElementPack != null)
                    {
                        elementPackReferences.Add(referenceElementPack);
                        continue;
                    }

                    var typeDefinition = referencedObject as ITypeDefinition;
                    // HasFlag with a combined value is true only when both ViewElement and Dynamic
                    // are set; a type carrying just one of them falls through to
                    // ExtractOtherReferences.
                    if (typeDefinition != null && typeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement | TypeDefinitionClassification.Dynamic))
                    {
                        // we have to hanlde ViewElement type specially since we are setting the ILNamespace for those using the root view element to best handle nested referenced element types
                        typeReferences.Add(typeDefinition);
                        continue;
                    }

                    // Anything not matched above is turned into a reference at once, without going
                    // through a replacement lookup.
                    this.ExtractOtherReferences(referencedObject, uniqueReferences);
                }

                // These run after the loop so the deduplicated sets are resolved against the
                // operating context; their order does not change the result because the output is
                // a set.
                this.ExtractEntityReferences(entityReferences, uniqueReferences, operatingContext);
                this.ExtractElementPackReferences(elementPackReferences, uniqueReferences, operatingContext);
                this.ExtractTypeReferences(typeReferences, uniqueReferences, operatingContext);

                // Returns the live HashSet; an empty tracker yields an empty set, never null.
                return uniqueReferences;
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown unchanged, so callers still see the
                // original exception.
                ExceptionLogger.LogException(ex, "processing unique references");
                throw;
            }
        }

        /// <summary>
        /// Extracts and adds the specified entity references to the unique references
        /// </summary>
        /// <param name="entities">The entity referenced to extract</param>
        /// <param name="uniqueReferences">The unique refrences to add the extracted references to</param>
        /// <param name="operatingContext"> The operating Context</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractEntityReferences(IEnumerable<IEntityDefinition> entities, HashSet<ILNamespaceReference> uniqueReferences, IOperatingContext operatingContext)
        {
            foreach (var entity in entities)
            {
                // The replacement found for the operating context, not the referenced entity
                // itself, supplies both the keyword and the name.
                var replacementEntity = entity.FindReplacementEntity(operatingContext);
                // Entities use NormalizedQualifiedName while other model kinds use
                // LocalizedQualifiedName.
                var reference = new ILNamespaceReference(this.ProcessIlModelTypeToIlNamespaceKeyword(replacementEntity), replacementEntity.NormalizedQualifiedName());
                uniqueReferences.Add(reference);
            }
        }

        /// <summary>
        /// Extracts and adds the specified element pack references to the unique references
        /// </summary>
        /// <param name="elementPacks">The element pack referenced to extract</param>
        /// <param name="uniqueReferences">The unique refrences to add the extracted references to</param>
        /// <param name="operatingContext">The operating Context</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractElementPackReferences(IEnumerable<IViewElementPackDefinition> elementPacks, HashSet<ILNamespaceReference> uniqueReferences, IOperatingContext operatingContext)
        {
            foreach (var elementPack in elementPacks)
            {
                // Keyword and name come from the replacement element pack chosen for the operating
                // context.
                var replacementEntity = elementPack.FindReplacementElementPack(operatingContext);
                var reference = new ILNamespaceReference(this.ProcessIlModelTypeToIlNamespaceKeyword(replacementEntity), replacementEntity.LocalizedQualifiedName);
                uniqueReferences.Add(reference);
            }
        }

        /// <summary>
        /// Extracts and adds the specified Element references to the unique references
        /// </summary>
        /// <param name="viewElementReferences">The Element referenced to extract</param>
        /// <param name="uniqueReferences">The unique refrences to add the extracted references to</param>
        /// <param name="operatingContext"> The operatingCOntext</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractTypeReferences(IEnumerable<ITypeDefinition> viewElementReferences, HashSet<ILNamespaceReference> uniqueReferences, IOperatingContext operatingContext)
        {
            foreach (ITypeDefinition viewElementReference in viewElementReferences)
            {
                // The keyword comes from the model definition of the replacement type, while the
                // name is the replacement type's own localized qualified name.
                var replacementViewElement = viewElementReference.FindReplacementType(operatingContext);
                var modelDefinition = replacementViewElement.ModelDefinition;
                var reference = new ILNamespaceReference(this.ProcessIlModelTypeToIlNamespaceKeyword(modelDefinition), replacementViewElement.LocalizedQualifiedName);
                uniqueReferences.Add(reference);
            }
        }

        /// <summary>
        /// Gets the namespace keyword to use for the speciifeid model type
        /// </summary>
        /// <param name="modelDefinition">The model type</param>
        /// <returns>The IL Keyword for the model type</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ProcessIlModelTypeToIlNamespaceKeyword(IModelDefinition modelDefinition)
        {
            // A null model definition produces a null keyword rather than an error; the reference
            // is still created with that null keyword.
            if (modelDefinition != null)
            {
                switch (modelDefinition.ModelType)
                {
                    // Maps each supported model type to its import keyword; process, service and
                    // other kinds are not listed here.
                    case ModelType.Entity:
                        return ProcessIlKeywordProviderService.Entity;

                    case ModelType.View:
                        return ProcessIlKeywordProviderService.View;

                    case ModelType.ViewElement:
                        return ProcessIlKeywordProviderService.ViewElement;

                    case ModelType.ViewElementPack:
                        return ProcessIlKeywordProviderService.ViewElementPack;

                    case ModelType.QueryService:
                        return ProcessIlKeywordProviderService.QueryService;

                    case ModelType.DataTransfer:
                        return ProcessIlKeywordProviderService.DataTransfer;

                    case ModelType.ExternalService:
                        return ProcessIlKeywordProviderService.ExternalReference;

                    // Any model type not listed above throws, which aborts the whole extraction
                    // through the rethrow in ExtractUniqueReferences.
                    default:
                        throw new NotImplementedException();
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts and adds the reference for the specified model to the unique references
        /// </summary>
        /// <param name="modelReference">The model reference</param>
        /// <param name="uniqueReferences">The unique refrences to add the extracted reference to</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractOtherReferences(INamespaceProvider modelReference, ICollection<ILNamespaceReference> uniqueReferences)
        {
            var modelReferenceDefinition = ModelDefinitionServicesUtil.FindModelById(modelReference.Id);

            // The fallback applies only when the id lookup found nothing and the provider is a
            // type definition.
            if (modelReferenceDefinition == null && modelReference is ITypeDefinition typeModelReference)
            {
                // Since type Model Definitions are used as types in non-type scenarios, they would fail the FindModelById since
                // they are found using Find by Inner Id and not Id.
                modelReferenceDefinition = typeModelReference.InnerTypeDefinition.ModelDefinition;
            }

            var nonStandardReferenceNameProvide = modelReference as INonStandardReferenceNameProvider;
            // A provider supplying a non-standard reference name uses it in place of the localized
            // qualified name.
            var qualifiedName = nonStandardReferenceNameProvide != null ? nonStandardReferenceNameProvide.NonStandardReferenceName : modelReference.LocalizedQualifiedName;
            var reference = new ILNamespaceReference(this.ProcessIlModelTypeToIlNamespaceKeyword(modelReferenceDefinition), qualifiedName);
            uniqueReferences.Add(reference);
        }
    }
}
