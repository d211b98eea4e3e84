/*
 * Turns expression text into tokens for an Actipro syntax language, one token per GetNextToken
 * call, in a single default lexical state. The first character picks the path. Letters and
 * underscores go to ParseIdentifier, which maps known words to keyword tokens through a dictionary
 * filled in the constructor. Double quotes go to ParseLiteralString, digits and periods to
 * TryParseNumber, and whitespace runs and single punctuation characters map straight to token ids.
 * Unrecognized characters, unterminated strings and malformed numbers give NoMatch.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MiriRa.Expression
{
    /// <summary>
    /// Provides lexical analysis for a language.
    /// </summary>
    public class Lexer : MergableLexerBase
    {
        /// <summary>
        ///     Gets a singleton instance of the default implementation of this service.
        /// </summary>
        public static Lexer Current
        {
            get 
            {
                // The instance is built on first access and the same one is returned afterwards;
                // the constructor is private, so this is the only way to obtain one.
                return (lexer ?? (lexer = new Lexer()));
            }
        }
        [DebuggerNonUserCode, DebuggerStepThrough]
        public override IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            try
            {
                // This is the collection built in the constructor, holding only the default state.
                return lexicalStates.GetAllLexicalStateTransitions();
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting lexical state transitions");
                throw;
            }
        }

        [DebuggerNonUserCode, DebuggerStepThrough]
        public override MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState)
        {
            try
            {
                int tokenId;

                // The character before the token is taken before reading, so ParseIdentifier can
                // tell whether the word follows a period or colon.
                var previousChar = reader.PeekReverse();
                char c = reader.Read();

                if (char.IsLetter(c) || (c == '_'))
                {
                    tokenId = ParseIdentifier(reader, c, previousChar);
                }
                else if (c == '"')
                {
                    tokenId = ParseLiteralString(reader, c);
                }
                else if (char.IsWhiteSpace(c))
                {
                    // The whole run of whitespace becomes one Whitespace token.
                    while (char.IsWhiteSpace(reader.Peek()))
                        reader.Read();

                    tokenId = TokenId.Whitespace;
                }
                else
                {
                    tokenId = TokenId.Unknown;

                    switch (c)
                    {
                        case ',':
                            tokenId = TokenId.Comma;
                            break;

                        case '(':
                            tokenId = TokenId.ParenthesisOpen;
                            break;

                        case ')':
                            tokenId = TokenId.ParenthesisClose;
                            break;

                        case '/':
                            tokenId = TokenId.Divide;
                            break;

                        case '+':
                            tokenId = TokenId.Add;
                            break;

                        case '-':
                            tokenId = TokenId.Subtract;
                            break;

                        case '*':
                            tokenId = TokenId.Multiply;
                            break;

                        case '.':
                            // A period starts a number only when digits follow it, as in ".5";
                            // otherwise it becomes a Period token.
                            if (!TryParseNumber(reader, c, out tokenId))
                                tokenId = TokenId.Period;
                            break;

                        case ':':
                            // A single colon is enough for DoubleColon; no second colon is read.
                            tokenId = TokenId.DoubleColon;
                            break;
                    }

                    // The switch has no case for digits, so tokenId is still Unknown here, and it
                    // stays Unknown if TryParseNumber rejects the text.
                    if (c >= '0' && c <= '9')
                        TryParseNumber(reader, c, out tokenId);
                }

                if (tokenId != TokenId.Unknown)
                    return new MergableLexerResult(MatchType.ExactMatch, new LexicalStateTokenData(lexicalState, tokenId));

                // Unknown
                reader.ReadReverse();
                // NoMatch follows a one-character step back, which returns the reader to where it
                // was before this call for a single unknown character.
                return MergableLexerResult.NoMatch;
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting next token");
                throw;
            }
        }

        [DebuggerNonUserCode, DebuggerStepThrough]
        protected virtual int ParseIdentifier(ITextBufferReader reader, char firstCharacter, char previousCharacter)
        {
            // Read until we hit an invalid character
            var start = reader.Offset - 1;
            // start is one before Offset because GetNextToken already read the first character.
            // The loop takes letters, digits and underscores, and puts the first other character
            // back so it begins the next token.
            while (!reader.IsAtEnd)
            {
                char c = reader.Read();
                if (!char.IsLetterOrDigit(c) && (c != '_'))
                {
                    reader.ReadReverse();
                    break;
                }
            }

            // Check if it's a keyword
            if (char.IsLetter(firstCharacter))
            {
                // Get identifier
                string identifier = reader.GetSubstring(start, (reader.Offset - start));
                // caseSensitive is set true in the constructor, so lookup matches exact case:
                // "Views" is a keyword, "views" an identifier.
                if (!caseSensitive)
                    identifier = identifier.ToLowerInvariant();

                // A word right after '.' or ':' is never a keyword, so in "x.Contains" the name
                // lexes as Identifier; words starting with '_' skip the lookup entirely.
                if ((previousCharacter != '.') && (previousCharacter != ':'))
                {
                    int tokenId;
                    if (this.tokenKeywords.TryGetValue(identifier, out tokenId))
                        return tokenId;
                }
            }
            return TokenId.Identifier;
        }

        [DebuggerNonUserCode, DebuggerStepThrough]
        protected virtual int ParseLiteralString(ITextBufferReader reader, char firstCharacter)
        {
            // Read until we hit the closing quote

            char lastChar = ' ';
            while (!reader.IsAtEnd)
            {
                char chr = reader.Read();
                // The scan stops at the first quote not directly after a backslash. lastChar
                // starts as a space, so "" closes at once, and in "a\"b" the escaped quote is
                // passed over.
                if ((lastChar != '\\') && (chr == '"'))
                    return TokenId.LiteralString;
                lastChar = chr;
            }

            // Reaching the end without a closing quote yields Unknown, which GetNextToken turns
            // into NoMatch.
            return TokenId.Unknown;
        }

        [DebuggerNonUserCode, DebuggerStepThrough]
        protected bool TryParseNumber(ITextBufferReader reader, char firstCharacter, out int tokenId)
        {
            // Read until we hit an invalid character
            bool isFollowedByPeriod = (firstCharacter == '.');

            char peekChar = reader.Peek();
            // isFollowedByPeriod means the last consumed character was a period; periodCount
            // starts at one when the number began with '.'.
            int periodCount = isFollowedByPeriod ? 1 : 0;
            // After a leading period only digits are accepted; otherwise periods are consumed and
            // counted so the check below can reject them.
            while (char.IsNumber(peekChar) || ((peekChar == '.') && (firstCharacter != '.')))
            {
                if (peekChar == '.')
                    periodCount++;

                isFollowedByPeriod = (reader.Read() == '.');
                peekChar = reader.Peek();
            }

            // Success needs at most one period and no trailing period. "12.5" passes, "1.2.3"
            // fails with periodCount 2, and "3." fails on its final period. Characters read before
            // a failure stay consumed.
            if ((periodCount <= 1) && (!isFollowedByPeriod))
            {
                tokenId = TokenId.LiteralNumber;
                return true;
            }

            tokenId = TokenId.Unknown;
            return false;
        }


        [DebuggerNonUserCode, DebuggerStepThrough]
        private Lexer()
        {
            tokenKeywords = new Dictionary<string, int>();
            this.caseSensitive = true;

            this.LexicalStateIdProviderCore = new LexicalStateId();
            this.TokenIdProviderCore = new TokenId();

            // Token ids from 27 to 32 and from 60 to 63 become keywords named after their key with
            // only the first letter capitalized; a key "ABC" would be stored as "Abc".
            for (int tokenIndex = TokenIdProviderCore.MinId; tokenIndex <= TokenIdProviderCore.MaxId; tokenIndex++)
            {
                if (((tokenIndex >= 27) && (tokenIndex <= 32)) ||
                    ((tokenIndex >= 60) && (tokenIndex <= 63)))
                {
                    var keyword = this.TokenIdProviderCore.GetKey(tokenIndex).ToLowerInvariant();
                    keyword = keyword.Substring(0, 1).ToUpperInvariant() + keyword.Substring(1).ToLowerInvariant();
                    tokenKeywords.Add(keyword, tokenIndex);
                }
            }

            // Dictionary.Add throws on a duplicate key, so none of these names may equal a keyword
            // produced by the loop above, or construction fails.
            tokenKeywords.Add("IsEqualTo", TokenId.IsEqualTo);
            tokenKeywords.Add("IsEqualToOptional", TokenId.IsEqualToOptional);
            tokenKeywords.Add("IsNotEqualTo", TokenId.IsNotEqualTo);
            tokenKeywords.Add("IsNotEqualToOptional", TokenId.IsNotEqualToOptional);
            tokenKeywords.Add("IsGreaterThan", TokenId.IsGreaterThan);
            tokenKeywords.Add("IsGreaterThanOptional", TokenId.IsGreaterThanOptional);
            tokenKeywords.Add("IsLessThan", TokenId.IsLessThan);
            tokenKeywords.Add("IsLessThanOptional", TokenId.IsLessThanOptional);
            tokenKeywords.Add("IsGreaterThanOrEqualTo", TokenId.IsGreaterThanOrEqualTo);
            tokenKeywords.Add("IsGreaterThanOrEqualToOptional", TokenId.IsGreaterThanOrEqualToOptional);
            tokenKeywords.Add("IsLessThanOrEqualTo", TokenId.IsLessThanOrEqualTo);
            tokenKeywords.Add("IsLessThanOrEqualToOptional", TokenId.IsLessThanOrEqualToOptional);
            tokenKeywords.Add("StartsWith", TokenId.StartsWith);
            tokenKeywords.Add("StartsWithOptional", TokenId.StartsWithOptional);
            tokenKeywords.Add("EndsWith", TokenId.EndsWith);
            tokenKeywords.Add("EndsWithOptional", TokenId.EndsWithOptional);
            tokenKeywords.Add("Contains", TokenId.Contains);
            tokenKeywords.Add("ContainsOptional", TokenId.ContainsOptional);

            tokenKeywords.Add("Date", TokenId.Date);
            tokenKeywords.Add("Decimal", TokenId.Decimal);
            tokenKeywords.Add("Text", TokenId.Text);
            tokenKeywords.Add("List", TokenId.List);

            tokenKeywords.Add("Views", TokenId.Views);
            tokenKeywords.Add("TranslationKeys", TokenId.TranslationKeys);
            tokenKeywords.Add("Resources", TokenId.Resources);
            tokenKeywords.Add("ValidationResult", TokenId.ValidationResult);

            // The single state uses id 1, the same value as LexicalStateId.DEFAULT, and is set as
            // the lexer's default state below.
            var defaultState = new ProgrammaticLexicalState(1, "Default");
            var lexicalStates = new LexicalStateCollection(this);
            lexicalStates.Add(defaultState);
            this.lexicalStates = lexicalStates;

            this.DefaultLexicalStateCore = defaultState;
        }

        private static Lexer lexer;
        private readonly bool caseSensitive;
        /// <summary>
        /// Maps keyword text to token id; filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, int> tokenKeywords;
        private readonly LexicalStateCollection lexicalStates;
    }
}
