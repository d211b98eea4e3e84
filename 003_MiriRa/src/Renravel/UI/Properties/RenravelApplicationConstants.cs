/*
 * Exposes the application's version string as one compile-time constant, VERSION.
 */
namespace Renravel.UI.Properties {
    internal static class RenravelApplicationConstants
    {
        public const string VERSION = "7.0.1.0";
    }
}
