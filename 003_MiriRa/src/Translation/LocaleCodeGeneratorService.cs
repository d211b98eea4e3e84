namespace MiriRa.Translation
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.Localization;
    using MiriRa.Project;
    using MiriRa.View;

    /// <summary>
    /// Service that generates the code from a configuration
    /// </summary>
    [SingletonAttribute]
    public class LocaleCodeGeneratorService : ILocaleCodeGeneratorService
    {
        /// <summary>
        /// Gets the current instance of the service
        /// </summary>
        public static ILocaleCodeGeneratorService Current { [MethodImpl(MethodImplOptions.NoInlining), System.Diagnostics.DebuggerStepThrough] get { return ServiceFactory.Current.GetSingleton<ILocaleCodeGeneratorService>(); } }

        /// <summary>
        /// Generates the specified code to the given file
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="locale">The locale.</param>
        /// <param name="isPreview">Is Preview flag</param>
        /// <param name="libraryDefinition">The library definition</param>
        /// <param name="operatingContext"> The operating context</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateToFile(string fileName, string locale, bool isPreview, ILibraryDefinition libraryDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // File name and locale must be non-empty and the library non-null before any
                // lookup or write is attempted.
                Guard.EmptyArgument(fileName, nameof(fileName));
                Guard.EmptyArgument(locale, nameof(locale));
                Guard.NullArgument(libraryDefinition);

                var localeEntries = LocaleDefinitionService.Current.FindAggregateLocaleEntries(libraryDefinition, locale, operatingContext);
                // When no entries exist for the locale, no generator is created and no file is
                // written, so any existing file is left as it is.
                if (localeEntries.IsNotEmpty())
                {
                    // Use Service Factory to create each time as the code generator is a Singleton, so if we reference the instance we get the first one we use in session
                    var generator = ServiceFactory.Current.Create<ILocaleCodeGenerator>();
                    // A fresh generator per call keeps state from one generation from carrying
                    // into the next.
                    var code = generator.Generate(locale, isPreview, localeEntries, operatingContext);
                    // Empty output writes nothing rather than an empty file.
                    if (code.IsNotEmpty())
                    {
                        FileSystemAccessService.Current.WriteFile(fileName, code, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The file name and locale are logged for context before the exception is rethrown
                // unchanged.
                ExceptionLogger.LogException(ex, "generating file [{0}] for locale [{1}]", fileName, locale);
                throw;
            }
        }
    }
}
