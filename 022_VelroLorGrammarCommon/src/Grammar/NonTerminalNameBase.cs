namespace VelroLor.Grammar.Common.Grammar
{
    /// <summary>
    /// Holds the non-terminal definition names for the grammar
    /// </summary>
    public abstract class NonTerminalNameBase
    {
        /// <summary>
        /// Holds the name of the <see cref="NonTerminalBase.Literal"/> non-terminal
        /// </summary>
        public const string Literal = "literal";

        /// <summary>
        /// Holds the name of the <see cref="NonTerminalBase.QualifiedName"/> non-terminal
        /// </summary>
        public const string QualifiedName = "qualified_name";

        /// <summary>
        /// Holds the name of the <see cref="NonTerminalBase.QualifiedNameSegment"/> non-terminal
        /// </summary>
        public const string QualifiedNameSegment = "qualified_name_segment";

        /// <summary>
        /// Holds the name of the <see cref="NonTerminalBase.QualifiedNameSegments"/> non-terminal
        /// </summary>
        public const string QualifiedNameSegments = "qualified_name_segments";
    }
}
