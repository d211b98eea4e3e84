using System;
using System.Globalization;
using Irony.Parsing;
using static System.Activator;
using static System.Globalization.UnicodeCategory;
using static Irony.Parsing.LanguageFlags;
using static Irony.Parsing.TermFlags;

namespace VelroLor.Grammar.Common.Grammar
{
    /// <summary>
    /// Represents a base grammar for a language
    /// </summary>
    /// <typeparam name="TNonTerminal">The concrete non-terminal type</typeparam>
    /// <typeparam name="TTerminal">The concrete terminal type</typeparam>
    public abstract class GrammarBase<TNonTerminal, TTerminal> : Irony.Parsing.Grammar where TNonTerminal : NonTerminalBase, new() where TTerminal : TerminalBase, new()
    {
        /// <summary>
        /// Holds the non-terminals defined in <see cref="GrammarBase{TNonTerminal, TTerminal}"/>
        /// </summary>
        public TNonTerminal NonTerminal { get; set; }

        /// <summary>
        /// Holds the terminals defined in <see cref="GrammarBase{TNonTerminal, TTerminal}"/>
        /// </summary>
        public TTerminal Terminal { get; set; }

        /// <summary>
        /// Initializes the grammar
        /// </summary>
        protected GrammarBase()
        {
            // Create parts
            Terminal = CreateInstance<TTerminal>();
            // ToTerm is handed to the terminals before Initialize runs, because Initialize calls
            // it to build Dot; swapping these two lines would invoke a null delegate.
            Terminal.ToTerm = ToTerm;
            Terminal.Initialize();

            // The non-terminals are created after the terminals but before any rule is set, since
            // every Rule assignment below reads both objects.
            NonTerminal = CreateInstance<TNonTerminal>();

            // Delimiters
            Delimiters = "{}[](),:;+-*/%&|^!~<>=";

            // Punctuation
            MarkPunctuation(";", ",", "(", ")", "{", "}", "[", "]", ":", ".", "=", "<", ">");

            // Flags
            LanguageFlags = CreateAst;

            // Common
            NonTerminal.QualifiedName.Rule = Terminal.Identifier + NonTerminal.QualifiedNameSegments;
            // A star rule with no delimiter lets a qualified name have zero or more ".identifier"
            // tails, so "A" and "A.B.C" both match.
            NonTerminal.QualifiedNameSegments.Rule = MakeStarRule(NonTerminal.QualifiedNameSegments, null, NonTerminal.QualifiedNameSegment);
            NonTerminal.QualifiedNameSegment.Rule = Terminal.Dot + Terminal.Identifier;
            // The words true, false, nothing and Empty become key terms here and are matched
            // before the identifier terminal.
            NonTerminal.Literal.Rule = Terminal.Number | Terminal.StringLiteral | Terminal.CharLiteral | "true" | "false" | "nothing" | "Empty";
            // NoAstNode leaves literals out of the AST, so the literal's child token is what
            // appears in the tree instead.
            NonTerminal.Literal.Flags = NoAstNode;
        }

        /// <summary>
        /// Fixes the problem with parsing list of types like "Contract<is IContract>"
        /// </summary>
        /// <param name="context">The parsing context at the time the event occured</param>
        public override void OnScannerSelectTerminal(ParsingContext context)
        {
            // Only while the parser is previewing is '>' forced to its own key term; this keeps
            // ">>" in "Contract<is IContract>>" from being scanned as one token.
            if (context.Source.PreviewChar == '>' && context.Status == ParserStatus.Previewing)
            {
                context.CurrentTerminals.Clear();
                context.CurrentTerminals.Add(ToTerm(">"));
            }

            // The base handler still runs after the candidate list has been narrowed, so any other
            // logic in it is kept.
            base.OnScannerSelectTerminal(context);
        }

        /// <summary>
        /// Method taken from Irony grammar and modified to handle spaces properly.
        /// </summary>
        public override void SkipWhitespace(ISourceStream source)
        {
            // Skips whitespace and stops at the first character that is neither in the list below
            // nor a Unicode space separator; reaching EOF also ends the loop.
            while (!source.EOF())
            {
                switch (source.PreviewChar)
                {
                    case '\t': // 9    0x09
                    case '\n': // 10   0x0A
                    case '\v': // 11   0x0B
                    case ' ':  // 32   0x20
                    // The no-break space would also pass the category test in the default branch,
                    // so listing it here only saves that lookup.
                    case '\u00A0': // 160  0x00A0 
                    case '\u2028': // 8232 0x2028
                    case '\u2029': // 8233 0x2029
                    // The subscript five character is skipped as whitespace here even though its
                    // Unicode category is not a space separator.
                    case '₅':      // 8325 0x2085
                        source.PreviewPosition++;
                        break;
                    default:
                        {
                            char ch = source.PreviewChar;
                            // Any other space separator, such as an en space, is also skipped, so
                            // the explicit cases above do not need to list them all.
                            if (char.GetUnicodeCategory(ch) != SpaceSeparator)
                            {
                                return;
                            }

                            source.PreviewPosition++;
                        }

                        break;
                }
            }
        }
    }
}
