using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ActiproSoftware.Text.Lexing.Implementation;
using Renravel.Common;

namespace MiriRa.Expression
{

    /// <summary>
    /// Defines all of the token ID's and functionality for the Renravel expression token provider
    /// for Actipro's parsing and lexical analysis framework.
    /// </summary>
    public class TokenId : TokenIdProviderBase
    {
        #region Constants

        // Whitespace and parentheses
        public const int WHITESPACE = 1;
        /// <summary>
        /// These values must stay contiguous from MinId to MaxId, because ContainsId accepts any
        /// value in that range.
        /// </summary>
        public const int OPEN_PARENTHESIS = 2;
        public const int CLOSE_PARENTHESIS = 3;
        public const int OPEN_CURLY_BRACE = 4;
        public const int CLOSE_CURLY_BRACE = 5;
        
        // Common keywords - *WARNING* - Make sure case statements in the LLParserBase& TokenReader are updated with additional tokens
        public const int FUNCTION = 6;
        public const int RETURN = 7;
        public const int VARIABLE = 8;

        // General
        public const int IDENTIFIER = 9;

        // Operators
        public const int EQUALITY = 10;
        public const int INEQUALITY = 11;
        public const int ASSIGNMENT = 12;
        public const int ADDITION = 13;
        public const int SUBTRACTION = 14;
        public const int MULTIPLICATION = 15;
        public const int DIVISION = 16;

        // Tokens
        public const int COMMA = 17;
        public const int SEMI_COLON = 18;
        public const int NUMBER = 19;

        // Comments
        public const int SINGLE_LINE_COMMENT_TEXT = 20;
        public const int SINGLE_LINE_COMMENT_START_DELIMITER = 21;
        public const int SINGLE_LINE_COMMENT_END_DELIMITER = 22;
        public const int MULTI_LINE_COMMENT_TEXT = 23;
        public const int MULTI_LINE_COMMENT_START_DELIMITER = 24;
        public const int MULTI_LINE_COMMENT_END_DELIMITER = 25;
        public const int MULTI_LINE_COMMENT_LINE_TERMINATOR = 26;

        // Timespan keywords
        public const int DAY = 27;
        public const int DAYS = 28;
        public const int MONTH = 29;
        public const int MONTHS = 30;
        public const int YEAR = 31;
        public const int YEARS = 32;
        public const int GREATER_THAN = 33;
        public const int GREATER_THAN_OR_EQUAL_TO = 34;
        public const int LESS_THAN = 35;
        public const int LESS_THAN_OR_EQUAL_TO = 36;
        public const int STARTS_WITH = 37;
        public const int ENDS_WITH = 38;
        public const int CONTAINS = 39;
        public const int LITERAL_STRING = 40;
        public const int DOT = 41;
        public const int COLON = 42;
        public const int DATE_KEYWORD = 43;
        public const int DECIMAL_KEYWORD = 44;
        public const int TEXT_KEYWORD = 45;
        public const int LIST_KEYWORD = 46;
        public const int VIEWS_KEYWORD = 47;
        public const int TRANSLATION_KEYS_KEYWORD = 48;
        public const int RESOURCES_KEYWORD = 49;
        public const int VALIDATION_RESULT_KEYWORD = 50;
        public const int OPTIONAL_EQUALITY = 51;
        public const int OPTIONAL_INEQUALITY = 52;
        public const int OPTIONAL_GREATER_THAN = 53;
        public const int OPTIONAL_GREATER_THAN_OR_EQUAL_TO = 54;
        public const int OPTIONAL_LESS_THAN = 55;
        public const int OPTIONAL_LESS_THAN_OR_EQUAL_TO = 56;
        public const int OPTIONAL_CONTAINS = 57;
        public const int OPTIONAL_STARTS_WITH = 58;
        public const int OPTIONAL_ENDS_WITH = 59;
        public const int HOURS = 60;
        public const int MINUTES = 61;
        public const int SECONDS = 62;
        public const int MILLISECONDS = 63;

