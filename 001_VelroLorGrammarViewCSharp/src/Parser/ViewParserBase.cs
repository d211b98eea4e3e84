/*
 * Holds the behaviour shared by ViewParser and ViewElementParser, which differ only in build name
 * and file extension. It builds one Irony parser over the View grammar and keeps it for reuse. It
 * creates a SourceCodeContext from the parser settings. It hands base-class generation to
 * BaseClassWriter and logs any failure there.
 */
using System;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.View.CSharp.Writer.BaseClass;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.View.CSharp;
using VelroLor.Grammar.View.CSharp.Grammar;
using VelroLor.Grammar.View.Grammar;

namespace VelroLor.Grammar.View.CSharp.Parser {
    public abstract class ViewParserBase : ParserBase<SourceCodeContext> {
        /// <summary>
        /// Static, so a single parser instance is shared by every subclass and every instance,
        /// including both ViewParser and ViewElementParser.
        /// </summary>
        private static Irony.Parsing.Parser _parser;

        /// <summary>
        /// Failures are logged and then rethrown with "throw;", which keeps the original stack
        /// trace, so callers still see the exception.
        /// </summary>
        public override void WriteBaseClasses(IParserSettings parserSettings) {
            try {
                BaseClassWriter.WriteBaseClasses(parserSettings);
            } catch (Exception ex) {
                ExceptionLogger.LogException(ex);

                throw;
            }
        }

        /// <summary>
        /// Returns the parser for the View grammar
        /// </summary>
        protected override Irony.Parsing.Parser GetParser() {
            // Builds the grammar and LanguageData only on the first call, then returns the cached
            // parser on every later call.
            return _parser ?? ( _parser = new Irony.Parsing.Parser( new LanguageData( new ViewGrammar<VelroLor.Grammar.View.CSharp.Grammar.ViewNonTerminal, VelroLor.Grammar.View.Grammar.ViewTerminal>() ) ) );
        }

        /// <summary>
        /// Creates the SourceCode context which contains everything needed for code genertion
        /// </summary>
        protected override SourceCodeContext CreateSourceCodeContext( IParserSettings parserSettings ) {
            return new SourceCodeContext( parserSettings );
        }
    }
}
