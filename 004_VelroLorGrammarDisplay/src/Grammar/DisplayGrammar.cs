/*
 * Defines the Irony grammar of a display file: the keyword Display, a qualified name, a body and
 * EndDisplay. The body is a list of variable assignments, a Styles block and a Scripts block, each
 * holding zero or more Style or Script blocks of assignments. The type parameters supply the
 * nonterminal and terminal sets, and their node types shape the tree that is built.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.Display.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Grammar
{
    [Language("VelroLor.Grammar.Display", "1.0", "VelroLor Display Grammar")]
    public class DisplayGrammar<TNonTerminal,TTerminal> : GrammarBase<TNonTerminal,TTerminal>
        where TNonTerminal : DisplayNonTerminal, new()
        where TTerminal : DisplayTerminal, new()
    {
        public DisplayGrammar()
        {
            MarkReservedWords();
            MarkTransient();

            // For example, Display My.Page DefaultTheme = "dark" Styles { Style { Name = "a" } }
            // Scripts { } EndDisplay fits this rule; the Styles and Scripts blocks must appear
            // even when they are empty.
            NonTerminal.DisplayDefinition.Rule =
                    Terminal.DisplayTerm +
                    NonTerminal.QualifiedName +
                    NonTerminal.DisplayBody +
                    Terminal.EndDisplayTerm;

            NonTerminal.DisplayBody.Rule =
                NonTerminal.VariableAssignments +
                NonTerminal.StylesBlock +
                NonTerminal.ScriptsBlock;

            NonTerminal.StylesBlock.Rule =
                Terminal.StylesTerm + Terminal.OpenBracketTerm +
                    NonTerminal.StylesBody +
                Terminal.CloseBracketTerm;

            // MakeStarRule with a null delimiter allows zero or more Style blocks with nothing
            // between them.
            NonTerminal.StylesBody.Rule = MakeStarRule(NonTerminal.StylesBody, null, NonTerminal.StyleBlock);

            NonTerminal.StyleBlock.Rule =
                Terminal.StyleTerm + Terminal.OpenBracketTerm +
                    NonTerminal.VariableAssignments +
                Terminal.CloseBracketTerm;

            NonTerminal.ScriptsBlock.Rule =
                Terminal.ScriptsTerm + Terminal.OpenBracketTerm +
                    NonTerminal.ScriptsBody +
                Terminal.CloseBracketTerm;

            NonTerminal.ScriptsBody.Rule = MakeStarRule(NonTerminal.ScriptsBody, null, NonTerminal.ScriptBlock);

            NonTerminal.ScriptBlock.Rule =
                Terminal.ScriptTerm + Terminal.OpenBracketTerm +
                    NonTerminal.VariableAssignments +
                Terminal.CloseBracketTerm;

            // Zero assignments are allowed, so a body, Style or Script block may hold none.
            NonTerminal.VariableAssignments.Rule = MakeStarRule(NonTerminal.VariableAssignments, null, NonTerminal.VariableAssignment);
            NonTerminal.VariableAssignment.Rule = Terminal.Identifier + Terminal.EqualTerm + Terminal.StringLiteral;

            // The grammar starts parsing from DisplayDefinition, so every input must be one whole
            // display definition.
            Root = NonTerminal.DisplayDefinition;
        }

        private void MarkReservedWords()
        {
        }

        private void MarkTransient()
        {
            
        }
    }
}
