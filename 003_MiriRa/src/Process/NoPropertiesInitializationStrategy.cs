/*
 * Writes one declaration line that assigns the type name to the variable with an empty brace
 * suffix. The properties dictionary is never read, so it may be empty.
 */
using System.Collections.Generic;

using Renravel.Common;

namespace MiriRa.Process
{
    public class NoPropertiesInitializationStrategy : IVariableInitializationStrategy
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
                var assignment = string.Format( "{0} = {1}", variableName, typeName );
                // The prefix goes ahead of the formatted assignment, so prefix var, name x and
                // type T give var x = T, followed by the suffix.
                writer.WriteLine( declarationPrefix + assignment + " {{}}" );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing initialization for variable [{0}]", variableName );
                throw;
            }
        }

        #endregion
    }
}
