/*
 * Writes a variable's initialization to a ProcessILTextWriter from its name, type name, property
 * map and declaration prefix.
 */
using System.Collections.Generic;

namespace MiriRa.Process
{
    public interface IVariableInitializationStrategy
    {
        #region Methods

        void Translate(string variableName, string typeName, Dictionary<string, string> properties, string declarationPrefix, ProcessILTextWriter writer);

        #endregion
    }
}
