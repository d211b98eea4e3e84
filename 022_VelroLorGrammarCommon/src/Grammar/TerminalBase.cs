using System;
using Irony.Parsing;
using static Irony.Parsing.NumberOptions;
using static Irony.Parsing.TermFlags;

namespace VelroLor.Grammar.Common.Grammar
{
    /// <summary>
    /// Holds the terminal definitions for the grammar
    /// </summary>
    public abstract class TerminalBase
    {
        /// <summary>
        /// Delegate method to convert a string to a KeyTerm in order to get around static grammar definitions that again make the grammar stage global
        /// </summary>
        public delegate KeyTerm ToTermDelegate(string text);

        /// <summary>
        /// Holds the delegate to convert a string to a KeyTerm
        /// </summary>
        public ToTermDelegate ToTerm { get; set; }

        #region Common

        /// <summary>
        /// Holds the term <see cref="TerminalKeyWordBase.Dot"/>
        /// </summary>
        public KeyTerm Dot { get; set; }

        /// <summary>
        /// Holds the term which matches an identifier
        /// </summary>
        public IdentifierTerminal Identifier { get; set; }

        /// <summary>
        /// Holds the term which matches an identifier - disallows null
        /// </summary>
        public IdentifierTerminal IdentifierNotNull { get; set; }

        /// <summary>
        /// Holds the term which matches a string literal
        /// </summary>
        public StringLiteral StringLiteral { get; set; }

        /// <summary>
        /// Holds the term which matches a char literal
        /// </summary>
        public StringLiteral CharLiteral { get; set; }

        /// <summary>
        /// Holds the term which matches a number
        /// </summary>
        public NumberLiteral Number { get; set; }

        #endregion

        /// <summary>
        /// Initializes the terminals
        /// </summary>
        public virtual void Initialize()
        {
            // Common
            Dot = ToTerm(TerminalKeyWordBase.Dot);
            // Appending "?" to an identifier gives it type code DBNull, so "int?" scans as one
            // nullable identifier; IdentifierNotNull below does not accept it.
            Identifier = CreateCSharpIdentifier("identifier");
            Identifier.AddSuffix("?", TypeCode.DBNull);
            Identifier.Flags = NoAstNode;
            IdentifierNotNull = CreateCSharpIdentifier("Identifier");
            IdentifierNotNull.Flags = NoAstNode;
            StringLiteral = TerminalFactory.CreateCSharpString("StringLiteral");
            StringLiteral.Flags = NoAstNode;
            CharLiteral = TerminalFactory.CreateCSharpChar("CharLiteral");
            // The "M" suffix allows decimal literals such as 1.5M.
            Number = TerminalFactory.CreateCSharpNumber("Number");
            Number.AddSuffix("M");
            // Allowing a sign lets a negative number be scanned as one token, which works because
            // "-" is also in the grammar's delimiters.
            Number.Options |= AllowSign;
            Number.Flags = NoAstNode;
        }

        /// <summary>
        /// Method to create an IdentifierTerminal
        /// </summary>
        /// <param name="name">The name of the new term to create</param>
        /// <returns>An IdentifierTerminal</returns>
        public virtual IdentifierTerminal CreateCSharpIdentifier(string name) => TerminalFactory.CreateCSharpIdentifier(name);
    }
}
