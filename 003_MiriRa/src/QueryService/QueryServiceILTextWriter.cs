using System;
using System.IO;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.QueryService
{
  /// <summary>
  /// Specialized <see cref="ILTextWriter"/> for query services.
  /// </summary>
  public class QueryServiceILTextWriter : ILTextWriter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="QueryServiceILTextWriter"/> class.
    /// </summary>
    /// <param name="innerWriter">The underlying writer to write the IL text to.</param>
    /// <param name="operatingContext">The context in which the generation is occurring.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public QueryServiceILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext) : base(innerWriter, operatingContext)
    {
    }

    /// <summary>
    /// Writes the beginning of a query block.
    /// </summary>
    /// <param name="queryServiceQualifiedName">Fully qualified name of the query service.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQueryServiceStartBlock([NotNull] string queryServiceQualifiedName)
    {
      try
      {
        // A qualified name that is null or empty is rejected here, before anything is written.
        Guard.EmptyArgument(queryServiceQualifiedName, "queryServiceQualifiedName");

        // The IncreaseIndent that follows is undone by WriteQueryServiceEndBlock.
        WriteLine("ReadOnlyEntity {0}", queryServiceQualifiedName);
        IncreaseIndent();
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing query service start block");
        throw;
      }
    }

    /// <summary>
    /// Writes the ending of a query block.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQueryServiceEndBlock()
    {
      try
      {
        // The indent is reduced first so that EndReadOnlyEntity lines up with its matching
        // ReadOnlyEntity line.
        DecreaseIndent();
        WriteLine("EndReadOnlyEntity");
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing query service end block");
        throw;
      }
    }

    /// <summary>
    /// Writes the beginning of the query.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQueryBeginBlock()
    {
      try
      {
        WriteLine("StartQuery");
        // This indent is undone by WriteQueryEndBlock, so the query text sits one level deeper
        // than StartQuery.
        IncreaseIndent();
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing query begin block");
        throw;
      }
    }

    /// <summary>
    /// Writes the query.
    /// </summary>
    /// <param name="query">Query to write.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQuery([NotNull] string query)
    {
      try
      {
        // An empty query throws here, so the generator's block for an empty query fails unless
        // Query is non-empty.
        Guard.EmptyArgument(query, "query");

        WriteIndentedVerbatimText(query);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing query");
        throw;
      }
    }

    /// <summary>
    /// Writes the ending of the query. 
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQueryEndBlock()
    {
      try
      {
        // The indent is reduced first so that EndQuery lines up with StartQuery.
        DecreaseIndent();
        WriteLine("EndQuery");
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing query end block");
        throw;
      }
    }

    /// <summary>
    /// Writes the property.
    /// </summary>
    /// <param name="property">Query service property to write.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteQueryServiceProperty([NotNull] SimpleEntityDefinitionProperty property)
    {
      try
      {
        Guard.NullArgument(property, "property");

        // Each property is written as its type, padded to a fixed column, followed by its name.
        // For example, "String?" becomes "String?  " padded to 20 characters, and then the name is
        // appended.
        WriteLine(PadTypeDeclaration(DataType(property))+property.Name);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "writing property [{0}]", property);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string PadTypeDeclaration(string typeName)
    {
      // Two spaces are always added, so a type name of 18 or more characters still has a gap
      // before the name, but it pushes the name past column 20.
      return (typeName+"  ").PadRight(20);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string DataType(SimpleEntityDefinitionProperty property)
    {
      // The trailing "?" marks an optional property. For example, an optional String becomes
      // "String?".
      string type=property.DataType.FinalQualifiedNameForILOutput(OperatingContext)+(property.IsOptional ? "?" : string.Empty);
      return type;
    }
  }
}
