/*
 * Plugs the external process language into the shared ParserBase pipeline for C# output. It names
 * the build and its .epil file extension, and supplies an Irony parser built from
 * ExternalProcessGrammar with this assembly's non-terminal class. It also creates a
 * SourceCodeContext from the parser settings and delegates base-class writing to BaseClassWriter.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ExternalProcess.CSharp.Writer.BaseClass;
using VelroLor.Grammar.ExternalProcess.Grammar;
using Irony.Parsing;
using System;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Parser
{
    public sealed class ExternalProcessParser : ParserBase<SourceCodeContext>
    {
        /// <summary>
        /// The field is static, so one Irony parser is shared by every instance and built only on
        /// the first GetParser call.
        /// </summary>
        private static Irony.Parsing.Parser _parser;

        public ExternalProcessParser()
        {
            BuildName = "External Process";
            FileExtension = ".epil";
        }

        public override void WriteBaseClasses(IParserSettings parserSettings)
        {
            try
            {
                BaseClassWriter.WriteBaseClasses(parserSettings);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex);
                // After logging, throw; rethrows the same exception with its original stack trace,
                // so callers still see the failure.
                throw;
            }
        }

        protected override Irony.Parsing.Parser GetParser()
        {
            return _parser ?? (_parser = new Irony.Parsing.Parser(new LanguageData(new ExternalProcessGrammar<CSharp.Grammar.ExternalProcessNonTerminal, ExternalProcessTerminal>())));
        }

        protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings)
        {
            return new SourceCodeContext(parserSettings);
        }
    }
}
