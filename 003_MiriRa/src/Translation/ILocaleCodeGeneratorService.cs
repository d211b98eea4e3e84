/*
 * Declares generating code for one locale and library definition into a named file, with a preview
 * flag.
 */
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.Translation
{
    public interface ILocaleCodeGeneratorService
    {
        void GenerateToFile(string fileName, string locale, bool isPreview, ILibraryDefinition libraryDefinition, IOperatingContext operatingContext);
    }
}
