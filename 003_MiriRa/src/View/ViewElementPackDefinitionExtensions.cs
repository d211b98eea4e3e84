using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;

using System;
using System.Linq;
using MiriRa.Common;
using MiriRa.Translation;

namespace MiriRa.View
{
    /// <summary>
    /// Defines extension methods for the <see cref="IViewElementPackDefinition" /> interface.
    /// </summary>
    public static class ViewElementPackDefinitionExtensions
    {
        #region Public Methods

        /// <summary>
        /// Finds the replacement element pack for the specified element pack.
        /// </summary>
        /// <param name="viewElementPackDefinition">The element pack for which to find a replacement.</param>
        /// <param name="operatingContext">The operating context within which to interact.</param>
        /// <returns>The replacement element pack for the specified element pack; otherwise, null.</returns>
        public static IViewElementPackDefinition FindReplacementElementPack(this IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Lookup is delegated to the current translation model service; a null result
                // means no replacement pack is known.
                return TranslationModelManagementService.Current.FindReplacementElementPack(viewElementPackDefinition, operatingContext);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding replacement for element pack [{0}]", viewElementPackDefinition);
                throw;
            }
        }
    
        /// <summary>
        /// Determines whether the specified element pack derives from the specified base element pack.
        /// </summary>
        /// <param name="viewElementPackDefinition">The element pack.</param>
        /// <param name="baseViewElementPackDefinition">The base element pack.</param>
        /// <param name="operatingContext">The operating context within which to interact.</param>
        /// <returns><code>true</code> if the specified element pack derives from the base element pack; otherwise, <code>false</code>.</returns>
        public static bool DerivesFrom(this IViewElementPackDefinition viewElementPackDefinition, IViewElementPackDefinition baseViewElementPackDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // True only when the pack appears among the extensions found for the base pack; a
                // pack compared with itself is true only if that list contains it.
                return ViewElementPackDefinitionService.Current.FindExtensions(baseViewElementPackDefinition, operatingContext).Any(elementPack => Equals(elementPack, viewElementPackDefinition));
            }
            catch (Exception e)
            {
                // Logs both packs before rethrowing so the failing pair can be identified.
                ExceptionLogger.LogException(e, "determining whether the element pack [{0}] derives from  [{1}]", viewElementPackDefinition, baseViewElementPackDefinition);
                throw;
            }
        }

        #endregion
    }
}
