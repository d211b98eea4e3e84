/*
 * Writes a secured-text variable declaration, using the value of the dictionary's first property
 * as the constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;

namespace MiriRa.Process;

public class SecuredTextInitializationStrategy : IVariableInitializationStrategy
{
    public void Translate(string variableName, string typeName,
        Dictionary<string, string> properties, string declarationPrefix, ProcessILTextWriter writer)
    {
        try
        {
            // An empty dictionary makes First throw, which is logged and rethrown.
            var property = properties.First();
            writer.WriteLine("{0}{1} = SecuredText({2}) {{}}", declarationPrefix, variableName, property.Value);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "writing currency variable initialization for variable [{0}]",
                variableName);
            throw;
        }
    }
}
