using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace MiriRa.Expression
{
    /// <summary>
    /// Provides a text buffer reader that reads tokens and automatically skips whitespace
    /// for Actipro's parsing framework.
    /// </summary>
    public class TokenReader : MergableTokenReader
    {
        #region Functions

        /// <summary>
        /// Creates a new instance of the TokenReader class.
        /// </summary>
        /// <param name="reader">An ITextBufferReader instance.</param>
        /// <param name="rootLexer">The root lexer.</param>
        public TokenReader(ITextBufferReader reader, IMergableLexer rootLexer) : base(reader, rootLexer)
        { }

        /// <summary>
        /// Returns the next token.
        /// </summary>
        /// <returns>The next token.</returns>
        protected override IToken GetNextToken()
        {
            // Keeps reading until a token that is not whitespace or comment appears, so the parser
            // never sees trivia.
            IToken token = base.GetNextToken();
            // At the end of input the last token read is returned even when it is a skipped kind.
            // The caller may therefore get whitespace or a comment as the final token.
            while (!(this.IsAtEnd))
            {
                switch (token.Id)
                {
                    // The following tokens are skipped
                    case TokenId.WHITESPACE:
                    case TokenId.SINGLE_LINE_COMMENT_TEXT:
                    case TokenId.SINGLE_LINE_COMMENT_START_DELIMITER:
                    case TokenId.SINGLE_LINE_COMMENT_END_DELIMITER:
                    case TokenId.MULTI_LINE_COMMENT_TEXT:
                    case TokenId.MULTI_LINE_COMMENT_START_DELIMITER:
                    case TokenId.MULTI_LINE_COMMENT_END_DELIMITER:
                    case TokenId.MULTI_LINE_COMMENT_LINE_TERMINATOR:
                        // New trivia token ids must be added to this list, or they will reach the
                        // parser as real tokens.
                        token = base.GetNextToken();
                        break;

                    default:
                        return token;
                }
            }
            return token;
        }
        #endregion


    }
}
