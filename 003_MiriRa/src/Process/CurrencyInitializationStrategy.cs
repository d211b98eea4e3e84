/*
 * Writes a currency variable as two lines: a declaration assigning Currency with an empty brace
 * suffix, then a second assignment of the variable to the value of the first property the
 * dictionary enumerates. Any other properties and the passed type name are not used.
 */
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;

namespace MiriRa.Process
{
    public class CurrencyInitializationStrategy : IVariableInitializationStrategy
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
                // With an empty dictionary First throws InvalidOperationException, which is logged
                // and rethrown.
                KeyValuePair<string, string> firstProperty = properties.First();
                var assignment = string.Format( "{0} = Currency", variableName );
                writer.WriteLine( declarationPrefix + assignment + " {{}}" );
                writer.WriteLine( "{0} = {1}", variableName, firstProperty.Value );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing currency variable initialization for variable [{0}]", variableName );
                throw;
            }
        }

        #endregion
    }
}
