/*
 * Writes a text variable as a single line that assigns the value of the first property the
 * dictionary enumerates, with no brace suffix. The type name appears only in the error log.
 */
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;

namespace MiriRa.Process
{
    public class TextInitializationStrategy : IVariableInitializationStrategy
    {
        #region IVariableInitializationStrategy Members

        public void Translate(
            string variableName,
            string typeName,
            Dictionary<string, string> properties,
            string declarationPrefix,
            ProcessILTextWriter writer )
        {
            try
            {
                // Properties must hold at least one entry, because First throws on an empty
                // dictionary and the exception is then logged and rethrown.
                KeyValuePair<string, string> firstProperty = properties.First();
                var assignment = string.Format( "{0} = {1}", variableName, firstProperty.Value );
                writer.WriteLine( declarationPrefix + assignment );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing text variable initialization for variable [{0}] of type [{1}]", variableName, typeName );
                throw;
            }
        }

        #endregion
    }
}
