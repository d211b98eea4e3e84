/*
 * Writes the shared base classes by giving BaseProcessWriter a fresh SourceCodeContext built from
 * the parser settings.
 */
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Writer.BaseClass
{
    public class BaseClassWriter
    {
        public static void WriteBaseClasses(IParserSettings parserSettings)
        {
            BaseProcessWriter.OutputClass(new SourceCodeContext(parserSettings));
        }
    }
}
