using System.Web;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    /// <summary>
    /// The MIME type served for a file extension (".js", ".png", ...).
    /// </summary>
    internal static class MimeTypeHelper
    {
        public static string GetMimeType(string extension) => MimeMapping.GetMimeMapping("file" + extension);
    }
}
