/*
 * Looks up an editable component by its identifier.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.Common
{
  public interface IEditableComponentService
  {
    #region Methods

    IEditableComponent FindById(Identifier identifier);

    #endregion
  }
}
