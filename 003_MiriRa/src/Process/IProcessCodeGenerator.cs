using MiriRa.BoundedContext;
using MiriRa.Translation;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines methods for generating code for process logic given a predefined context. The translated process logic
    ///     implements the process defined by the input process definition.
    /// </summary>
    public interface IProcessCodeGenerator
    {
        #region Methods

        /// <summary>
        ///     Translates the contents of the specified process definition into the target language.
        ///     Refers to Metadata to retrieve additional information required for code generation.
        /// </summary>
        /// <returns>The translated source code representing the given process definition with all dependencies.</returns>
        string Generate(IProcessDefinition processDefinition, ModelGenerationFlag generationFlags, IOperatingContext operatingContext);

        #endregion
    }
}
