namespace MiriRa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using MiriRa.ExternalService;
    using MiriRa.Taxonomy;
    using MiriRa.View;
    using MiriRa.WebService;

    /// <summary>
    /// Represents the editable component services util.
    /// </summary>
    public static class EditableComponentServicesUtil
    {
        /// <summary>
        /// Gets the editable component services.
        /// </summary>
        public static IEnumerable<IEditableComponentService> Services
        {
            // This is a lazy iterator, so the list of services is rebuilt each time it is
            // enumerated. The order is fixed: every model definition service comes first, followed
            // by the external reference, theme, category icon and service address services.
            // FindComponentById depends on this order.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // go over each service in the model definition services
                foreach (var iterator in ModelDefinitionServicesUtil.Services)
                {
                    // return the current iterator
                    yield return iterator;
                }

                // return the external reference resource service
                yield return ExternalReferenceResourceService.Current;

                // return the theme resource service
                yield return ThemeResourceService.Current;

                // return the category icon service
                yield return CategoryIconService.Current;

                // return the service address service
                yield return ServiceAddressService.Current;
            }
        }

        /// <summary>
        /// Find the component that has the specified model id.
        /// </summary>
        /// <param name="modelId">The model id to search for.</param>
        /// <returns>The component that has the specified model id.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEditableComponent FindComponentById(Identifier modelId)
        {
            // The first service that returns a non-null component wins, and later services are not
            // asked. A match in a model definition service therefore hides any component with the
            // same id in the services after it.
            try
            {
                // iterate through the services
                foreach (var iterator in Services)
                {
                    // attempt to find based on the service
                    var component = iterator.FindById(modelId);

                    // verify the component is not null
                    if (component != null)
                    {
                        return component;
                    }
                }

                // No registered service knows the id, so the caller must handle null.
                return null;
            }
            catch (Exception exception)
            {
                // The id is included in the log so the failing lookup can be traced, and the
                // exception is then rethrown.
                ExceptionLogger.LogException(exception, "finding component for the id [{0}]", modelId);
                throw;
            }
        }
    }
}