        // The lexer's names for the ids above. They are internal so the reflection over the public
        // constants (GetKey, GetDescription) sees each id once; Unknown (0) is no valid id.
        internal const int Unknown = 0;
        internal const int Whitespace = WHITESPACE;
        internal const int ParenthesisOpen = OPEN_PARENTHESIS;
        internal const int ParenthesisClose = CLOSE_PARENTHESIS;
        internal const int Identifier = IDENTIFIER;
        internal const int Add = ADDITION;
        internal const int Subtract = SUBTRACTION;
        internal const int Multiply = MULTIPLICATION;
        internal const int Divide = DIVISION;
        internal const int Comma = COMMA;
        internal const int LiteralNumber = NUMBER;
        internal const int LiteralString = LITERAL_STRING;
        internal const int Period = DOT;
        internal const int DoubleColon = COLON;
        internal const int IsEqualTo = EQUALITY;
        internal const int IsEqualToOptional = OPTIONAL_EQUALITY;
        internal const int IsNotEqualTo = INEQUALITY;
        internal const int IsNotEqualToOptional = OPTIONAL_INEQUALITY;
        internal const int IsGreaterThan = GREATER_THAN;
        internal const int IsGreaterThanOptional = OPTIONAL_GREATER_THAN;
        internal const int IsGreaterThanOrEqualTo = GREATER_THAN_OR_EQUAL_TO;
        internal const int IsGreaterThanOrEqualToOptional = OPTIONAL_GREATER_THAN_OR_EQUAL_TO;
        internal const int IsLessThan = LESS_THAN;
        internal const int IsLessThanOptional = OPTIONAL_LESS_THAN;
        internal const int IsLessThanOrEqualTo = LESS_THAN_OR_EQUAL_TO;
        internal const int IsLessThanOrEqualToOptional = OPTIONAL_LESS_THAN_OR_EQUAL_TO;
        internal const int StartsWith = STARTS_WITH;
        internal const int StartsWithOptional = OPTIONAL_STARTS_WITH;
        internal const int EndsWith = ENDS_WITH;
        internal const int EndsWithOptional = OPTIONAL_ENDS_WITH;
        internal const int Contains = CONTAINS;
        internal const int ContainsOptional = OPTIONAL_CONTAINS;
        internal const int Date = DATE_KEYWORD;
        internal const int Decimal = DECIMAL_KEYWORD;
        internal const int Text = TEXT_KEYWORD;
        internal const int List = LIST_KEYWORD;
        internal const int Views = VIEWS_KEYWORD;
        internal const int TranslationKeys = TRANSLATION_KEYS_KEYWORD;
        internal const int Resources = RESOURCES_KEYWORD;
        internal const int ValidationResult = VALIDATION_RESULT_KEYWORD;

        #endregion

        #region Properties

        /// <summary>
        /// Specifies the maximum token identifier for this provider.
        /// </summary>
        public override int MaxId
        {
            // This must be the largest constant. Adding a token above MILLISECONDS without
            // changing this makes ContainsId reject it.
            get { return MILLISECONDS; }
        }

        /// <summary>
        /// Specifies the minimum token identifier for this provider.
        /// </summary>
        public override int MinId
        {
            // This matches WHITESPACE, the smallest constant; 0 is not a valid id.
            get { return 1; }
        }

        /// <summary>
        /// A dictionary of all token names keyed by token identifier.
        /// </summary>
        private static Dictionary<int, string> s_enumValues = new Dictionary<int, string>();

        #endregion

        #region Functions

        /// <summary>
        /// Determines whether or not the specified token identifier is a valid and recognized identifier for this provider.
        /// </summary>
        /// <param name="id">The token identifier to check.</param>
        /// <returns>True if the token identifier is valid and supported; otherwise false.</returns>
        public override bool ContainsId(int id)
        {
            try
            {
                // This is a range test only. Any id inside the range counts as valid even if no
                // constant has that value.
                return ((id >= this.MinId) && (id <= this.MaxId));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining whether ID [{0}] is valid", id);
                throw;
            }
        }

        /// <summary>
        /// Gets a description of the specified token identifier.
        /// </summary>
        /// <param name="id">The token identifier to describe.</param>
        /// <returns>The description of the specified token identifier; or null if there is no description.</returns>
        public override string GetDescription(int id)
        {
            try
            {
                // Reflection runs on every call with no caching. The first public static field
                // whose boxed value equals id wins.
                foreach (System.Reflection.FieldInfo fieldInfo in typeof(TokenId).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                {
                    // The field value is boxed as int, so Equals matches only int constants with
                    // the same value.
                    if (id.Equals(fieldInfo.GetValue(null)) == true)
                    {
                        // Found it
                        object[] descriptionAttribute = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // Falls back to the field name when there is no DescriptionAttribute. None
                        // of the shown constants carry one, so the name is returned.
                        if (descriptionAttribute.Length >= 1)
                            return ((DescriptionAttribute)descriptionAttribute[0]).Description;
                        else
                            return fieldInfo.Name;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting description for ID [{0}]", id);
                throw;
            }
        }

        /// <summary>
        /// Gets a key (keyword) of the specified token identifier.
        /// </summary>
        /// <param name="id">The token identifier to get the key for.</param>
        /// <returns>The key (keyword) of the specified token identifier; or null if no key exists.</returns>
        public override string GetKey(int id)
        {
            try
            {
                // The outer check avoids taking the lock once the dictionary is filled. The inner
                // check stops a second thread from building it again.
                if (s_enumValues.Count == 0)
                    lock (s_enumValues)
                        if (s_enumValues.Count == 0)
                        {
                            s_enumValues = typeof(TokenId).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetField).ToDictionary(fieldInfo => (int)fieldInfo.GetValue(null), fieldInfo => fieldInfo.Name);
                        }

                string key;
                // An unknown id leaves key null, so null is returned rather than an exception
                // thrown.
                s_enumValues.TryGetValue(id, out key);
                return key;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting key for ID [{0}]", id);
                throw;
            }
        }

        #endregion
    }
}
