/*
 * Extension methods that hand entity lookups to shared services: canonical entity, normalized
 * names and replacement entity go to the current translation model management service, and the
 * descendant check goes to the entity definition service. Each method that catches an exception
 * logs it with the entity and then rethrows it. Callers therefore still see the original
 * exception, and the log records which entity was being processed. These methods keep no state of
 * their own.
 */
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Translation;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriRa.Common;

namespace MiriRa.Entity
{
    public static class EntityDefinitionExtensions
    {
        /// <summary>
        /// The result depends on the operating context passed through, so one entity can have
        /// different canonical versions in different contexts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEntityDefinition FindCanonicalEntity(this IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                return TranslationModelManagementService.Current.FindCanonicalEntity(entityDefinition, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding canonical version of entity [{0}]", entityDefinition);
                // The bare throw keeps the original exception and stack trace, so logging only
                // adds context and does not change what the caller sees.
                throw;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NormalizedName(this IEntityDefinition entityDefinition)
        {
            try
            {
                return TranslationModelManagementService.Current.RetrieveNormalizedName(entityDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting normalized name for entity [{0}]", entityDefinition);
                throw;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NormalizedQualifiedName(this IEntityDefinition entityDefinition)
        {
            try
            {
                return TranslationModelManagementService.Current.RetrieveNormalizedQualifiedName(entityDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting normalized qualified name for entity [{0}]", entityDefinition);
                throw;
            }
        }


        /// <summary>
        /// This overload accepts any property owner. When the owner is not an entity definition,
        /// the as cast gives null and the ?. operator returns null without calling the service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// The replacement of a property owner that is an entity; null for an owner that is no entity.
        /// </summary>
        public static IEntityDefinition FindReplacementEntity(this IPropertiesProviderModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            return (modelDefinition as IEntityDefinition)?.FindReplacementEntity(operatingContext);
        }

        /// <summary>
        /// The entity overload does the actual lookup. It is also the target of the owner overload
        /// above, so failures from either path are logged here.
        /// </summary>
        public static IEntityDefinition FindReplacementEntity(this IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                return TranslationModelManagementService.Current.FindReplacementEntity(entityDefinition, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding replacement for entity [{0}]", entityDefinition);
                throw;
            }
        }


        /// <summary>
        /// The result is true as soon as FindDescendants yields one element. Any() stops
        /// enumerating after the first element, so the rest of the sequence is not walked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDescendants(this IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The current entity definition service must implement
                // IInheritanceService<IEntityDefinition>. If it does not, the cast throws, and
                // that exception is logged and rethrown like any lookup failure.
                return ((IInheritanceService<IEntityDefinition>)EntityDefinitionService.Current).FindDescendants(entityDefinition, operatingContext).Any();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding replacement for entity [{0}]", entityDefinition);
                throw;
            }
        }
    }
}
