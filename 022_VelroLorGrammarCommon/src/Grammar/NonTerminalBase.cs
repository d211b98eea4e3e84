using Irony.Parsing;

namespace VelroLor.Grammar.Common.Grammar
{
    /// <summary>
    /// Holds the non-terminal definitions for the grammar
    /// </summary>
    public abstract class NonTerminalBase
    {
        #region Common

        /// <summary>
        /// Holds the non-terminal <see cref="NonTerminalNameBase.Literal"/>
        /// </summary>
        public NonTerminal Literal { get; set; }

        /// <summary>
        /// Holds the non-terminal <see cref="NonTerminalNameBase.QualifiedName"/>
        /// </summary>
        public NonTerminal QualifiedName { get; set; }

        /// <summary>
        /// Holds the non-terminal <see cref="NonTerminalNameBase.QualifiedNameSegments"/>
        /// </summary>
        public NonTerminal QualifiedNameSegments { get; set; }

        /// <summary>
        /// Holds the non-terminal <see cref="NonTerminalNameBase.QualifiedNameSegment"/>
        /// </summary>
        public NonTerminal QualifiedNameSegment { get; set; }

        #endregion

        /// <summary>
        /// Initializes the grammar exluding language specific instances
        /// </summary>
        protected NonTerminalBase()
        {
            // Common
            Literal = new NonTerminal(NonTerminalNameBase.Literal);
        }
    }
}
