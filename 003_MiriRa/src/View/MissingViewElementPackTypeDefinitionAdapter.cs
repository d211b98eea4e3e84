/*
 * Marks an element pack adapter as missing: it is built from the same pack id and operating
 * context as the base adapter and only adds the Missing flag to the classification it reports.
 */
using System.Runtime.CompilerServices;

using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
  public class MissingViewElementPackTypeDefinitionAdapter : ViewElementPackTypeDefinitionAdapter
  {
    #region PROPERTIES

    /// <summary>
    /// Bitwise OR keeps any flags the base already reports and adds Missing.
    /// </summary>
    public override TypeDefinitionClassification Classification
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return base.Classification | TypeDefinitionClassification.Missing; }
    }

    #endregion

    #region (de)constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MissingViewElementPackTypeDefinitionAdapter(
      Identifier      elementPackId,
      IOperatingContext   operatingContext)
      : base(elementPackId, operatingContext)
    {
    }

    #endregion
  }
}
