namespace MiriRa.Translation
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.View;

    /// <summary>
    /// Service that generates the code from a configuration
    /// </summary>
    [SingletonAttribute]
    public class ViewDisplayCodeGeneratorService : IViewDisplayCodeGeneratorService
    {
        /// <summary>
        /// Gets the current instance of the service
        /// </summary>
        public static IViewDisplayCodeGeneratorService Current { [MethodImpl(MethodImplOptions.NoInlining), System.Diagnostics.DebuggerStepThrough] get { return ServiceFactory.Current.GetSingleton<IViewDisplayCodeGeneratorService>(); } }

        /// <summary>
        /// Generates the specified code to the given file
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="viewElementContainerDefinition">The view.</param>
        /// <param name="styleResources">The list of style resources to include with the view.</param>
        /// <param name="operatingContext"> The operating Context</param>
        /// <param name="debugView">The debug View.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateToFile(string fileName, IViewElementContainerDefinition viewElementContainerDefinition, IEnumerable<ThemeResource> styleResources, IOperatingContext operatingContext, bool debugView)
        {
            try
            {
                // Style resources and the operating context are not checked here and reach the
                // generator as given.
                Guard.EmptyArgument(fileName, nameof(fileName));
                Guard.NullArgument(viewElementContainerDefinition, nameof(viewElementContainerDefinition));

                // Use Service Factory to create each time as the code generator is a Singleton, so if we reference the instance we get the first one we use in session
                var generator = ServiceFactory.Current.Create<IViewCodeGenerator>();
                // A new generator instance is created on every call so no state from an earlier
                // view is reused.
                var code = generator.GenerateDisplay(viewElementContainerDefinition, styleResources, operatingContext, debugView);
                // An empty result leaves the target file untouched.
                if (code.IsNotEmpty())
                {
                    FileSystemAccessService.Current.WriteFile(fileName, code, true);
                }
            }
            catch (Exception ex)
            {
                // The view definition is formatted into the log message; the exception is then
                // rethrown as is.
                ExceptionLogger.LogException(ex, "generating file [{0}] for view [{1}]", fileName, viewElementContainerDefinition);
                throw;
            }
        }
    }
}
