/*
 * Writes a date variable through the complex block writer and only changes the type name by
 * putting Create in front of it, so a type name Date is written as CreateDate.
 */
using System.Collections.Generic;

using Renravel.Common;

namespace MiriRa.Process
{
    public class DateInitializationStrategy : ComplexVariableInitializationStrategy
    {
        #region IVariableInitializationStrategy Members

        public override void Translate(
            string variableName,
            string typeName,
            Dictionary<string, string> properties,
            string declarationPrefix,
            ProcessILTextWriter writer )
        {
            try
            {
                // An exception thrown in the base is logged by the base class catch and then again
                // by the catch below before it propagates.
                base.Translate( variableName, "Create" + typeName, properties, declarationPrefix, writer );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing date initialization for variable [{0}]", variableName );
                throw;
            }
        }
        #endregion
    }
}
