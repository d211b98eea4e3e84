using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;

namespace MiriRa.QueryService
{
  /// <summary>
  /// Specialisation of the code generator to generate IL for query services.
  /// </summary>
  [UsedImplicitly]
  public class QueryServiceCodeGenerator : IQueryServiceCodeGenerator
  {
    /// <summary>
    /// Generates the IL for the specified query service definition.
    /// </summary>
    /// <param name="queryServiceDefinition">Query service to generate IL for.</param>
    /// <param name="operatingContext">Context about which generation is occurring.</param>
    /// <returns>IL for the query service.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Generate(IQueryServiceDefinition queryServiceDefinition, IOperatingContext operatingContext)
    {
      try
      {
        // Inside the scope of each Query we allow indent levels.
        var result=new StringBuilder();

        // The writer's output goes straight into result, which is read back once the end block has
        // been written.
        var queryServiceWriter=new QueryServiceILTextWriter(new StringWriter(result), operatingContext);

        // We always have a query even if it is empty. Empty query provides a useful role as being the
        // drop-zone for new queries, even eventually giving the user the IntelliPrompt to choose which
        // type of query they want to write.
        queryServiceWriter.WriteQueryServiceStartBlock(queryServiceDefinition.LocalizedQualifiedName);
        {
          // The query block is always emitted, even for an empty query, and always comes before
          // the properties.
          queryServiceWriter.WriteQueryBeginBlock();
          queryServiceWriter.WriteQuery(queryServiceDefinition.Query);
          queryServiceWriter.WriteQueryEndBlock();
        }

        // Inherited properties are skipped, so only properties declared on this query service are
        // written.
        foreach (var p in queryServiceDefinition.Properties.SimpleProperties.Where(property => !property.IsInherited))
        {
          queryServiceWriter.WriteQueryServiceProperty(p);
        }
        // This closes the indent opened by WriteQueryServiceStartBlock. Every IncreaseIndent must
        // be paired with a DecreaseIndent, or the text that follows is misaligned.
        queryServiceWriter.WriteQueryServiceEndBlock();

        return result.ToString();
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "generating IL for query service [{0}]", queryServiceDefinition);
        throw;
      }
    }
  }
}
