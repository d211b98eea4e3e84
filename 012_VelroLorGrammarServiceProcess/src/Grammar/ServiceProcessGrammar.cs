/*
 * Defines an Irony grammar for six kinds of service process definition: SOAP, REST and gRPC, each
 * in a Renravel form and a plain form. The constructor first runs two private helpers. It then
 * assigns a Rule to each nonterminal, built from members of the base class's NonTerminal and
 * Terminal objects, and finally sets Root. Each definition is a declaration block, then an inputs
 * block, then an outputs block. The declaration block holds a qualified name, uses statements and
 * assignments. Plain REST definitions add a security block at the end. The type parameters must
 * derive from ServiceProcessNonTerminal and ServiceProcessTerminal and have parameterless
 * constructors.
 */
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Grammar
{
    /// <summary>
    /// Irony's LanguageAttribute attaches a language name, a version and a description to the
    /// grammar class as metadata.
    /// </summary>
    [Language("VelroLor.Grammar.ServiceProcess", "1.0", "VelroLor Service Process Grammar")]
    public class ServiceProcessGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal>
        where TNonTerminal : ServiceProcessNonTerminal, new()
        where TTerminal : ServiceProcessTerminal, new()
    {
        /// <summary>
        /// Every nonterminal reachable from ServiceProcessRoot needs a Rule before Irony builds
        /// parser data from this grammar, so the rules and Root are all set here in the
        /// constructor.
        /// </summary>
        public ServiceProcessGrammar()
        {
            MarkReservedWords();

            // This runs before the rules are assigned, which is harmless because Irony's transient
            // flag is read when the parser data is built, not when rules are written.
            MarkTransient();

            // Each alternative starts with its own opening keyword term, so the parser picks the
            // process kind from the first token. Renravel and plain variants share body shapes but
            // not keywords.
            NonTerminal.ServiceProcessRoot.Rule
                = NonTerminal.RenravelSoapServiceProcessDefinition | NonTerminal.SoapServiceProcessDefinition | NonTerminal.RenravelRestServiceProcessDefinition
                | NonTerminal.RestServiceProcessDefinition | NonTerminal.RenravelGrpcServiceProcessDefinition | NonTerminal.GrpcServiceProcessDefinition;

            // A sequence with +, so all three parts are required and must appear in this order; an
            // inputs block before the declaration block does not parse.
            NonTerminal.RenravelSoapServiceProcessDefinition.Rule = NonTerminal.RenravelSoapServiceProcessDeclaration
                + NonTerminal.RenravelSoapServiceProcessInputs + NonTerminal.RenravelSoapServiceProcessOutputs;

            NonTerminal.SoapServiceProcessDefinition.Rule = NonTerminal.SoapServiceProcessDeclaration
                + NonTerminal.SoapServiceProcessInputs + NonTerminal.SoapServiceProcessOutputs;

            // This has the same three-part shape as the SOAP rules, but its inputs come from the
            // five-block REST inputs rule.
            NonTerminal.RenravelRestServiceProcessDefinition.Rule = NonTerminal.RenravelRestServiceProcessDeclaration
                + NonTerminal.RenravelRestServiceProcessInputs + NonTerminal.RenravelRestServiceProcessOutputs;

            // Only plain REST processes end with a security block, and that block is required.
            // Renravel REST processes have no security block. Inside the security block, the API
            // key block must come before the basic block, and both must be present, though either
            // may hold no declarations.
            NonTerminal.RestServiceProcessDefinition.Rule = NonTerminal.RestServiceProcessDeclaration
                + NonTerminal.RestServiceProcessInputs + NonTerminal.RestServiceProcessOutputs + NonTerminal.RestSecurityParameters;

            // This follows the same declaration, inputs and outputs order, with gRPC-specific open
            // and close terms.
            NonTerminal.RenravelGrpcServiceProcessDefinition.Rule = NonTerminal.RenravelGrpcServiceProcessDeclaration
                + NonTerminal.RenravelGrpcServiceProcessInputs + NonTerminal.RenravelGrpcServiceProcessOutputs;

            // This differs from the Renravel gRPC rule only in which keyword terms its child
            // blocks use.
            NonTerminal.GrpcServiceProcessDefinition.Rule = NonTerminal.GrpcServiceProcessDeclaration
                + NonTerminal.GrpcServiceProcessInputs + NonTerminal.GrpcServiceProcessOutputs;

            //Declarations

            NonTerminal.RenravelSoapServiceProcessDeclaration.Rule = Terminal.RenravelSoapServiceProcessTerm 
                + NonTerminal.QualifiedName + NonTerminal.SoapServiceProcessBody + Terminal.EndRenravelSoapServiceProcessTerm;

            // Each kind has its own closing term, so a SOAP block closed with a REST or Renravel
            // end keyword is a syntax error rather than a silently accepted block.
            NonTerminal.SoapServiceProcessDeclaration.Rule = Terminal.SoapServiceProcessTerm 
                + NonTerminal.QualifiedName + NonTerminal.SoapServiceProcessBody + Terminal.EndSoapServiceProcessTerm;

            NonTerminal.RenravelRestServiceProcessDeclaration.Rule = Terminal.RenravelRestServiceProcessTerm
                + NonTerminal.QualifiedName + NonTerminal.RestServiceProcessBody + Terminal.EndRenravelRestServiceProcessTerm;

            NonTerminal.RestServiceProcessDeclaration.Rule = Terminal.RestServiceProcessTerm
                + NonTerminal.QualifiedName + NonTerminal.RestServiceProcessBody + Terminal.EndRestServiceProcessTerm;

            NonTerminal.RenravelGrpcServiceProcessDeclaration.Rule = Terminal.RenravelGrpcServiceProcessTerm
                + NonTerminal.QualifiedName + NonTerminal.GrpcServiceProcessBody + Terminal.EndRenravelGrpcServiceProcessTerm;

            NonTerminal.GrpcServiceProcessDeclaration.Rule = Terminal.GrpcServiceProcessTerm
                + NonTerminal.QualifiedName + NonTerminal.GrpcServiceProcessBody + Terminal.EndGrpcServiceProcessTerm;

            // The block is required, but its content is a star rule, so the open term followed
            // directly by the close term is a valid empty inputs block.
            NonTerminal.RenravelSoapServiceProcessInputs.Rule
                = Terminal.RenravelSoapServiceProcessInputsTerm + NonTerminal.VariableDeclarations + Terminal.EndRenravelSoapServiceProcessInputsTerm;

            NonTerminal.SoapServiceProcessInputs.Rule = Terminal.SoapServiceProcessInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndSoapServiceProcessInputsTerm;

            // REST inputs are five separate sub-blocks in the fixed order content, form, path,
            // query, header. Every sub-block must be present even when it holds no declarations,
            // and reordering them, for example putting path before form, fails to parse.
            NonTerminal.RenravelRestServiceProcessInputs.Rule
                = NonTerminal.RenravelRestServiceProcessContentInputs + NonTerminal.RenravelRestServiceProcessFormInputs 
                + NonTerminal.RenravelRestServiceProcessPathInputs + NonTerminal.RenravelRestServiceProcessQueryInputs 
                + NonTerminal.RenravelRestServiceProcessHeaderInputs;

            NonTerminal.RestServiceProcessInputs.Rule
                = NonTerminal.RestServiceProcessContentInputs + NonTerminal.RestServiceProcessFormInputs + NonTerminal.RestServiceProcessPathInputs
                + NonTerminal.RestServiceProcessQueryInputs + NonTerminal.RestServiceProcessHeaderInputs;

            // Each REST input sub-block repeats the same pattern: its own open term, zero or more
            // variable declarations, then its own close term.
            NonTerminal.RenravelRestServiceProcessContentInputs.Rule = Terminal.RenravelRestServiceProcessContentInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessContentInputsTerm;

            NonTerminal.RenravelRestServiceProcessFormInputs.Rule = Terminal.RenravelRestServiceProcessFormInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessFormInputsTerm;

            NonTerminal.RenravelRestServiceProcessPathInputs.Rule = Terminal.RenravelRestServiceProcessPathInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessPathInputsTerm;

            NonTerminal.RenravelRestServiceProcessQueryInputs.Rule = Terminal.RenravelRestServiceProcessQueryInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessQueryInputsTerm;

            NonTerminal.RenravelRestServiceProcessHeaderInputs.Rule = Terminal.RenravelRestServiceProcessHeaderInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessHeaderInputsTerm;

            // The plain REST sub-blocks mirror the Renravel ones but use separate keyword terms,
            // so the two families cannot be mixed inside one definition.
            NonTerminal.RestServiceProcessContentInputs.Rule = Terminal.RestServiceProcessContentInputsTerm 
                + NonTerminal.VariableDeclarations + Terminal.EndRestServiceProcessContentInputsTerm;

            NonTerminal.RestServiceProcessFormInputs.Rule = Terminal.RestServiceProcessFormInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRestServiceProcessFormInputsTerm;

            NonTerminal.RestServiceProcessPathInputs.Rule = Terminal.RestServiceProcessPathInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRestServiceProcessPathInputsTerm;

            NonTerminal.RestServiceProcessQueryInputs.Rule = Terminal.RestServiceProcessQueryInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRestServiceProcessQueryInputsTerm;

            NonTerminal.RestServiceProcessHeaderInputs.Rule = Terminal.RestServiceProcessHeaderInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRestServiceProcessHeaderInputsTerm;

            NonTerminal.RenravelGrpcServiceProcessInputs.Rule = Terminal.RenravelGrpcServiceProcessInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelGrpcServiceProcessInputsTerm;

            NonTerminal.GrpcServiceProcessInputs.Rule = Terminal.GrpcServiceProcessInputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndGrpcServiceProcessInputsTerm;

            // Outputs use the same open term, declarations and close term pattern as inputs,
            // placed after them.
            NonTerminal.RenravelSoapServiceProcessOutputs.Rule = Terminal.RenravelSoapServiceProcessOutputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelSoapServiceProcessOutputsTerm;

            NonTerminal.SoapServiceProcessOutputs.Rule = Terminal.SoapServiceProcessOutputsTerm + NonTerminal.VariableDeclarations
                + Terminal.EndSoapServiceProcessOutputsTerm;

            NonTerminal.RenravelRestServiceProcessOutputs.Rule = Terminal.RenravelRestServiceProcessOutputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelRestServiceProcessOutputsTerm;

            NonTerminal.RestServiceProcessOutputs.Rule = Terminal.RestServiceProcessOutputsTerm + NonTerminal.VariableDeclarations
                + Terminal.EndRestServiceProcessOutputsTerm;
            
            NonTerminal.RenravelGrpcServiceProcessOutputs.Rule = Terminal.RenravelGrpcServiceProcessOutputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndRenravelGrpcServiceProcessOutputsTerm;

            NonTerminal.GrpcServiceProcessOutputs.Rule = Terminal.GrpcServiceProcessOutputsTerm
                + NonTerminal.VariableDeclarations + Terminal.EndGrpcServiceProcessOutputsTerm;

            // The three body rules have identical shapes. All uses statements must come before the
            // first assignment, because the two lists are sequenced rather than interleaved.
            NonTerminal.SoapServiceProcessBody.Rule = NonTerminal.UsesStatements + NonTerminal.VariableAssignments;

            NonTerminal.RestServiceProcessBody.Rule = NonTerminal.UsesStatements + NonTerminal.VariableAssignments;

            NonTerminal.GrpcServiceProcessBody.Rule = NonTerminal.UsesStatements + NonTerminal.VariableAssignments;

            // A null delimiter means zero or more items with no separator, so three uses
            // statements simply follow one another, and an empty list is also accepted.
            NonTerminal.UsesStatements.Rule = MakeStarRule(NonTerminal.UsesStatements, null, NonTerminal.UsesStatement);

            // A uses statement is the uses keyword, one identifier, then a qualified name.
            NonTerminal.UsesStatement.Rule = Terminal.UsesTerm + Terminal.Identifier + NonTerminal.QualifiedName;

            NonTerminal.VariableAssignments.Rule = MakeStarRule(NonTerminal.VariableAssignments, null, NonTerminal.VariableAssignment);

            // Only a string literal is accepted on the right of the equals term. An identifier or
            // a number there is a syntax error.
            NonTerminal.VariableAssignment.Rule = Terminal.Identifier + Terminal.EqualTerm + Terminal.StringLiteral;

            NonTerminal.VariableDeclarations.Rule
                = MakeStarRule(NonTerminal.VariableDeclarations, null, NonTerminal.VariableDeclaration);

            // There are two alternatives, each of the form two items, the maps-to term, then two
            // items. In the first alternative all four items are identifiers. In the second, the
            // first and fourth items are generic lists. A declaration with a list on only one side
            // matches neither alternative.
            NonTerminal.VariableDeclaration.Rule 
                = Terminal.Identifier + Terminal.Identifier + Terminal.MapsToTerm + Terminal.Identifier + Terminal.Identifier
                | NonTerminal.GenericList + Terminal.Identifier + Terminal.MapsToTerm + NonTerminal.GenericList + Terminal.Identifier;

            // The element type is a single Identifier, so a nested list such as a list inside a
            // list does not parse.
            NonTerminal.GenericList.Rule
                = Terminal.ListTerm + Terminal.OpenAngleTerm + Terminal.Identifier + Terminal.CloseAngleTerm;

            //Rest Security Parameters

            NonTerminal.RestSecurityParameters.Rule
                = Terminal.RestSecurityTerm + NonTerminal.ApiKeySecurityParameters
                + NonTerminal.BasicSecurityParameters + Terminal.EndRestSecurityTerm;

            //Api Key Security

            NonTerminal.ApiKeySecurityParameters.Rule
                = Terminal.ApiKeySecurityTerm + NonTerminal.RestSecurityVariableDeclarations + Terminal.EndApiKeySecurityTerm;

            //Basic security

            NonTerminal.BasicSecurityParameters.Rule
                = Terminal.BasicSecurityTerm + NonTerminal.RestSecurityVariableDeclarations + Terminal.EndBasicSecurityTerm;

            //Rest Security Variable Declarations

            NonTerminal.RestSecurityVariableDeclarations.Rule
                = MakeStarRule(NonTerminal.RestSecurityVariableDeclarations, null, NonTerminal.RestSecurityVariableDeclaration);

            // Both the API key block and the basic block use this same rule, so either declaration
            // form is accepted syntactically inside either block. A basic entry is the basic term
            // plus one identifier. An API key entry adds the in term and a location.
            NonTerminal.RestSecurityVariableDeclaration.Rule
                = Terminal.BasicTerm + Terminal.Identifier
                | Terminal.ApiKeyTerm + Terminal.Identifier + Terminal.InTerm + NonTerminal.ApiKeyParameterLocation;

            // Only these two terms are accepted, so any other location word after the in term is a
            // syntax error.
            NonTerminal.ApiKeyParameterLocation.Rule = Terminal.HeaderTerm | Terminal.QueryTerm;

            // Root is the start symbol, so a whole input must reduce to exactly one of the six
            // definition alternatives.
            this.Root = NonTerminal.ServiceProcessRoot;
        }

        private void MarkReservedWords()
        {
        }

        private void MarkTransient()
        {
            // Irony replaces a transient nonterminal's node with its single child, so a location
            // appears in the parse tree directly as the header or query token node. This works
            // because each alternative of ApiKeyParameterLocation is one terminal.
            MarkTransient(NonTerminal.Literal, NonTerminal.ApiKeyParameterLocation);
        }
    }
}
