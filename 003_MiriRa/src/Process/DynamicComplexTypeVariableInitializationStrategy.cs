/*
 * Writes a dynamic complex-type variable's properties to the IL text writer. Keys that carry the
 * system prefix are written first, with the prefix stripped. The remaining keys are nested inside
 * a properties block, which is skipped entirely when every non-system value is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriRa.TypeDefinition;

namespace MiriRa.Process;

public class DynamicComplexTypeVariableInitializationStrategy : ComplexVariableInitializationStrategy
{
    protected override void WriteProperties(ProcessILTextWriter writer, Dictionary<string, string> properties)
    {
        // Prefix matching is ordinal-insensitive only as far as StartsWith's default culture
        // comparison goes; the key must begin with the prefix.
        var systemProperties = properties.Where(property => IsSystemProperty(property.Key));
        foreach (var systemProperty in systemProperties)
        {
            TryWriteProperty(writer, systemProperty.Key.RemoveAll(SystemPropertyPrefix), systemProperty.Value);
        }

        var indexerValues = properties.Where(property => !IsSystemProperty(property.Key)).ToList();
        // Example: if every non-system value is empty, nothing more is written. If even one is
        // non-empty, all non-system entries, empty ones included, reach TryWriteProperty.
        if (!indexerValues.Any(property => !string.IsNullOrEmpty(property.Value))) return;

        // The doubled brace in the format string writes a literal opening brace.
        writer.WriteLine("{0} {{", ProcessIlKeywordProviderService.Properties);
        writer.IncreaseIndent();

        foreach (var indexerValue in indexerValues)
        {
            TryWriteProperty(writer, indexerValue.Key, indexerValue.Value);
        }

        writer.WriteEndBlock();

    }

    private bool IsSystemProperty(string propertyName) => propertyName.StartsWith(SystemPropertyPrefix);

    public static string SystemPropertyPrefix => "$$$SystemProperty$$$";
}
