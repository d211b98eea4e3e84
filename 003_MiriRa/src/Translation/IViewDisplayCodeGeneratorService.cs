/*
 * Declares generating view display code into a file from a container definition, theme style
 * resources and a debug flag.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.View;

namespace MiriRa.Translation
{
    public interface IViewDisplayCodeGeneratorService
    {
        void GenerateToFile(string fileName, IViewElementContainerDefinition viewElementContainerDefinition, IEnumerable<ThemeResource> styleResources, IOperatingContext operatingContext, bool debugView);
    }
}
