/*
 * Writes one assignment line for a simple variable. With at least one property, the variable takes
 * the value of the first property the dictionary enumerates; with none, it takes the type name
 * plus an empty brace suffix. Only the first property is ever read.
 */
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;

namespace MiriRa.Process
{
    public class SimpleVariableInitializationStrategy : IVariableInitializationStrategy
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
                // The count check keeps First from throwing on an empty dictionary.
                if ( properties.Count > 0 )
                {
                    KeyValuePair<string, string> firstProperty = properties.First();
                    // For example, an empty prefix, name x and first value 5 give x = 5.
                    var assignment = string.Format( "{0}{1} = {2}", declarationPrefix, variableName, firstProperty.Value );
                    writer.WriteLine( assignment );
                }
                else
                {
                    var assignment = string.Format( "{0}{1} = {2}", declarationPrefix, variableName, typeName );
                    writer.WriteLine( assignment + " {{}}" );
                }
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing simple variable initialization for variable [{0}] of type [{1}]", variableName, typeName );
                throw;
            }
        }

        #endregion
    }
}
