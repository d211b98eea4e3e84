/*
 * Names a clipboard action: cut, copy or paste, or Unknown.
 */
namespace Renravel.Infrastructure.Utility
{
   public enum ClipboardOperation
   {
      Unknown,
      Cut,
      Copy,
      Paste
   }
}
