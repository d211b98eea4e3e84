/*
 * Defines the Irony grammar for an external-process definition. The definition has a declaration
 * block, an inputs block and an outputs block. The declaration block holds a qualified name, zero
 * or more Uses statements and name = "string" assignments. The inputs and outputs blocks each list
 * declarations of the form type name MapsTo type name. Rule objects come from the NonTerminal and
 * Terminal sets reached through GrammarBase, and each nonterminal is bound to an AST node class,
 * so a parse builds an ExternalProcessDefinitionNode tree; the constructor reserves keywords,
 * assigns every rule, then sets Root.
 */
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Grammar
{
    /// <summary>
    /// Irony's Language attribute records the grammar's name, version and description.
    /// </summary>
    [Language("VelroLor.Grammar.ExternalProcess", "1.0", "VelroLor External Process Grammar")]
    public class ExternalProcessGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal> where TNonTerminal : ExternalProcessNonTerminal, new() where TTerminal : ExternalProcessTerminal, new()
    {
        public ExternalProcessGrammar()
        {
            // Runs before any rule is assigned and registers the keyword texts as reserved words.
            MarkReservedWords();
            MarkTransient();

            // The top-level order is fixed as declaration, inputs block, outputs block, and
            // ExternalProcessDefinitionNode reads its children by these positions 0, 1 and 2.
            NonTerminal.ExternalProcessDefinition.Rule =
                NonTerminal.ExternalProcessDeclaration +
                NonTerminal.ExternalProcessInputsDeclaration +
                NonTerminal.ExternalProcessOutputsDeclaration;

            NonTerminal.ExternalProcessDeclaration.Rule = 
                Terminal.ExternalProcessTerm + 
                NonTerminal.QualifiedName + 
                NonTerminal.ExternalProcessDeclarationBody +  
                Terminal.EndExternalProcessTerm; 

            // All Uses statements must come before any assignment; the body node reads them as
            // children 0 and 1.
            NonTerminal.ExternalProcessDeclarationBody.Rule =
                NonTerminal.UsesStatements +
                NonTerminal.VariableAssignments;

            // A star rule with a null delimiter accepts zero or more assignments with no
            // separator, so a body with no assignments still parses.
            NonTerminal.VariableAssignments.Rule = MakeStarRule(NonTerminal.VariableAssignments, null, NonTerminal.VariableAssignment);

            // For example, ProcessName = "calc" is the assignment the body node looks up to fill
            // its ProcessName property.
            NonTerminal.VariableAssignment.Rule = 
                Terminal.Identifier +
                Terminal.EqualTerm +
                Terminal.StringLiteral;

            NonTerminal.ExternalProcessInputsDeclaration.Rule =
                Terminal.ExternalProcessInputsTerm +
                NonTerminal.VariableDeclarations +
                Terminal.EndExternalProcessInputsTerm;

            NonTerminal.ExternalProcessOutputsDeclaration.Rule =
                Terminal.ExternalProcessOutputsTerm +
                NonTerminal.VariableDeclarations +
                Terminal.EndExternalProcessOutputsTerm;

            // Shared by the inputs and outputs blocks, and zero declarations are allowed, so an
            // empty block between its keywords parses.
            NonTerminal.VariableDeclarations.Rule = MakeStarRule(NonTerminal.VariableDeclarations, null, NonTerminal.VariableDeclaration);

            // Five children in order: type, name, MapsTo, type, name. VariableDeclarationNode
            // reads indexes 0, 1, 3 and 4. For example, int a MapsTo string b declares a of type
            // int mapped to b of type string.
            NonTerminal.VariableDeclaration.Rule = NonTerminal.VariableType + Terminal.Identifier + Terminal.MapsToTerm + NonTerminal.VariableType + Terminal.Identifier;

            // A qualified name may start with an Identifier or with the Inputs keyword, followed
            // by the segments rule inherited from the common base.
            NonTerminal.QualifiedName.Rule = Terminal.Identifier + NonTerminal.QualifiedNameSegments | Terminal.InputsTerm + NonTerminal.QualifiedNameSegments;

            NonTerminal.VariableType.Rule = 
                Terminal.Identifier |
                NonTerminal.GenericList;

            // Only List followed by a single identifier in angle brackets is accepted, so a list
            // type has one type argument and cannot nest.
            NonTerminal.GenericList.Rule = Terminal.ListTerm + Terminal.OpenAngleTerm + Terminal.Identifier +
                                           Terminal.CloseAngleTerm;

            NonTerminal.UsesStatements.Rule = MakeStarRule(NonTerminal.UsesStatements, null, NonTerminal.UsesStatement);

            NonTerminal.UsesStatement.Rule = Terminal.UsesTerm + Terminal.Identifier + NonTerminal.QualifiedName;

            // Root is set after all rules, and parsing starts from the definition rule.
            Root = NonTerminal.ExternalProcessDefinition;
        }

        private void MarkReservedWords()
        {
            // Passes the Text of nine key terms to Irony's MarkReservedWords so they are
            // registered as reserved words.
            MarkReservedWords(Terminal.EndExternalProcessTerm.Text, Terminal.EndExternalProcessInputsTerm.Text,
                Terminal.EndExternalProcessOutputsTerm.Text, Terminal.ExternalProcessTerm.Text,
                Terminal.ExternalProcessInputsTerm.Text, Terminal.ExternalProcessOutputsTerm.Text,
                Terminal.InputsTerm.Text, Terminal.OutputsTerm.Text, Terminal.VarTem.Text);
        }

        private void MarkTransient()
        {}
    }
}
