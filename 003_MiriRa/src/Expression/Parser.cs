using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using Renravel.Common;

namespace MiriRa.Expression
{
    /// <summary>
    /// Represents the Expression Parser
    /// </summary>
    public class Parser : LLParserBase
    {
        #region Events

        /// <summary>
        /// Triggered when parsing is complete
        /// </summary>
        public event EventHandler<ParseDataPropertyChangedEventArgs> ParseCompleted;

        #endregion

        #region Functions

        /// <summary>
        /// Parser constructor (binds to expression grammar)
        /// </summary>
        /// <param name="grammar">Expression grammar (ie. Lexer)</param>
        public Parser(RenravelGrammar grammar) : base(grammar)
        { }

        /// <summary>
        /// Returns a token reader
        /// </summary>
        /// <param name="reader">Reader instance</param>
        /// <returns>Token Reader instance</returns>
        public override ITokenReader CreateTokenReader(ITextBufferReader reader)
        {
            // Uses the current lexer of the grammar each time, so the tokens follow whatever lexer
            // is active when the reader is built.
            try
            {
                return new TokenReader(reader, Lexer.Current);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating token reader");
                throw;
            }
        }

        /// <summary>
        /// Runs the parser
        /// </summary>
        /// <param name="request">Parsing request</param>
        /// <returns>Parse data</returns>
        public override IParseData Parse(IParseRequest request)
        {
            try
            {
                // The event is raised only after a successful parse. If base parsing throws,
                // subscribers are not notified.
                IParseData data = base.Parse(request);

                if (ParseCompleted != null)
                {
                    // No old value is given; handlers receive only the new parse data.
                    ParseDataPropertyChangedEventArgs args = new ParseDataPropertyChangedEventArgs(null, data);
                    ParseCompleted(this, args);
                }

                return data;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "parsing request");
                throw;
            }
        }

        #endregion
    }
}
