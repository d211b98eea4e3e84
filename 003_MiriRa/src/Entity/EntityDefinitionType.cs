/*
 * Kinds of entity definition; Default is 0, the value an unset field takes.
 */
#region

using System.ComponentModel;

#endregion

namespace MiriRa.Entity
{
    public enum EntityDefinitionType
    {
        [Description("Default")] Default = 0,
        [Description("Enumeration")] Enumeration = 1,
        EntityDefinition = 2
    }
}
