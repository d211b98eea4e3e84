/*
 * Adds data transfer statements to the indenting IL text writer it extends, writing each statement
 * as one formatted line. The start block begins with an originator prefix and raises the indent,
 * and the end block lowers it before writing the matching End keyword, so the two must be paired
 * with the same originator. Between them, callers write process maps, assignments, ChangeType
 * lines and property lines. A uses placeholder can be written early with its indent captured, and
 * later replaced in the finished text by generated uses statements. Every public method except the
 * constructor logs a failure with context and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using MiriRa.Translation;
using MiriRa.WebService;

namespace MiriRa.DataTransfer
{
  public class DataTransferILTextWriter : ILTextWriter
  {
    #region Constructors

    public DataTransferILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext) : base(innerWriter, operatingContext)
    {
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteDataTransferStartBlock([NotNull] string dataTransferQualifiedName,
      [NotNull] IDataTransferOriginatorDefinition originatorModel, [NotNull] string contractName,
      [CanBeNull] string baseDataTransferQualifiedName, [CanBeNull] string contractType)
    {
      try
      {
        Guard.EmptyArgument(dataTransferQualifiedName, "dataTransferQualifiedName");

        var stringBuilder = new StringBuilder();
        var originatorIlString = GetOriginatorIl(originatorModel);

        stringBuilder.AppendFormat("{0}DataTransfer ", originatorIlString);

        // ContractType, when set, replaces the contract name as the mapped entity. For example,
        // qualified name A.Order, contract name Order, no contract type and base A.Base give
        // "DataTransfer A.Order MapsTo Order : A.Base" for an originator without a prefix.
        var entityName = contractName;
        if (contractType.IsNotEmpty())
        {
          entityName = contractType;
        }

        if (baseDataTransferQualifiedName.IsNotEmpty())
        {
          stringBuilder.AppendFormat("{0} MapsTo {1} : {2}", dataTransferQualifiedName, entityName, baseDataTransferQualifiedName);
        }
        else
        {
          stringBuilder.AppendFormat("{0} MapsTo {1}", dataTransferQualifiedName, entityName);
        }

        WriteLine(Convert.ToString(stringBuilder));

        // Lines written until WriteDataTransferEndBlock are indented one level deeper.
        IncreaseIndent();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing view element start block");
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteReferencesPlaceHolder(out string indent)
    {
      try
      {
        // The current indent is handed back so that ReplaceReferencesPlaceholder can indent the
        // generated uses statements to match the placeholder line.
        indent = CurrentIndent;
        WriteLine("$[UsesPlaceholder]$");
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing references placeholder");
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string ReplaceReferencesPlaceholder(string processIl, IEnumerable<INamespaceProvider> referenceTracker, string referencesIndent, IOperatingContext operatingContext)
    {
      try
      {
        var usesStatements = GenerateUsesStatements(referenceTracker, referencesIndent, operatingContext);

        // string.Replace swaps every occurrence of the marker, not only the first, and returns a
        // new string; text without the marker comes back unchanged.
        return processIl.Replace("$[UsesPlaceholder]$", usesStatements);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "replacing references placeholder");
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteDataTransferEndBlock(IDataTransferOriginatorDefinition originatorModel)
    {
      try
      {
        // The indent is reduced before writing so that the End line lines up with its start line.
        // Write, not WriteLine, is used, so no newline follows the block.
        DecreaseIndent();

        var originatorIlString = GetOriginatorIl(originatorModel);

        Write("End{0}DataTransfer", originatorIlString);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing data transfer end block");
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteDataTransferProperty([NotNull] DataTransferEntityDefinitionProperty property)
    {
      try
      {
        Guard.NullArgument(property, "property");

        var stringBuilder = new StringBuilder();
        var name = property.DataType.Name;
        // The contract type defaults to the inner type's name, which for a list is the item type.
        var contractTypeName = property.ContractType.IsNotEmpty() ? property.ContractType : property.DataType.InnerTypeDefinition.Name;

        // Lists are wrapped as List<T> and never get the optional marker; other optional
        // properties get ? on both the model type and the contract type.
        if (property.DataType.IsList())
        {
          contractTypeName = string.Format("List<{0}>", contractTypeName);
        }
        else
        {
          if (property.IsOptional)
          {
            contractTypeName += "?";
            name += "?";
          }
        }

        // A positive Number appends an At position, while zero or a negative number omits it. For
        // example, an optional Integer property Count with no contract type or name, inner type
        // Integer and Number 3 gives "Integer? Count MapsTo Integer? Count At 3".
        if (property.Number > 0)
        {
          stringBuilder.AppendFormat("{0} {1} MapsTo {2} {3} At {4}", name, property.Name, contractTypeName, property.ContractName.IsNotEmpty() ? property.ContractName : property.Name, property.Number);
        }
        else
        {
          stringBuilder.AppendFormat("{0} {1} MapsTo {2} {3}", name, property.Name, contractTypeName, property.ContractName.IsNotEmpty() ? property.ContractName : property.Name);
        }

        WriteLine(Convert.ToString(stringBuilder));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing property [{0}]", property);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteChangeType(DataTransferEntityDefinitionProperty property)
    {
      try
      {
        Guard.NullArgument(property, "property");
        Guard.State(!property.IsOverridden, "ChangeType not valid for non-overridden properties");

        // For lists, the item type changes from the root property's item type to the local one.
        // The property name is written twice, as in the non-list form.
        if (property.DataType.IsList())
        {
          // The root property is cast directly, so a root of another property kind throws
          // InvalidCastException here.
          var rootListType = ((DataTransferEntityDefinitionProperty)property.FindRootProperty()).DataType.InnerTypeDefinition.Name;
          var localListType = property.DataType.InnerTypeDefinition.Name;

          WriteLine("ChangeListItemType {0} {1} {2} {2}", rootListType, localListType, property.Name);
        }
        else
        {
          WriteLine("ChangeType {0} {1} {1}", property.DataType.Name, property.Name);
        }
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing change type for property [{0}]", property);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteProcessMap(string processName, string qualifiedName, string rootProcessName)
    {
      try
      {
        WriteLine("ProcessMap {0} To {1} RootProcess {2}", processName, qualifiedName, rootProcessName);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing process map for process [{0}]", processName);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteDerivedProcessMap(string processName, string fromProcessName, string qualifiedName, string rootProcessName)
    {
      try
      {
        WriteLine("DerivedProcessMap {0} From {1} To {2} RootProcess {3}", processName, fromProcessName, qualifiedName, rootProcessName);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing process map for process [{0}]", processName);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteAssignment(string variableName, string variableValue)
    {
      try
      {
        // The value is wrapped in double quotes with no escaping, e.g. TargetNamespace = "urn:x".
        WriteLine("{0} = \"{1}\"", variableName, variableValue);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "writing assignment statement [{0}]", variableName);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetOriginatorIl(IDataTransferOriginatorDefinition originatorModel)
    {
      var originatorIlString = string.Empty;

      // Only external references and the three service reference kinds get a prefix. Every other
      // model type yields an empty string, giving plain DataTransfer and EndDataTransfer.
      switch (originatorModel.ModelType)
      {
        case ModelType.ExternalReference:
        {
          originatorIlString = "ExternalReference";
          break;
        }
        case ModelType.RestServiceReference:
        case ModelType.SoapServiceReference:
        case ModelType.ServiceReferenceGeneric:
        {
          // A service model type that is not an IServiceReferenceDefinition also yields an empty
          // prefix. Otherwise ReferenceType is converted to text and suffixed with Service, so a
          // reference type rendered as Rest yields RestServiceDataTransfer.
          if (originatorModel is IServiceReferenceDefinition)
          {
            originatorIlString = string.Format("{0}Service", Convert.ToString(((IServiceReferenceDefinition) originatorModel).ReferenceType));
          }

          break;
        }
      }

      return originatorIlString;
    }

    #endregion
  }
}
