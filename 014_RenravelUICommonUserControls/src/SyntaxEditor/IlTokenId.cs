using MiriRa.Expression;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    /// <summary>
    /// Ids of the tokens the completion resolvers look for, as the expression lexer reads them.
    /// </summary>
    public static class IlTokenId
    {
        public const int Identifiers = TokenId.IDENTIFIER;
        public const int OpenParen = TokenId.OPEN_PARENTHESIS;
        public const int CloseParen = TokenId.CLOSE_PARENTHESIS;
        // ':' before an enumeration value.
        public const int Enumerations = TokenId.COLON;
        // The expression lexer reads no quoted identifiers: no token has this id.
        public const int QuotedIdentifiers = -2;
    }
}
