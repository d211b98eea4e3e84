namespace Renravel.Infrastructure.Commands
{
    /// <summary>
    /// Names under which commands are grouped in the user interface.
    /// </summary>
    public static class ApplicationCommandNames
    {
        public const string ApplicationCommandsCategory = "Application";
    }
}
