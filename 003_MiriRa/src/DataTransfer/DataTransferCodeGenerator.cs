/*
 * Turns a data transfer definition into its IL text by driving a DataTransferILTextWriter over a
 * StringWriter backed by one StringBuilder. Generate writes the start block, then the process maps
 * and the optional TargetNamespace assignment. It then writes ChangeType lines for inherited
 * properties that are implemented locally, then lines for the definition's own properties, and
 * closes with the end block; the builder's contents are the result. WriteProcessMaps and
 * WriteAssignmentStatements only append to the shared writer, so the order of their calls fixes
 * the order of the output lines.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.DataTransfer
{
  [UsedImplicitly]
  public class DataTransferCodeGenerator : IDataTransferCodeGenerator
  {
    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Generate(IDataTransferDefinition dataTransferDefinition, IOperatingContext operatingContext)
    {
      try
      {
        var stringBuilder = new StringBuilder();
        var ilTextWriter = new DataTransferILTextWriter(new System.IO.StringWriter(stringBuilder), operatingContext);

        // The contract name falls back to the definition's Name when ContractName is empty, and
        // the base name is null when BasedOn is null. The start block also raises the indent that
        // the end block lowers again.
        ilTextWriter.WriteDataTransferStartBlock(dataTransferDefinition.LocalizedQualifiedName, dataTransferDefinition.Originator, dataTransferDefinition.ContractName.IsNotEmpty() ? dataTransferDefinition.ContractName : dataTransferDefinition.Name, dataTransferDefinition.BasedOn.IfNotNull(basedOn => basedOn.LocalizedQualifiedName), dataTransferDefinition.ContractType);

        WriteProcessMaps(dataTransferDefinition, operatingContext, ilTextWriter);
        WriteAssignmentStatements(dataTransferDefinition, ilTextWriter);

        // Materialised once because the property sequence is filtered twice below.
        var dataTransferProperties = dataTransferDefinition.Properties.DataTransferProperties.ToList();

        // Inherited properties are not redeclared; only those with a local implementation get a
        // ChangeType line, and these lines come before the own properties.
        foreach (var property in dataTransferProperties.Where(property => property.IsInherited && property.IsLocalImplementation))
        {
          ilTextWriter.WriteChangeType(property);
        }

        foreach (var property in dataTransferProperties.Where(property => !property.IsInherited))
        {
          ilTextWriter.WriteDataTransferProperty(property);
        }

        ilTextWriter.WriteDataTransferEndBlock(dataTransferDefinition.Originator);

        return Convert.ToString(stringBuilder);
      }
      catch (Exception exception)
      {
        // Failures are logged together with the definition and rethrown unchanged, so callers
        // still see the original exception.
        ExceptionLogger.LogException(exception, "generating IL for data transfer [{0}]", dataTransferDefinition);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsNotInherited(EntityDefinitionProperty property)
    {
      return !property.IsInherited;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool OverridesProcessMap(ProcessEntityDefinitionProperty property)
    {
      return property.EffectiveMapping != OverrideMapping.Empty;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WriteProcessMaps(IDataTransferDefinition dataTransferDefinition, IOperatingContext operatingContext, DataTransferILTextWriter ilTextWriter)
    {
      foreach (ProcessEntityDefinitionProperty processProperty in dataTransferDefinition.ProcessProperties)
      {
        if (operatingContext.CanInclude(processProperty.ProcessDefinition))
        {
          // An inherited process property is written only when its effective mapping differs from
          // OverrideMapping.Empty. Processes that the operating context cannot include were
          // already skipped by the check above.
          if (IsNotInherited(processProperty) || OverridesProcessMap(processProperty))
          {
            ProcessEntityDefinitionProperty root;

            // root is assigned before the && test, so the else-if branch reuses it. A property
            // whose root is not a process property, or whose process type is neither Normal nor
            // Derived, writes nothing.
            if ((root = processProperty.FindRootProperty() as ProcessEntityDefinitionProperty) != null && processProperty.ProcessDefinition.ProcessType == ProcessType.Normal)
            {
              ilTextWriter.WriteProcessMap(processProperty.Name, processProperty.ProcessDefinition.LocalizedQualifiedName, root.ProcessDefinition.LocalizedQualifiedName);
            }
            else if (root != null && processProperty.ProcessDefinition.ProcessType == ProcessType.Derived)
            {
              // A derived map names the process it derives from: the process of the inherited
              // process property if there is one, otherwise the root's process.
              var inherited = processProperty.InheritedFrom as ProcessEntityDefinitionProperty;
              if (inherited != null)
              {
                ilTextWriter.WriteDerivedProcessMap(processProperty.Name, inherited.ProcessDefinition.LocalizedQualifiedName, processProperty.ProcessDefinition.LocalizedQualifiedName, root.ProcessDefinition.LocalizedQualifiedName);
              }
              else
              {
                ilTextWriter.WriteDerivedProcessMap(processProperty.Name, root.ProcessDefinition.LocalizedQualifiedName, processProperty.ProcessDefinition.LocalizedQualifiedName, root.ProcessDefinition.LocalizedQualifiedName);
              }
            }
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WriteAssignmentStatements(IDataTransferDefinition dataTransferDefinition, DataTransferILTextWriter ilTextWriter)
    {
      // Writes TargetNamespace = "..." only when a service target namespace is set.
      if (dataTransferDefinition.ServiceTargetNamespace.IsNotEmpty())
      {
        ilTextWriter.WriteAssignment("TargetNamespace", dataTransferDefinition.ServiceTargetNamespace);
      }
    }

    #endregion
  }
}
