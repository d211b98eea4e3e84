/*
 * Generates the C# source of an ApiKeySecurityDto class for the target project and writes it under
 * the project's Library\<project>\Security folder. OutputClass builds the destination path from
 * the context's OutputPath and Project.ProjectName, asks GenerateSource for the text, and hands
 * both to FileWriter.Write. GenerateSource writes the text line by line into a StringWriter. It
 * prefixes each line with spaces from the current indentation amount, and raises or lowers that
 * amount as it opens and closes the namespace, class and constructor blocks. The generated class
 * copies ApiKey and ParameterName from the configuration object given to its constructor into
 * properties that only the class itself can set.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
    /// <summary>
    ///
    /// Class ApiKeySecurityDtoWriter.
    ///
    /// </summary>
    public class ApiKeySecurityDtoWriter
    {
        /// <summary>
        ///
        /// Outputs the class.
        ///
        /// </summary>
        /// <param name="sourceCodeContext"> Context of the source code. </param>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // The path uses backslash separators and fixed folder names. For example, OutputPath
            // Gen and ProjectName Shop give Gen\Library\Shop\Security\ApiKeySecurityDto.cs.
            string absoluteFileName = string.Format("{0}\\Library\\{1}\\Security\\ApiKeySecurityDto.cs",
                                                    sourceCodeContext.OutputPath,
                                                    sourceCodeContext.Project.ProjectName);
            // The whole source is built in memory first, so FileWriter.Write is reached only after
            // GenerateSource returns without throwing.
            string result = GenerateSource(sourceCodeContext);
            FileWriter.Write(absoluteFileName, result);
        }

        /// <summary>
        ///
        /// Generate source code.
        ///
        /// </summary>
        /// <param name="sourceCodeContext"> Context of the source code. </param>
        /// <returns> The generated source as a string. </returns>
        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // All IncreaseTab and DecreaseTab calls below go to the object returned by CreateCopy,
            // not to the context the caller passed in, which BaseClassWriter hands to every writer
            // in turn.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();
            StringWriter stringWriter = new StringWriter();

            // Each line is padded by "".PadLeft(n), which yields n spaces, so with an indentation
            // amount of 0 these using lines start at column zero.
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "using Configuration;");
            stringWriter.WriteLine();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "using VelroLor.Core.Configuration.Model;");
            stringWriter.WriteLine();
            // This WriteLine overload treats the padded text as a format string: {0} becomes the
            // project name and {{ is an escaped single brace, so project Shop yields "namespace
            // Shop.Security {".
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                                   "namespace {0}.Security {{",
                                   localSourceCodeContext.Project.ProjectName);
            // Raised once for each opened block (namespace, class, constructor), so the lines
            // inside a block are indented one level deeper than the line that opened it.
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "/// Api key security data transfer object.");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "public class ApiKeySecurityDto {");
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "/// Gets the api key.");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The setter is private, so code using the generated class can set ApiKey and
            // ParameterName only through the constructor emitted below.
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "public string ApiKey { get; private set; }");
            stringWriter.WriteLine();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "/// Gets the parameter name.");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "public string ParameterName { get; private set; }");
            stringWriter.WriteLine();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                                   "/// Initializes a new instance of the <see cref=\"ApiKeySecurityDto\"/> class.");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                                   "/// <param name=\"RestSecurityConfiguration\"> The security definition configuration. </param>");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "public ApiKeySecurityDto( RestSecurityConfiguration securityDefinition ) {");
            localSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "ApiKey = securityDefinition.ApiKey;");
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) +
                "ParameterName = securityDefinition.ParameterName;");
            // The three DecreaseTab calls mirror the three IncreaseTab calls, so each closing
            // brace lines up with the line that opened its block: first the constructor, then the
            // class, then the namespace.
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
            localSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
            // The returned text ends with the newline written after the namespace's closing brace.
            return stringWriter.ToString();
        }
    }
}
