/*
 * Turns MSBuild error events into CSharpErrorMessage entries appended to a list the caller owns,
 * the same list MsBuildProxy returns. Each error keeps its position, message and project name. It
 * is then sorted by the folders that follow "CSharp" in the file path into a sub-category and a
 * component name.
 */
using System.Collections.Generic;
using System.IO;
using Renravel.LocalAuthorizationService.Api;
using Microsoft.Build.Framework;

namespace Renravel.LocalAuthorizationService.Utility
{
    public class StringLoggerEventRedirector : IEventRedirector
    {
        private readonly List<CSharpErrorMessage> _cSharpErrorMessages;

        public StringLoggerEventRedirector(List<CSharpErrorMessage> cSharpErrorMessages)
        {
            _cSharpErrorMessages = cSharpErrorMessages;
        }

        public void ForwardEvent(BuildEventArgs buildEvent)
        {
            // All events other than errors are ignored.
            if (buildEvent is BuildErrorEventArgs)
            {
                var component = string.Empty;
                var error = buildEvent as BuildErrorEventArgs;
                var csharpErrorMessage = new CSharpErrorMessage
                {
                    ColumnNumber = error.ColumnNumber,
                    LineNumber = error.LineNumber,
                    ErrorMessage = error.Message,
                    Library = Path.GetFileNameWithoutExtension(error.ProjectFile)
                };

                var file = error.File ?? string.Empty;
                // Adding 7 skips "CSharp" and the following separator. For
                // C:\src\CSharp\Web\Controllers\Home\HomeController.cs the rest is
                // Web\Controllers\Home\HomeController.cs, split into Web, Controllers, Home and
                // HomeController.cs.
                var start = file.IndexOf("CSharp") + 7;
                var segments = (start <= file.Length ? file.Substring(start) : string.Empty).Split('\\');
                var folder = segments.Length >= 2 ? segments[1] : string.Empty;
                var folder2 = segments.Length >= 3 ? segments[2] : string.Empty;
                var folder3 = segments.Length >= 4 ? segments[3] : string.Empty;
                switch (folder)
                {
                    case "Controllers":
                        csharpErrorMessage.SubCategory = "View Behavior";
                        // From the path above, folder3 is HomeController.cs, so the component is
                        // "Home".
                        component = folder3.Replace("Controller.cs", string.Empty);
                        break;
                    case "Utility":
                        csharpErrorMessage.SubCategory = "Web (Utility)";
                        // For Web\Utility\Helper.cs, folder2 is Helper.cs, so the component is
                        // "Helper".
                        component = Path.GetFileNameWithoutExtension(folder2);
                        break;
                    default:
                        csharpErrorMessage.SubCategory = "Web";
                        // Any other layout uses the error file's name without extension.
                        component = Path.GetFileNameWithoutExtension(error.File);
                        break;
                }

                csharpErrorMessage.ComponentDisplay = component;
                _cSharpErrorMessages.Add(csharpErrorMessage);
            }
        }
    }
}
