/*
 * Defines an Irony grammar whose root accepts one data transfer declaration of four kinds: REST,
 * SOAP, gRPC or external reference. Each declaration opens with its own keyword, then a qualified
 * name, MapsTo and a second qualified name. An optional colon adds a third qualified name. A body
 * follows, closed by the matching end keyword. The body is zero or more lines. Each line is a uses
 * statement, one of three process maps, a variable or generic list declaration, or a string
 * assignment. Terminals and non-terminals come from the TTerminal and TNonTerminal type arguments
 * through the base class, so a derived pair of types can extend the vocabulary the rules are built
 * from.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.DataTransfer.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.DataTransfer.Grammar
{
    /// <summary>
    /// Represents the grammar for creating a data transfer definitions.
    /// </summary>
    /// <typeparam name="TNonTerminal">
    /// Concrete type for the non-terminals of the grammar.
    /// </typeparam>
    /// <typeparam name="TTerminal">
    /// Concrete type for the terminals of the grammar.
    /// </typeparam>
    [Language("VelroLor.Grammar.DataTransfer", "1.0", "VelroLor Data Transfer Grammar")]
    public class DataTransferGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal> where TNonTerminal : DataTransferNonTerminal, new() where TTerminal : DataTransferTerminal, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferGrammar{TNonTerminal, TTerminal}"/> class.
        /// </summary>
        public DataTransferGrammar()
        {
            // MarkReservedWords has an empty body, so this call reserves nothing. Anything added
            // there runs before any rule below is assigned.
            MarkReservedWords();
            // Resolves to the private parameterless MarkTransient, not to Irony's overload.
            // Flagging a term as transient only marks it, so it does not depend on the rules below
            // being assigned yet.
            MarkTransient();

            #region Non-Terminal Rules

            /* DataTransferDefinition */
            NonTerminal.DataTransferDefinition.Rule = NonTerminal.RestServiceDataTransferDeclaration |
                                          NonTerminal.SoapServiceDataTransferDeclaration |
                                          NonTerminal.ExternalProcessDataTransferDeclaration |
                                          NonTerminal.GrpcServiceDataTransferDeclaration;

            /* RestServiceDataTransferDeclaration */
            NonTerminal.RestServiceDataTransferDeclaration.Rule = Terminal.RestServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndRestServiceDataTransfer |
                                                      Terminal.RestServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Colon + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndRestServiceDataTransfer;

            /* SoapServiceDataTransferDeclaration */
            NonTerminal.SoapServiceDataTransferDeclaration.Rule = Terminal.SoapServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndSoapServiceDataTransfer |
                                                      Terminal.SoapServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Colon + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndSoapServiceDataTransfer;

            /* GrpcServiceDataTransferDeclaration */
            NonTerminal.GrpcServiceDataTransferDeclaration.Rule = Terminal.GrpcServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndGrpcServiceDataTransfer |
                                                      Terminal.GrpcServiceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Colon + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndGrpcServiceDataTransfer;

            /* ExternalProcessDataTransferDeclaration */
            NonTerminal.ExternalProcessDataTransferDeclaration.Rule = Terminal.ExternalReferenceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndExternalReferenceDataTransfer |
                                                          Terminal.ExternalReferenceDataTransfer + NonTerminal.QualifiedName + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Colon + NonTerminal.QualifiedName + NonTerminal.DataTransferBody + Terminal.EndExternalReferenceDataTransfer;

            /* DataTransferBody */
            NonTerminal.DataTransferBody.Rule = MakeStarRule(NonTerminal.DataTransferBody, null, NonTerminal.DataTransferBodyLine);

            /* DataTransferBodyLine */
            NonTerminal.DataTransferBodyLine.Rule = NonTerminal.UsesStatement |
                                        NonTerminal.ProcessMap |
                                        NonTerminal.BaseProcessMap |
                                        NonTerminal.DerivedProcessMap |
                                        NonTerminal.VariableDeclaration |
                                        NonTerminal.GenericListDeclaration |
                                        NonTerminal.VariableAssignment;

            /* UsesStatement */
            NonTerminal.UsesStatement.Rule = Terminal.Uses + Terminal.Identifier + NonTerminal.QualifiedName;

            /* ProcessMap */
            NonTerminal.ProcessMap.Rule = Terminal.ProcessMap + Terminal.Identifier + Terminal.To + NonTerminal.QualifiedName + Terminal.RootProcess + NonTerminal.QualifiedName;

            /* BaseProcessMap */
            NonTerminal.BaseProcessMap.Rule = Terminal.BaseProcessMap + Terminal.Identifier + Terminal.To + NonTerminal.QualifiedName + Terminal.RootProcess + NonTerminal.QualifiedName;

            /* DerivedProcessMap */
            NonTerminal.DerivedProcessMap.Rule = Terminal.DerivedProcessMap + Terminal.Identifier + Terminal.From + NonTerminal.QualifiedName + Terminal.To + NonTerminal.QualifiedName + Terminal.RootProcess + NonTerminal.QualifiedName;

            /* VariableDeclaration */
            NonTerminal.VariableDeclaration.Rule = Terminal.Identifier + Terminal.Identifier + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Identifier |
                                       Terminal.Identifier + Terminal.Identifier + Terminal.MapsTo + NonTerminal.QualifiedName + Terminal.Identifier + Terminal.At + Terminal.Number;
            /* GenericListDeclaration */

            NonTerminal.GenericListDeclaration.Rule = NonTerminal.GenericListType + Terminal.Identifier + Terminal.MapsTo + NonTerminal.GenericListType + Terminal.Identifier |
                                          NonTerminal.GenericListType + Terminal.Identifier + Terminal.MapsTo + NonTerminal.GenericListType + Terminal.Identifier + Terminal.At + Terminal.Number;

            /* GenericListType */
            NonTerminal.GenericListType.Rule = Terminal.List + Terminal.OpenAngle + NonTerminal.QualifiedName + Terminal.CloseAngle;

            /* VariableAssignment */
            NonTerminal.VariableAssignment.Rule = Terminal.Identifier + Terminal.Equal + Terminal.StringLiteral;

            #endregion

            // Root is set after every rule is assigned, and parsing starts here, so an input must
            // hold exactly one declaration. Because DataTransferBody is a star rule with no
            // delimiter, an empty body is accepted. For example, RestServiceDataTransfer a MapsTo
            // b EndRestServiceDataTransfer matches the first REST alternative with zero body
            // lines, where a and b are qualified names. Adding : c before the body selects the
            // second alternative with a third qualified name. Each variable or list declaration
            // may end with At and a number, giving two alternatives per rule.
            Root = NonTerminal.DataTransferDefinition;
        }

        /// <summary>
        /// Marks specific non-terminals as transient to optimize the grammar tree.
        /// </summary>
        private void MarkTransient()
        {
            // Only DataTransferBodyLine is listed. Every one of its alternatives is a single
            // non-terminal, so Irony drops the transient node and keeps that child. The body
            // node's children are therefore the statement nodes themselves. This matches
            // DataTransferNonTerminal creating DataTransferBodyLine without a node type while
            // every other non-terminal gets one.
            MarkTransient(new NonTerminal[] { NonTerminal.DataTransferBodyLine });
        }

        /// <summary>
        /// Placeholder for marking terminals as reserved words; no words are reserved.
        /// </summary>
        private void MarkReservedWords()
        {
        }
    }
}
