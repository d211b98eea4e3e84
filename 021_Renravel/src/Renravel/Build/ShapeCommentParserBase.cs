using Renravel.Build.Logging;
using Renravel.Common.Identifiers;

namespace Renravel.Build
{
    /// <summary>
    /// MSBuild logger base of the file and project error parsers: finds the shape comment (the
    /// diagram item) an error's file and line belong to.
    /// </summary>
    internal abstract class ShapeCommentParserBase : ShapeCommentLoggerBase
    {
        protected string FindErrorDiagram(string filePath, int lineNumber, out Identifier identifier)
        {
            return ExtractShapeComment(filePath, lineNumber, out identifier);
        }
    }
}
