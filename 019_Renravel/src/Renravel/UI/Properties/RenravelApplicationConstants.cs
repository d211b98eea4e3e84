namespace Renravel.UI.Properties
{
    /// <summary>
    /// Constants used throughout the Renravel application
    /// </summary>
    internal static class RenravelApplicationConstants
    {
        /// <summary>
        /// Gets the version number
        /// </summary>
        public const string VERSION = "7.0.1.0";
    }
}
