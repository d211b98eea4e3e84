/*
 * Holds the fixed keywords and markers of the entity grammar as compile-time constants.
 */
namespace VelroLor.Grammar.Entity.Grammar
{
    public static class TerminalKeyWord
    {
        public const string Default = "Default";
        public const string ToProcess = "ToProcess";
        public const string FromProcess = "FromProcess";
        public const string DataValue = "DataValue";
        public const string EndDataValue = "EndDataValue";
        public const string Equals = "=";

        /// <summary>
        /// The colon and the line-comment prefix are part of the text to match.
        /// </summary>
        public const string EntityDescription = "// EntityDescription:";
    }
}
