/*
 * Marks a data transfer type definition whose model is missing. It behaves like its base adapter
 * but adds the Missing flag to the base classification, combining the two with a bitwise OR.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.DataTransfer
{
  public class MissingDataTransferTypeDefinitionAdapter : DataTransferTypeDefinitionAdapter
  {
    #region Constructors

    public MissingDataTransferTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext) : base(modelId, operatingContext)
    {
    }

    #endregion

    #region Properties

    public override TypeDefinitionClassification Classification
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return base.Classification | TypeDefinitionClassification.Missing; }
    }

    #endregion
  }
}
