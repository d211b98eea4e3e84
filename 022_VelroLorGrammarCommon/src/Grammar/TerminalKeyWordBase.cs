using Irony.Parsing;

namespace VelroLor.Grammar.Common.Grammar
{
    /// <summary>
    /// Holds the terminal keyword definitions for the grammar for KeyTerms
    /// </summary>
    public abstract class TerminalKeyWordBase
    {
        #region Common

        /// <summary>
        /// Holds the term <see cref="TerminalBase.Dot"/>
        /// </summary>
        public const string Dot = ".";

        #endregion
    }
}
