/*
 * Writes a variable initialization as a block: a first line with prefix, variable name and type
 * name, then one indented name = value line for each property with a non-empty value, then a
 * closing line. Translate sets the order of these writes, and the protected WriteProperties and
 * TryWriteProperty let a subclass such as DateInitializationStrategy reuse the block through
 * base.Translate. Failures are logged with the variable name and rethrown.
 */
using System.Collections.Generic;

using Renravel.Common;

namespace MiriRa.Process
{
    public class ComplexVariableInitializationStrategy : IVariableInitializationStrategy
    {
        #region IVariableInitializationStrategy Members

        public virtual void Translate(
            string variableName,
            string typeName,
            Dictionary<string, string> properties,
            string declarationPrefix,
            ProcessILTextWriter writer )
        {
            try
            {
                writer.WriteLine( "{0}{1} = {2} {{", declarationPrefix, variableName, typeName );
                writer.IncreaseIndent();
                WriteProperties( writer, properties );
                writer.DecreaseIndent();
                writer.WriteLine( "}}" );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "writing complex variable initialization for variable [{0}]", variableName );
                throw;
            }
        }

        #endregion

        #region Methods

        protected virtual void WriteProperties( ProcessILTextWriter writer, Dictionary<string, string> properties )
        {
            foreach ( KeyValuePair<string, string> property in properties )
            {
                TryWriteProperty( writer, property.Key, property.Value );
            }
        }

        protected void TryWriteProperty( ProcessILTextWriter writer, string name, string value )
        {
            // Null or empty values are skipped, so such a property writes no line at all.
            if ( !string.IsNullOrEmpty( value ) )
            {
                writer.WriteLine( "{0} = {1}", name, value );
            }
        }

        #endregion
    }
}
