/*
 * Declares generating code for one model definition into a file. The flags default to None;
 * DebugProcess is 1, so None | DebugProcess is 1.
 */
using System;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Translation
{
    [Flags]
    public enum ModelGenerationFlag
    {
        None = 0,
        DebugProcess = 1
    }

    public interface IModelCodeGeneratorService
    {
        void GenerateToFile(string fileName, IModelDefinition modelDefinition, IOperatingContext operatingContext, ModelGenerationFlag modelGenerationFlags = ModelGenerationFlag.None);
    }
}
