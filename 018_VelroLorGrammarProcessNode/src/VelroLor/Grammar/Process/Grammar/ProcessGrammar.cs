/*
 * Defines the syntax of process definition source files as an Irony grammar. The constructor
 * builds each NonTerminal's Rule from sequences (+), alternatives (|), Empty for optional parts
 * and MakeStarRule for zero-or-more lists, then sets Root so that parsing starts at ProcessRoot. A
 * file parses as one of eleven process kinds. Each kind has a declaration block with uses
 * statements and a body of statements, followed by input and output declarations and optional
 * redo, reversal and endpoint sections. Shared rules such as VariableAssignment, InitializerValue,
 * ParameterValue and BooleanValue nest throughout, so changing one of them affects every rule that
 * uses it. RegisterOperators calls give the binary operators precedence levels that decide how an
 * unparenthesized chain of them groups.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Grammar
{
	[Language("VelroLor.Grammar.Process", "1.0", "VelroLor Process Grammar")]
	public partial class ProcessGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal>
        where TNonTerminal : ProcessNonTerminal, new()
        where TTerminal : ProcessTerminal, new()
	{
		/// <summary>
		/// The NonTerminal and Terminal objects used throughout are not created here. This
		/// constructor only assigns their Rule, Flags and operator precedence, and anything the
		/// base constructor sets is already in place before the first line below runs. Rule
		/// expressions hold references to NonTerminal objects rather than copies of their rules, so
		/// most assignments could come in any order. The two assignments that read their own
		/// current Rule, for QualifiedName and QualifiedNameSegment, are the exception: they take
		/// the value held at that moment.
		/// </summary>
		public ProcessGrammar() : base()
		{
            // These are called with no arguments, so which terms they mark, if any, is decided
            // inside the called methods and not at this call site. They run before any Rule below
            // is assigned.
            MarkPunctuation();
            MarkReservedWords();
            MarkTransient();

            // Groups the literal terminals under one name, so that Irony's syntax error reports
            // can say a constant was expected instead of listing each terminal separately.
            AddTermsReportGroup("constant", Terminal.Number, Terminal.StringLiteral, Terminal.CharLiteral);
            // Uses the same group name as the line above, so the keywords true, false and nothing
            // are reported under the same "constant" label as number, string and char literals.
            AddTermsReportGroup("constant", "true", "false", "nothing");

            #region Process Definition

            // This is the start rule, assigned to Root at the end of the constructor, so a whole
            // source file must match exactly one of these eleven alternatives. Each alternative
            // begins with its own declaration rule, defined below. A new process kind needs an
            // alternative here as well as its own definition and declaration rules.
            NonTerminal.ProcessRoot.Rule
                = NonTerminal.ProcessDefinition
                | NonTerminal.DerivedProcessDefinition
                | NonTerminal.ViewProcessDefinition
                | NonTerminal.RestDataTransferProcessDefinition
                | NonTerminal.DerivedRestDataTransferProcessDefinition
                | NonTerminal.SoapDataTransferProcessDefinition
                | NonTerminal.DerivedSoapDataTransferProcessDefinition
                | NonTerminal.ExternalDataTransferProcessDefinition
                | NonTerminal.DerivedExternalDataTransferProcessDefinition
                | NonTerminal.GrpcDataTransferProcessDefinition
                | NonTerminal.DerivedGrpcDataTransferProcessDefinition;

            // The order is fixed. The Process ... EndProcess block comes first, then ProcessInputs
            // and ProcessOutputs, then the optional redo, reversal, gRPC endpoint and REST
            // endpoint sections in that order. Neither ProcessInputs nor ProcessOutputs has an
            // Empty alternative, so both are required, and both sit after the EndProcess keyword
            // rather than inside it. The Rest, Soap, Grpc and External data transfer definitions
            // repeat this exact layout.
            NonTerminal.ProcessDefinition.Rule
                = NonTerminal.ProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.RedoProcessDefinition
                + NonTerminal.ReversalProcessDefinition
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            // The shape is the keyword, the process name, zero or more annotations, an optional
            // description comment, the body, and then the closing keyword. The keywords here are
            // written as string literals, which Irony turns into key terms. For example, "Process
            // Billing.Close" followed by uses statements and lines and then "EndProcess" matches
            // when there are no annotations or description.
            NonTerminal.ProcessDeclaration.Rule
                = "Process"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + "EndProcess";

            // Derived definitions have no RedoProcessDefinition or ReversalProcessDefinition slot.
            // A derived process therefore cannot carry redo or reversal sections, while inputs,
            // outputs and both optional endpoints stay the same as for a plain process.
            NonTerminal.DerivedProcessDefinition.Rule
                = NonTerminal.DerivedProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            // Two qualified names are separated by ':'. The first names this process and the
            // second follows the colon, as in "DerivedProcess Orders.Special : Orders.Standard ...
            // EndDerivedProcess". The annotation, description and body parts match the plain
            // Process declaration.
            NonTerminal.DerivedProcessDeclaration.Rule
                = "DerivedProcess"
                + NonTerminal.QualifiedName
                + ":"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + "EndDerivedProcess";

            #endregion

            #region View Process Definition

            // View processes follow the derived layout: no redo or reversal slots, only inputs,
            // outputs and the two optional endpoints.
            NonTerminal.ViewProcessDefinition.Rule
                = NonTerminal.ViewProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            // The Process and DerivedProcess declarations write their keywords as string literals,
            // but this declaration's opening and closing keywords come from Terminal members.
            // Their text is defined wherever those members are built.
            NonTerminal.ViewProcessDeclaration.Rule
                = Terminal.ViewProcessTerm
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndViewProcessTerm;

            #endregion

            #region Rest Data Transfer Process Definition

            // This is the same layout as ProcessDefinition, including the redo and reversal slots.
            // Only the declaration block differs.
            NonTerminal.RestDataTransferProcessDefinition.Rule
                = NonTerminal.RestDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.RedoProcessDefinition
                + NonTerminal.ReversalProcessDefinition
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            // The opening and closing terminals form a pair specific to this kind. A body opened
            // with RestDataTransferProcessTerm must be closed with EndRestDataTransferProcessTerm
            // for this alternative to match.
            NonTerminal.RestDataTransferProcessDeclaration.Rule
                = Terminal.RestDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndRestDataTransferProcessTerm;

            // As with the other derived kinds, the redo and reversal slots are left out here.
            NonTerminal.DerivedRestDataTransferProcessDefinition.Rule
                = NonTerminal.DerivedRestDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            // The layout is the same as DerivedProcessDeclaration: a name, ':' and a second name,
            // followed by annotations, an optional description and the body. The keyword pair
            // comes from Terminal members.
            NonTerminal.DerivedRestDataTransferProcessDeclaration.Rule
                = Terminal.DerivedRestDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + ":"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndDerivedRestDataTransferProcessTerm;

            #endregion

            #region Soap Data Transfer Process Definition

            // The layout matches ProcessDefinition, with redo and reversal allowed.
            NonTerminal.SoapDataTransferProcessDefinition.Rule
                = NonTerminal.SoapDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.RedoProcessDefinition
                + NonTerminal.ReversalProcessDefinition
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.SoapDataTransferProcessDeclaration.Rule
                = Terminal.SoapDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndSoapDataTransferProcessTerm;

            // Derived form without the redo and reversal slots.
            NonTerminal.DerivedSoapDataTransferProcessDefinition.Rule
                = NonTerminal.DerivedSoapDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.DerivedSoapDataTransferProcessDeclaration.Rule
                = Terminal.DerivedSoapDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + ":"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndDerivedSoapDataTransferProcessTerm;

            #endregion

            #region Grpc Data Transfer Process Definition

            // The layout matches ProcessDefinition, with redo and reversal allowed. This region is
            // listed after Soap, while ProcessRoot lists the External kinds first, but the order
            // of alternatives in ProcessRoot does not change which input matches.
            NonTerminal.GrpcDataTransferProcessDefinition.Rule
                = NonTerminal.GrpcDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.RedoProcessDefinition
                + NonTerminal.ReversalProcessDefinition
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.GrpcDataTransferProcessDeclaration.Rule
                = Terminal.GrpcDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndGrpcDataTransferProcessTerm;

            // Derived form without the redo and reversal slots.
            NonTerminal.DerivedGrpcDataTransferProcessDefinition.Rule
                = NonTerminal.DerivedGrpcDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.DerivedGrpcDataTransferProcessDeclaration.Rule
                = Terminal.DerivedGrpcDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + ":"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndDerivedGrpcDataTransferProcessTerm;

            #endregion

            #region External Data Transfer Process Definition

            // The layout matches ProcessDefinition, with redo and reversal allowed.
            NonTerminal.ExternalDataTransferProcessDefinition.Rule
                = NonTerminal.ExternalDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.RedoProcessDefinition
                + NonTerminal.ReversalProcessDefinition
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.ExternalDataTransferProcessDeclaration.Rule
                = Terminal.ExternalDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndExternalDataTransferProcessTerm;

            // Derived form without the redo and reversal slots.
            NonTerminal.DerivedExternalDataTransferProcessDefinition.Rule
                = NonTerminal.DerivedExternalDataTransferProcessDeclaration
                + NonTerminal.ProcessInputs
                + NonTerminal.ProcessOutputs
                + NonTerminal.GrpcServiceEndpoint
                + NonTerminal.RestServiceEndpoint;

            NonTerminal.DerivedExternalDataTransferProcessDeclaration.Rule
                = Terminal.DerivedExternalDataTransferProcessTerm
                + NonTerminal.QualifiedName
                + ":"
                + NonTerminal.QualifiedName
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessDescriptionComment
                + NonTerminal.ProcessBody
                + Terminal.EndDerivedExternalDataTransferProcessTerm;

            #endregion

            #region Redo Process Definition

            // The Empty alternative makes the redo section optional. When it is present, it takes
            // only annotations and a full ProcessBody; it has no name, description comment, inputs
            // or outputs of its own.
            NonTerminal.RedoProcessDefinition.Rule
                = NonTerminal.RedoProcessDeclaration
                | Empty;

            // The keywords are written inline with ToTerm instead of coming from Terminal members,
            // so their text is fixed here as "RedoProcess" and "EndRedoProcess".
            NonTerminal.RedoProcessDeclaration.Rule
                = ToTerm("RedoProcess")
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessBody
                + ToTerm("EndRedoProcess");

            #endregion

            #region Reversal Process Definition

            // In C#, + binds tighter than |, so this reads as (ReversalProcessDeclaration +
            // ProcessOutputs) | Empty. A reversal block must be followed by its own
            // ProcessOutputs, and leaving out the block leaves out both. ProcessOutputs accepts
            // either keyword pair, ProcessOutputs or ReversalProcessOutputs, so either spelling
            // parses here and in a definition's main outputs slot alike.
            NonTerminal.ReversalProcessDefinition.Rule
                = NonTerminal.ReversalProcessDeclaration
                + NonTerminal.ProcessOutputs
                | Empty;

            NonTerminal.ReversalProcessDeclaration.Rule
                = ToTerm("ReversalProcess")
                + NonTerminal.ProcessAnnotations
                + NonTerminal.ProcessBody
                + ToTerm("EndReversalProcess");

            #endregion

            // UsesStatements is taken in full before BlockBody starts, so every uses statement
            // must come before the first process line. Both lists may be empty, so a body with
            // nothing in it parses.
            NonTerminal.ProcessBody.Rule
                = NonTerminal.UsesStatements
                + NonTerminal.BlockBody
                ;

            // MakeStarRule with a null delimiter builds a zero-or-more list with nothing between
            // items, so statements are told apart only by their own tokens. BlockBody is reused
            // inside ForEach, While, For, If, ElseIf, Else and MakeChoice, which is how blocks
            // nest to any depth.
            NonTerminal.BlockBody.Rule
                = MakeStarRule(NonTerminal.BlockBody, null, NonTerminal.ProcessLine);

            // ShapeComment is a single optional item, not a list, so this rule allows at most one
            // comment before each statement. A comment on its own, with no statement after it,
            // does not complete a ProcessLine.
            NonTerminal.ProcessLine.Rule
                = NonTerminal.ShapeComment
                + NonTerminal.ProcessStatement;

            #region Block Body Variable Statements and Process Statements

            // These are the forms a body line can take. Value-producing calls such as the data
            // lookups, LoadResults, RetrieveHistory and EventDetail are not listed here; they are
            // reachable only through InitializerMethodCall, on the right-hand side of an
            // assignment. ExecuteExternalProcessCall appears both here and in
            // InitializerMethodCall, so it can stand alone or supply a value.
            // LocalVariableAssignment differs from VariableAssignment only by its leading "var".
            NonTerminal.ProcessStatement.Rule
                = NonTerminal.ExecuteProcessCall
                | NonTerminal.ExecuteAttachedProcessCall
                | NonTerminal.ExecuteDerivedProcessCall
                | NonTerminal.ForEachBlock
                | NonTerminal.ForBlock
                | NonTerminal.ExecuteSoapServiceProcessCall
                | NonTerminal.ExecuteRenravelSoapServiceProcessCall
                | NonTerminal.ExecuteGrpcServiceProcessCall
                | NonTerminal.ExecuteRenravelGrpcServiceProcessCall
                | NonTerminal.ExecuteRestServiceProcessCall
                | NonTerminal.ExecuteRenravelRestServiceProcessCall
                | NonTerminal.IfBlock
                | NonTerminal.LocalVariableAssignment
                | NonTerminal.VariableAssignment
                | NonTerminal.EventReverseMethodCall
                | NonTerminal.ExecuteEventMethodCall
                | NonTerminal.ScheduleEventMethodCall
                | NonTerminal.ExecuteAllScheduledEventsMethodCall
                | NonTerminal.TestMethodCall
                | NonTerminal.TestAddMethodCall
                | NonTerminal.ListMethodCall
                | NonTerminal.EntityListMethodCall
                | NonTerminal.WhileBlock
                | NonTerminal.MakeChoice
                | NonTerminal.UpdateInputParameterMethodCall
                | NonTerminal.ValidationCheck
                | NonTerminal.ValidationMethodCall
                | NonTerminal.SaveEntitiesMethodCall
                | NonTerminal.DeleteEntitiesMethodCall
                | NonTerminal.DebugMethodCall
                | NonTerminal.ExecuteAsyncMethodCall
                | NonTerminal.ExecuteExternalProcessCall;

            // Zero or more uses statements, with no separator between them.
            NonTerminal.UsesStatements.Rule
                = MakeStarRule(NonTerminal.UsesStatements, null, NonTerminal.UsesStatement);

            // Each uses statement is exactly three tokens in this order: UsesTerm, a single
            // identifier, and then a possibly dotted QualifiedName.
            NonTerminal.UsesStatement.Rule
                = Terminal.UsesTerm
                + Terminal.Identifier
                + NonTerminal.QualifiedName;

            // The structured form takes its three string literals in a fixed order: one after
            // DescriptionTerm, one after ProcessIdTerm and one after IdTerm, each joined by
            // EqualTerm. Swapping or leaving out any of them makes this alternative fail. The
            // second form is the "//" token followed by a LineComment terminal. Empty lets a line
            // carry no comment.
            NonTerminal.ShapeComment.Rule
                = Terminal.ShapeCommentTerm + Terminal.DescriptionTerm + Terminal.EqualTerm + Terminal.StringLiteral + Terminal.ProcessIdTerm + Terminal.EqualTerm + Terminal.StringLiteral + Terminal.IdTerm + Terminal.EqualTerm + Terminal.StringLiteral
                | ToTerm("//") + Terminal.LineComment
                | Empty
                ;

            // Zero or more annotations with no separator, so several parenthesized identifiers can
            // simply follow one another.
            NonTerminal.ProcessAnnotations.Rule
                = MakeStarRule(NonTerminal.ProcessAnnotations, null, NonTerminal.ProcessAnnotation);

            // An annotation holds exactly one Identifier between the parenthesis terms. A dotted
            // name or a second identifier inside the same pair does not match.
            NonTerminal.ProcessAnnotation.Rule
                = Terminal.OpenParenthesisTerm
                + Terminal.Identifier
                + Terminal.CloseParenthesisTerm;

            // Every process kind requires this block. Input annotations must come before the
            // variable declarations. Both are zero-or-more lists, so "ProcessInputs
            // EndProcessInputs" with nothing between them is valid.
            NonTerminal.ProcessInputs.Rule
                = ToTerm("ProcessInputs")
                + NonTerminal.InputAnnotations
                + NonTerminal.VariableDeclarations
                + ToTerm("EndProcessInputs")
                ;

            NonTerminal.InputAnnotations.Rule
                = MakeStarRule(NonTerminal.InputAnnotations, null, NonTerminal.InputAnnotation);

            // RetrievePageVersionTerm is the only term accepted inside an input annotation's
            // parentheses. Any other word there fails to parse, unlike ProcessAnnotation, which
            // takes any identifier.
            NonTerminal.InputAnnotation.Rule
                = Terminal.OpenParenthesisTerm
                + Terminal.RetrievePageVersionTerm
                + Terminal.CloseParenthesisTerm;

            // The two alternatives share VariableDeclarations and differ only in their keyword
            // pair. Each pair must match: opening with ProcessOutputs and closing with
            // EndReversalProcessOutputs fits neither alternative.
            NonTerminal.ProcessOutputs.Rule
                = ToTerm("ProcessOutputs")
                + NonTerminal.VariableDeclarations
                + ToTerm("EndProcessOutputs")
                | ToTerm("ReversalProcessOutputs")
                + NonTerminal.VariableDeclarations
                + ToTerm("EndReversalProcessOutputs")
                ;

            // The whole endpoint is optional through Empty. When present, it holds only a
            // zero-or-more list of variable assignments between its two terms.
            NonTerminal.GrpcServiceEndpoint.Rule
                = Terminal.GrpcServiceEndpointTerm
                + NonTerminal.VariableAssignments
                + Terminal.EndGrpcServiceEndpointTerm
                | Empty;

            // The whole endpoint is optional, but once RestServiceEndpointTerm appears, a
            // UriTemplate is required after the assignments. HeaderInputs and QueryInputs are each
            // optional and must appear in that order, headers first.
            NonTerminal.RestServiceEndpoint.Rule
                = Terminal.RestServiceEndpointTerm
                + NonTerminal.VariableAssignments
                + NonTerminal.UriTemplate
                + NonTerminal.HeaderInputs
                + NonTerminal.QueryInputs
                + Terminal.EndRestServiceEndpointTerm
                | Empty;

            // Headers are declared as type-and-name variable declarations, not assigned values.
            // Their values are therefore not set in the endpoint block itself.
            NonTerminal.HeaderInputs.Rule
                = Terminal.HeaderInputsTerm
                + NonTerminal.VariableDeclarations
                + Terminal.EndHeaderInputsTerm
                | Empty;

            // Follows the same shape as HeaderInputs, with its own pair of terms.
            NonTerminal.QueryInputs.Rule
                = Terminal.QueryInputsTerm
                + NonTerminal.VariableDeclarations
                + Terminal.EndQueryInputsTerm
                | Empty;

            // The template is parsed as separate tokens between two QuoteTerm terminals rather
            // than as one StringLiteral. The path comes first and the optional query follows.
            // Example in term names: UriTemplateTerm, EqualTerm, QuoteTerm, the identifier orders,
            // ForwardSlashTerm plus a bracketed id parameter, then QuoteTerm.
            NonTerminal.UriTemplate.Rule 
                = Terminal.UriTemplateTerm
                + Terminal.EqualTerm
                + Terminal.QuoteTerm
                + NonTerminal.UriPath
                + NonTerminal.UriQuery
                + Terminal.QuoteTerm;

            // The first path element must be a plain IdentifierNotNull. A template cannot start
            // with a slash or with a bracketed parameter.
            NonTerminal.UriPath.Rule
                = Terminal.IdentifierNotNull
                + NonTerminal.UriPathParticles;

            // Zero or more further path particles, each bringing its own leading slash, so no
            // separate delimiter is needed.
            NonTerminal.UriPathParticles.Rule
                = MakeStarRule(NonTerminal.UriPathParticles, null, NonTerminal.UriPathParticle);

            // Each particle is a slash followed by either a fixed identifier or a bracketed
            // parameter. For example, customers followed by ForwardSlashTerm with a bracketed id
            // and then ForwardSlashTerm with orders gives a head identifier plus two particles.
            NonTerminal.UriPathParticle.Rule 
                = Terminal.ForwardSlashTerm
                + Terminal.IdentifierNotNull
                | Terminal.ForwardSlashTerm
                + NonTerminal.UriParameter
                ;

            // The query is optional. When QuestionMarkTerm is present, at least one assignment
            // must follow it, and any further assignments each start with AmpersandTerm, as in
            // ?page=[p]&size=[s] written in those terms.
            NonTerminal.UriQuery.Rule 
                = Terminal.QuestionMarkTerm
                + NonTerminal.UriAssignment
                + NonTerminal.UriQueryParticles
                | Empty;

            NonTerminal.UriQueryParticles.Rule
                = MakeStarRule(NonTerminal.UriQueryParticles, null, NonTerminal.UriQueryParticle);

            NonTerminal.UriQueryParticle.Rule
                = Terminal.AmpersandTerm
                + NonTerminal.UriAssignment;

            // A query value must be a bracketed parameter. A literal value after EqualTerm does
            // not match, so every query key is bound to a named parameter.
            NonTerminal.UriAssignment.Rule 
                = Terminal.IdentifierNotNull
                + Terminal.EqualTerm
                + NonTerminal.UriParameter;

            // Exactly one IdentifierNotNull between the bracket terms; no dotted names or
            // expressions.
            NonTerminal.UriParameter.Rule 
                = Terminal.OpenBracketTerm
                + Terminal.IdentifierNotNull
                + Terminal.CloseBracketTerm;

            // There are two fixed shapes. The methods in DebugMethod take empty parentheses. The
            // methods in DebugParameterizedMethod take exactly two arguments: a StringLiteral
            // first, then a SimpleParameterValue. Calling a parameterized method with no
            // arguments, or a plain one with arguments, fails.
            NonTerminal.DebugMethodCall.Rule
                = Terminal.DebugTerm + Terminal.Dot + NonTerminal.DebugMethod + Terminal.OpenParenthesisTerm + Terminal.CloseParenthesisTerm
                | Terminal.DebugTerm + Terminal.Dot + NonTerminal.DebugParameterizedMethod + Terminal.OpenParenthesisTerm + Terminal.StringLiteral + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm;
                
            // These are the debug methods that take no arguments and are used with empty
            // parentheses.
            NonTerminal.DebugMethod.Rule
                = Terminal.BeginProcessTerm
                | Terminal.EndProcessTerm
                | Terminal.BeginScopeTerm
                | Terminal.EndScopeTerm
                | Terminal.BeginBlockScopeTerm
                | Terminal.EndBlockScopeTerm;

            // These are the debug methods that need the string-plus-value argument pair.
            NonTerminal.DebugParameterizedMethod.Rule
                = Terminal.SetVariableValueTerm
                | Terminal.BeginInstructionTerm;

            // After the check's identifier, the bracketed body lists variable assignments first
            // and then exactly one test block, which must be the last thing before the closing
            // bracket.
            NonTerminal.ValidationCheck.Rule
                = Terminal.ValidationCheckTerm
                + Terminal.Identifier
                + Terminal.OpenBracketTerm
                + NonTerminal.VariableAssignments
                + NonTerminal.ValidationTestBlock
                + Terminal.CloseBracketTerm;

            // The boolean values are listed with no separator and can be zero in number. Each one
            // is a single comparison or boolean call, as defined by BooleanValue.
            NonTerminal.ValidationTestBlock.Rule
                = Terminal.TestTerm
                + Terminal.OpenBracketTerm
                + NonTerminal.BooleanValues
                + Terminal.CloseBracketTerm;

            // The description comment is optional. When present, it is ProcessDescriptionTerm
            // followed directly by a LineComment terminal.
            NonTerminal.ProcessDescriptionComment.Rule
                = Terminal.ProcessDescriptionTerm
                + Terminal.LineComment
                | Empty;

            #endregion

            #region Process Calls

            // The process is named by a QualifiedName after the dot. The bracketed body, shared
            // with ExecuteAttachedProcessCall, holds the input assignments and an optional result
            // handler.
            NonTerminal.ExecuteProcessCall.Rule
                = "ExecuteProcess" + Terminal.Dot
                + NonTerminal.QualifiedName
                + NonTerminal.ExecuteProcessBody;

            // This call has the same shape as ExecuteProcessCall but spells its bracketed body
            // inline instead of reusing ExecuteProcessBody. The Rest and Grpc variants below
            // follow the same pattern.
            NonTerminal.ExecuteSoapServiceProcessCall.Rule
                = "ExecuteSoapServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            // The Renravel variants require an IsServiceEvent string assignment after the regular
            // assignments, before the optional result handler.
            NonTerminal.ExecuteRenravelSoapServiceProcessCall.Rule
                = "ExecuteRenravelSoapServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + Terminal.IsServiceEventTerm + Terminal.EqualTerm + Terminal.StringLiteral + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            NonTerminal.ExecuteRestServiceProcessCall.Rule
                = "ExecuteRestServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            NonTerminal.ExecuteRenravelRestServiceProcessCall.Rule
                = "ExecuteRenravelRestServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + Terminal.IsServiceEventTerm + Terminal.EqualTerm + Terminal.StringLiteral + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            NonTerminal.ExecuteGrpcServiceProcessCall.Rule
                = "ExecuteGrpcServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            NonTerminal.ExecuteRenravelGrpcServiceProcessCall.Rule
                = "ExecuteRenravelGrpcServiceProcess" + Terminal.Dot + NonTerminal.QualifiedName + Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + Terminal.IsServiceEventTerm + Terminal.EqualTerm + Terminal.StringLiteral + NonTerminal.ValidationResultHandler + Terminal.CloseBracketTerm;

            // Exactly two single identifiers follow the call keyword, each after a dot. A dotted
            // QualifiedName is not accepted in either position.
            NonTerminal.ExecuteAttachedProcessCall.Rule
                = NonTerminal.ExecuteAttachedProcess
                + Terminal.Dot
                + Terminal.Identifier
                + Terminal.Dot
                + Terminal.Identifier
                + NonTerminal.ExecuteProcessBody;

            // The four keywords that can open an attached-process call; the rest of the call is
            // the same for all four.
            NonTerminal.ExecuteAttachedProcess.Rule
                = Terminal.ExecuteEntityProcessTerm
                | Terminal.ExecuteViewProcessTerm
                | Terminal.ExecuteElementProcessTerm
                | Terminal.ExecuteDataTransferProcessTerm;

            // Exactly one VariableAssignment is required before the "Inputs" keyword. It is not a
            // list and cannot be left out. The actual input assignments sit in their own nested
            // brackets, and the optional result handler comes after those nested brackets but
            // inside the outer pair.
            NonTerminal.ExecuteDerivedProcessCall.Rule
                = NonTerminal.ExecuteDerivedProcess
                + Terminal.Dot
                + Terminal.Identifier
                + Terminal.OpenBracketTerm
                + NonTerminal.VariableAssignment
                + ToTerm("Inputs")
                + Terminal.OpenBracketTerm
                + NonTerminal.VariableAssignments
                + Terminal.CloseBracketTerm
                + NonTerminal.ValidationResultHandler
                + Terminal.CloseBracketTerm;

            // Chooses between the two derived-call keywords; both share the
            // ExecuteDerivedProcessCall layout.
            NonTerminal.ExecuteDerivedProcess.Rule
                = Terminal.ExecuteDerivedProcessTerm
                | Terminal.ExecuteDerivedDataTransferProcessTerm;

            // Shared by ExecuteProcessCall and ExecuteAttachedProcessCall. The assignments must
            // all come before the result handler; an assignment after the handler does not parse.
            NonTerminal.ExecuteProcessBody.Rule
                = Terminal.OpenBracketTerm
                + NonTerminal.VariableAssignments
                + NonTerminal.ValidationResultHandler
                + Terminal.CloseBracketTerm;

            // The handler is optional through Empty. When present, its body goes between the
            // bracket terms after ValidationResultHandlerTerm.
            NonTerminal.ValidationResultHandler.Rule
                = Terminal.ValidationResultHandlerTerm + Terminal.OpenBracketTerm + NonTerminal.ValidationResultHandlerBlockBody + Terminal.CloseBracketTerm
                | Empty;

            // Zero or more handler lines with no separator. An empty handler body is valid.
            NonTerminal.ValidationResultHandlerBlockBody.Rule
                = MakeStarRule(NonTerminal.ValidationResultHandlerBlockBody, null, NonTerminal.ValidationResultHandlerLine);

            // A handler line can only be a ValidationResult method call. Ordinary statements such
            // as assignments are not accepted inside the handler.
            NonTerminal.ValidationResultHandlerLine.Rule
                = NonTerminal.ValidationResultMethodCall;

            // The call always takes empty parentheses.
            NonTerminal.ValidationResultMethodCall.Rule
                = Terminal.ValidationResultTerm + Terminal.Dot + NonTerminal.ValidationResultMethod + Terminal.OpenParenthesisTerm + Terminal.CloseParenthesisTerm;

            // Only Suppress and Override are accepted as handler methods.
            NonTerminal.ValidationResultMethod.Rule
                = Terminal.SuppressTerm
                | Terminal.OverrideTerm;

            // RaiseErrors, the only ValidationMethod alternative, takes exactly one QualifiedName
            // argument.
            NonTerminal.ValidationMethodCall.Rule
                = Terminal.ValidationTerm + Terminal.Dot + NonTerminal.ValidationMethod + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm;

            NonTerminal.ValidationMethod.Rule
                = Terminal.RaiseErrorsTerm;

            #endregion

            #region Event Calls

            // Schedule takes a name, an InitializerValue and a second name. ScheduleOnEntity takes
            // a name, a name, an InitializerValue and then two more names. In both forms, the
            // optional bracketed input assignments follow the last name directly, with no comma,
            // and sit inside the closing parenthesis.
            NonTerminal.ScheduleEventMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + ToTerm("Schedule") + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.InitializerValue + Terminal.CommaTerm + NonTerminal.QualifiedName + NonTerminal.OptionalInputAssignment + Terminal.CloseParenthesisTerm
                | Terminal.EventTerm + Terminal.Dot + ToTerm("ScheduleOnEntity") + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.InitializerValue + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.QualifiedName + NonTerminal.OptionalInputAssignment + Terminal.CloseParenthesisTerm
                ;

            // Takes exactly two qualified names, separated by a comma.
            NonTerminal.ExecuteAllScheduledEventsMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + Terminal.ExecuteAllScheduledEventsTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm;

            // These are five call forms. ProcessOnView, ProcessOnEntity and ExecuteScheduled may
            // be followed by a result handler after the closing parenthesis.
            // UpdateValidationResults and OverrideValidationResults take no handler.
            // ProcessOnEntity uses the same argument layout as ScheduleOnEntity.
            NonTerminal.ExecuteEventMethodCall.Rule
                = Terminal.EventTerm
                + Terminal.Dot
                + Terminal.ProcessOnViewTerm
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + NonTerminal.OptionalInputAssignment
                + Terminal.CloseParenthesisTerm
                + NonTerminal.ValidationResultHandler

                | Terminal.EventTerm
                + Terminal.Dot
                + Terminal.ProcessOnEntityTerm
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm + NonTerminal.QualifiedName
                + Terminal.CommaTerm + NonTerminal.InitializerValue + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.QualifiedName
                + NonTerminal.OptionalInputAssignment
                + Terminal.CloseParenthesisTerm
                + NonTerminal.ValidationResultHandler
                |

                Terminal.EventTerm
                + Terminal.Dot
                + ToTerm("UpdateValidationResults")
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CloseParenthesisTerm

                |
                Terminal.EventTerm
                + Terminal.Dot
                + ToTerm("OverrideValidationResults")
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + Terminal.CloseParenthesisTerm

                |
                Terminal.EventTerm
                + Terminal.Dot
                + ToTerm("ExecuteScheduled")
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + Terminal.CloseParenthesisTerm
                + NonTerminal.ValidationResultHandler
                ;

            // This matches only the Add method, with exactly two qualified names as arguments.
            NonTerminal.SaveEntitiesMethodCall.Rule
                = Terminal.SaveEntitiesTerm
                + Terminal.Dot
                + Terminal.AddTerm
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + Terminal.CloseParenthesisTerm;

            // The same shape as SaveEntitiesMethodCall, led by DeleteEntitiesTerm instead.
            NonTerminal.DeleteEntitiesMethodCall.Rule
                = Terminal.DeleteEntitiesTerm
                + Terminal.Dot
                + Terminal.AddTerm
                + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName
                + Terminal.CloseParenthesisTerm;

            // This is not a ProcessStatement alternative; it is reachable only as a value through
            // InitializerMethodCall.
            NonTerminal.EventDetailMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + NonTerminal.EventDetailMethod + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm;

            NonTerminal.EventDetailMethod.Rule
                = Terminal.ConvertEventRegistrationArrayTerm
                | Terminal.ConvertEventRegistrationTerm
                | Terminal.ConvertToEventRegistrationTerm;

            // The comma after the first name is required even when the optional input assignment
            // is left out. The optional inputs follow that comma directly.
            NonTerminal.LoadResultsMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + Terminal.LoadResultsTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.OptionalInputAssignment + Terminal.CloseParenthesisTerm;

            // Both Reverse and ResetToPending take exactly two qualified names.
            NonTerminal.EventReverseMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + NonTerminal.EventReverseMethod + Terminal.OpenParenthesisTerm 
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm
                + NonTerminal.QualifiedName 
                + Terminal.CloseParenthesisTerm;

            NonTerminal.EventReverseMethod.Rule
                = ToTerm("Reverse")
                | ToTerm("ResetToPending");

            // These are the two history methods that RetrieveHistoryMethodCall accepts after the
            // dot.
            NonTerminal.RetrieveHistoryMethod.Rule
                = Terminal.RetrieveHistoryBeforeTerm
                | Terminal.RetrieveHistoryAfterTerm;

            // The second argument is a bare Identifier, so a dotted name is not accepted there.
            // The call is reachable only as a value.
            NonTerminal.RetrieveHistoryMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + NonTerminal.RetrieveHistoryMethod + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm + Terminal.Identifier + Terminal.CloseParenthesisTerm;

            // The first argument is a qualified name and the second must be a Literal, not a
            // variable.
            NonTerminal.PropertyChangesMethodCall.Rule
                = Terminal.EntityTerm + Terminal.Dot + Terminal.GetPropertyChangesTerm + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm + NonTerminal.Literal + Terminal.CloseParenthesisTerm;

            // The second argument is a SimpleParameterValue, so it may be a literal, a name, or a
            // simple text, convert, random or date call.
            NonTerminal.RetrieveInputParameterMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + Terminal.RetrieveInputParameterTerm + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm;

            // Unlike RetrieveInputParameter, this is a statement and not a value. It takes a name
            // followed by two simple parameter values.
            NonTerminal.UpdateInputParameterMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + Terminal.UpdateInputParameterTerm + Terminal.OpenParenthesisTerm
                + NonTerminal.QualifiedName
                + Terminal.CommaTerm 
                + NonTerminal.SimpleParameterValue 
                + Terminal.CommaTerm 
                + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm;

            // Create takes a qualified name and a bare identifier. CreateInstance and CreateList
            // take a single argument, which is either a string literal or a qualified name.
            NonTerminal.EntityFactoryMethodCall.Rule
                = Terminal.EntityFactoryTerm + Terminal.Dot + Terminal.CreateTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CommaTerm + Terminal.Identifier + Terminal.CloseParenthesisTerm
                | Terminal.EntityFactoryTerm + Terminal.Dot + NonTerminal.EntityFactoryMethod + Terminal.OpenParenthesisTerm + NonTerminal.EntityFactoryParameterValue + Terminal.CloseParenthesisTerm;                

            NonTerminal.EntityFactoryParameterValue.Rule
                = Terminal.StringLiteral
                | NonTerminal.QualifiedName;

            NonTerminal.EntityFactoryMethod.Rule
                = Terminal.CreateInstanceTerm
                | Terminal.CreateListTerm;

            // Either a bracketed list of assignments or nothing. This is what lets the event calls
            // above leave their inputs out.
            NonTerminal.OptionalInputAssignment.Rule
                = NonTerminal.InputAssignments
                | Empty;

            // Takes exactly three arguments. The last one must be a BooleanValue, so it can be a
            // comparison, a boolean call or a name.
            NonTerminal.TestAddMethodCall.Rule
                = Terminal.TestTerm + Terminal.Dot + Terminal.AddTerm + Terminal.OpenParenthesisTerm + NonTerminal.SimpleParameterValue + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CommaTerm + NonTerminal.BooleanValue + Terminal.CloseParenthesisTerm;

            #endregion

            #region Block Statements

            // ForEach uses literal "{" and "}" key terms, while For, If and MakeChoice use
            // OpenBracketTerm and CloseBracketTerm. Editing one kind of block's delimiters does
            // not change the others.
            NonTerminal.ForEachBlock.Rule
                = ToTerm("ForEach")
                + NonTerminal.QualifiedName
                + "In"
                + NonTerminal.QualifiedName
                + "{"
                + NonTerminal.BlockBody
                + "}"
                ;

            // The condition is a single BooleanValue in parentheses, and the body uses literal
            // braces like ForEach.
            NonTerminal.WhileBlock.Rule
                = ToTerm("While")
                + Terminal.OpenParenthesisTerm
                + NonTerminal.BooleanValue
                + Terminal.CloseParenthesisTerm
                + "{"
                + NonTerminal.BlockBody
                + "}";

            // The iteration count is a SimpleParameterValue written before IterationsTerm. It can
            // therefore be a literal, a name or a simple call, but not an arithmetic expression.
            NonTerminal.ForBlock.Rule
                = Terminal.ForTerm
                + NonTerminal.SimpleParameterValue
                + Terminal.IterationsTerm
                + Terminal.OpenBracketTerm
                + NonTerminal.BlockBody
                + Terminal.CloseBracketTerm;

            // Zero or more boolean values with no separator; this list is used by
            // ValidationTestBlock.
            NonTerminal.BooleanValues.Rule
                = MakeStarRule(NonTerminal.BooleanValues, null, NonTerminal.BooleanValue);

            // A BooleanValue is one comparison, one test or boolean call, or a name. No rule here
            // joins two conditions with and or or, so combined conditions need nested If blocks or
            // a variable that holds an earlier result.
            NonTerminal.BooleanValue.Rule
                = NonTerminal.BooleanExpression
                | NonTerminal.TestMethodCall | NonTerminal.BooleanMethodCall
                | NonTerminal.QualifiedName;

            // Both sides are SimpleParameterValue, so binary arithmetic, date math, decimal and
            // list calls cannot appear directly in a comparison. Such a value has to be assigned
            // to a variable first and then compared by name.
            NonTerminal.BooleanExpression.Rule
                = NonTerminal.SimpleParameterValue + NonTerminal.BooleanOperator + NonTerminal.SimpleParameterValue;

            // The Text-prefixed operators, IsA and IsNotA are created inline with ToTerm, while
            // the others come from Terminal members. IsA and IsNotA are also used on their own as
            // prefixes in SearchCriteriaExpression.
            NonTerminal.BooleanOperator.Rule
                = Terminal.IsEqualToTerm
                | Terminal.IsNotEqualToTerm
                | Terminal.IsGreaterThanTerm
                | Terminal.IsLessThanTerm
                | Terminal.IsGreaterThanOrEqualToTerm
                | Terminal.IsLessThanOrEqualToTerm
                | Terminal.ContainsTerm
                | Terminal.NullSafeContainsTerm
                | Terminal.StartsWithTerm
                | Terminal.EndsWithTerm
                | ToTerm("TextIsEqualTo")
                | ToTerm("TextIsNotEqualTo")
                | ToTerm("TextIsGreaterThan")
                | ToTerm("TextIsLessThan")
                | ToTerm("TextIsGreaterThanOrEqualTo")
                | ToTerm("TextIsLessThanOrEqualTo")
                | ToTerm("IsA")
                | ToTerm("IsNotA");


            // Gives precedence 1 to the ten comparison operators that come from Terminal members,
            // looked up by their Text. The Text-prefixed operators, IsA and IsNotA are not
            // registered. This level 1 is the same as the one later given to IncreasedBy,
            // DecreasedBy and the date operators.
            RegisterOperators(1, Terminal.IsEqualToTerm.Text,
                Terminal.IsNotEqualToTerm.Text,
                Terminal.IsGreaterThanTerm.Text,
                Terminal.IsLessThanTerm.Text,
                Terminal.IsGreaterThanOrEqualToTerm.Text,
                Terminal.IsLessThanOrEqualToTerm.Text,
                Terminal.ContainsTerm.Text,
                Terminal.NullSafeContainsTerm.Text,
                Terminal.StartsWithTerm.Text,
                Terminal.EndsWithTerm.Text);


            // The condition is in parentheses and is followed by ThenTerm and a bracketed body.
            // Then come zero or more ElseIf blocks and at most one Else, which must be last
            // because ElseBlock is read after the whole ElseIfBlocks list.
            NonTerminal.IfBlock.Rule
                = Terminal.IfTerm + Terminal.OpenParenthesisTerm + NonTerminal.BooleanValue + Terminal.CloseParenthesisTerm + Terminal.ThenTerm + Terminal.OpenBracketTerm
                + NonTerminal.BlockBody
                + Terminal.CloseBracketTerm
                + NonTerminal.ElseIfBlocks
                + NonTerminal.ElseBlock;

            // The Else block is optional through Empty. It has no condition and no ThenTerm.
            NonTerminal.ElseBlock.Rule
                = Terminal.ElseTerm + Terminal.OpenBracketTerm + NonTerminal.BlockBody + Terminal.CloseBracketTerm
                | Empty;

            // An ElseIf block has the same layout as the head of IfBlock, with ElseIfTerm in place
            // of IfTerm.
            NonTerminal.ElseIfBlock.Rule
                = Terminal.ElseIfTerm + Terminal.OpenParenthesisTerm + NonTerminal.BooleanValue + Terminal.CloseParenthesisTerm + Terminal.ThenTerm + Terminal.OpenBracketTerm
                + NonTerminal.BlockBody
                + Terminal.CloseBracketTerm;

            // Zero or more ElseIf blocks, with no separator between them.
            NonTerminal.ElseIfBlocks.Rule
                = MakeStarRule(NonTerminal.ElseIfBlocks, null, NonTerminal.ElseIfBlock);

            // The value to choose on is a single QualifiedName. The options follow in brackets.
            NonTerminal.MakeChoice.Rule
                = Terminal.MakeChoiceBasedOnTerm
                + NonTerminal.QualifiedName
                + Terminal.OpenBracketTerm
                + NonTerminal.MakeChoiceBody
                + Terminal.CloseBracketTerm;

            // Zero or more options, so a choice with an empty body parses.
            NonTerminal.MakeChoiceBody.Rule
                = MakeStarRule(NonTerminal.MakeChoiceBody, null, NonTerminal.MakeChoiceOption);

            // ParameterValue includes Empty, so an option with nothing between WhenValueIsTerm and
            // ThenTerm still matches. Options are not checked against one another, so the same
            // value may appear twice.
            NonTerminal.MakeChoiceOption.Rule
                = Terminal.WhenValueIsTerm
                + NonTerminal.ParameterValue
                + Terminal.ThenTerm
                + Terminal.OpenBracketTerm
                + NonTerminal.BlockBody
                + Terminal.CloseBracketTerm;

            #endregion

            #region Variable Declarations and Assignments

            // "var" only prefixes an ordinary VariableAssignment. The parts after it are identical
            // to a plain assignment.
            NonTerminal.LocalVariableAssignment.Rule = ToTerm("var") + NonTerminal.VariableAssignment;

            // Assignments have no separator. For example, "a = 1 b = 2" is read as two assignments
            // because each one ends where its InitializerValue ends.
            NonTerminal.VariableAssignments.Rule = MakeStarRule(NonTerminal.VariableAssignments, null, NonTerminal.VariableAssignment);

            // The order is target name, "=", an optional cast, and then the value. The cast must
            // come before the value, not after it.
            NonTerminal.VariableAssignment.Rule
                = NonTerminal.QualifiedName
                + ToTerm("=")
                + NonTerminal.VariableCast
                + NonTerminal.InitializerValue
                ;

            // There are two cast forms: OpenAngleTerm and CastToTerm around a single type name, or
            // CastToTerm with ListTerm and a nested angle pair holding the item type name. Empty
            // makes the cast optional.
            NonTerminal.VariableCast.Rule
                = Terminal.OpenAngleTerm + Terminal.CastToTerm + NonTerminal.QualifiedName + Terminal.CloseAngleTerm
                | Terminal.OpenAngleTerm + Terminal.CastToTerm + Terminal.ListTerm + Terminal.OpenAngleTerm + NonTerminal.QualifiedName + Terminal.CloseAngleTerm + Terminal.CloseAngleTerm
                | Empty;

            // Zero or more declarations with no separator. This is used by inputs, outputs,
            // headers and query inputs.
            NonTerminal.VariableDeclarations.Rule
                = MakeStarRule(NonTerminal.VariableDeclarations, null, NonTerminal.VariableDeclaration);

            // Each declaration is a type followed by a name. The type comes first, and there is no
            // initial value.
            NonTerminal.VariableDeclaration.Rule
                = NonTerminal.VariableType
                + NonTerminal.QualifiedName;

            // The fixed type terms sit beside QualifiedName, which covers any named type, so a
            // dotted type name is accepted here. GenericList and EntityDeclaration add List,
            // EntityList and the UI entity forms.
            NonTerminal.VariableType.Rule
                = Terminal.DateTerm | Terminal.IntegerTerm | Terminal.DecimalTerm | Terminal.TextTerm | Terminal.CurrencyTerm | NonTerminal.QualifiedName
                | NonTerminal.GenericList
                | Terminal.OptionalIntegerTerm | Terminal.OptionalDecimalTerm | Terminal.OptionalDateTerm | Terminal.TestTerm
                | NonTerminal.EntityDeclaration;

            // A list takes exactly one type argument. GenericListType has no List alternative, so
            // a list of lists cannot be written directly.
            NonTerminal.GenericList.Rule
                = Terminal.ListTerm + Terminal.OpenAngleTerm + NonTerminal.GenericListType + Terminal.CloseAngleTerm;

            // Identifier and QualifiedName are both listed here, so a single-word type can match
            // either one.
            NonTerminal.GenericListType.Rule
                = Terminal.DateTerm | Terminal.IntegerTerm | Terminal.DecimalTerm | Terminal.TextTerm | Terminal.CurrencyTerm | Terminal.Identifier | NonTerminal.QualifiedName;

            // The type argument must be a single Identifier in angle terms, so a dotted name is
            // not accepted.
            NonTerminal.EntityDeclaration.Rule
                = NonTerminal.EntityDeclarationType + Terminal.OpenAngleTerm + Terminal.Identifier + Terminal.CloseAngleTerm;

            // These are the four entity wrapper keywords that can open an EntityDeclaration.
            NonTerminal.EntityDeclarationType.Rule
                = Terminal.EntityListTerm | Terminal.EntityTerm | Terminal.UIEntityListTerm | Terminal.UIEntityTerm;

            // The bracketed InputAssignments block is required, so a new instance with no values
            // still needs an empty pair of brackets. Constructor-style parameters in parentheses
            // are optional and must come before the brackets.
            NonTerminal.NewInstance.Rule
                = NonTerminal.VariableType + NonTerminal.OptionalInputParameters + NonTerminal.InputAssignments;

            // The bracket terms wrap a zero-or-more assignment list; this is used by NewInstance
            // and OptionalInputAssignment.
            NonTerminal.InputAssignments.Rule
                = Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + Terminal.CloseBracketTerm;

            NonTerminal.OptionalInputParameters.Rule
                = NonTerminal.InputParameters
                | Empty;
            
            // Takes exactly one QualifiedName inside TypeOfTerm's parentheses.
            NonTerminal.TypeOf.Rule
                = Terminal.TypeOfTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm;
            
            // At least one value is required. Each further value is added by a ParameterSegment
            // that starts with a comma, so (a, b, c) is one value followed by two segments.
            NonTerminal.InputParameters.Rule
                = Terminal.OpenParenthesisTerm + NonTerminal.SimpleParameterValue + NonTerminal.ParameterSegments + Terminal.CloseParenthesisTerm;

            NonTerminal.ParameterSegments.Rule
                = MakeStarRule(NonTerminal.ParameterSegments, null, NonTerminal.ParameterSegment);

            NonTerminal.ParameterSegment.Rule
                = Terminal.CommaTerm + NonTerminal.SimpleParameterValue;

            // These are the forms allowed on the right of "=". Process, Event and LookupType are
            // each followed by a single Identifier after a dot, not a full qualified name. Both
            // BinaryOperatorExpression and the method calls are reachable here, which is how
            // arithmetic and lookups reach assignments.
            NonTerminal.InitializerValue.Rule
                = NonTerminal.Literal | NonTerminal.QualifiedName | NonTerminal.InitializerMethodCall
                | NonTerminal.NewInstance | NonTerminal.TypeOf | ToTerm("Process") + Terminal.Dot + Terminal.Identifier | Terminal.EventTerm + Terminal.Dot + Terminal.Identifier | ToTerm("LookupType") + Terminal.Dot + Terminal.Identifier
                | NonTerminal.BinaryOperatorExpression | NonTerminal.DataBindingMethodCall;
                

            // Empty is one alternative, so every argument slot typed ParameterValue may be left
            // blank. For example, Date.Today() matches the one-argument DateMethodCall form with
            // an empty argument.
            NonTerminal.ParameterValue.Rule
                = NonTerminal.Literal | NonTerminal.QualifiedName
                | NonTerminal.DateMethodCall
                | NonTerminal.DateMathMethodCall
                | NonTerminal.DecimalMethodCall
                | NonTerminal.IntegerMethodCall
                | NonTerminal.TextMethodCall
                | NonTerminal.ConvertMethodCall
                | NonTerminal.RandomMethodCall
                | NonTerminal.ListMethodCall
                | NonTerminal.EntityListMethodCall
                | NonTerminal.CalendarMathMethodCall
                | Empty;

            // This is narrower than ParameterValue. It has no Empty alternative and no date math,
            // decimal, integer, list or calendar calls, but it adds TypeOf. Comparisons, loop
            // counts and debug arguments use this narrower set.
            NonTerminal.SimpleParameterValue.Rule
                = NonTerminal.Literal | NonTerminal.QualifiedName
                | NonTerminal.TextMethodCall
                | NonTerminal.ConvertMethodCall
                | NonTerminal.RandomMethodCall
                | NonTerminal.DateMethodCall
                | NonTerminal.TypeOf;

            // This reads the rule QualifiedName already holds and appends alternatives to it, so
            // the earlier forms stay valid. Replacing the right-hand self-reference would drop
            // them. Each added alternative starts with one of five fixed prefixes, followed by the
            // QualifiedNameSegments list.
            NonTerminal.QualifiedName
                .Rule
                = NonTerminal.QualifiedName.Rule
                | Terminal.InputsTerm + NonTerminal.QualifiedNameSegments
                | Terminal.OutputsTerm + NonTerminal.QualifiedNameSegments
                | ToTerm("$$Inner$$") + NonTerminal.QualifiedNameSegments
                | ToTerm("$$Local$$") + NonTerminal.QualifiedNameSegments
                | ToTerm("$$Outer$$") + NonTerminal.QualifiedNameSegments
                ;

            // This extends the existing segment rule in the same self-referencing way as
            // QualifiedName. The indexed forms accept either a nested QualifiedName or a
            // StringLiteral between literal "[" and "]".
            NonTerminal.QualifiedNameSegment
                .Rule 
                = NonTerminal.QualifiedNameSegment.Rule
                | Terminal.Dot + Terminal.Identifier + "[" + NonTerminal.QualifiedName + "]"
                | Terminal.Dot + Terminal.Identifier + "[" + Terminal.StringLiteral + "]"
                | Terminal.Dot + Terminal.InputsTerm
                | Terminal.Dot + Terminal.OutputsTerm
                | Terminal.Dot + Terminal.ScheduleEventTerm;

            #endregion

            #region Method Calls

            // These are the calls that can supply a value. Most of them appear only here, so they
            // can be used only on the right of an assignment, as a constructor input, or as
            // another call's argument, and not as stand-alone statements.
            NonTerminal.InitializerMethodCall.Rule
                = NonTerminal.DataLookupMethodCall
                | NonTerminal.ComplexDataLookupMethodCall
                | NonTerminal.JoinDataLookupMethodCall
                | NonTerminal.EventLookupMethodCall
                | NonTerminal.ListLookupMethodCall
                | NonTerminal.DateMethodCall
                | NonTerminal.DateMathMethodCall
                | NonTerminal.DecimalMethodCall
                | NonTerminal.IntegerMethodCall
                | NonTerminal.ListMethodCall
                | NonTerminal.EntityListMethodCall
                | NonTerminal.TextMethodCall
                | NonTerminal.ConvertMethodCall
                | NonTerminal.RandomMethodCall
                | NonTerminal.EntityFactoryMethodCall
                | NonTerminal.LoadResultsMethodCall
                | NonTerminal.RetrieveHistoryMethodCall
                | NonTerminal.RetrieveInputParameterMethodCall
                | NonTerminal.EventDetailMethodCall
                | NonTerminal.PropertyChangesMethodCall
                | NonTerminal.CalendarMathMethodCall
                | NonTerminal.DynamicCreateMethodCall
                | NonTerminal.RetrieveAppSettingMethodCall
                | NonTerminal.ExecuteExternalProcessCall
                | NonTerminal.EncryptionMethodCall
                | NonTerminal.CopyMethodCall;

            // Each of the four methods takes exactly one ParameterValue. Because ParameterValue
            // includes Empty, the argument can be left blank.
            NonTerminal.EncryptionMethodCall.Rule
                = Terminal.EncryptionTerm + Terminal.Dot + NonTerminal.EncryptionMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.EncryptionMethod.Rule
                = Terminal.EncodeTerm 
                | Terminal.DecodeTerm
                | Terminal.EncodeIdentityTerm
                | Terminal.DecodeIdentityTerm
                ;

            // The four forms differ only in argument count, from zero to three
            // SimpleParameterValues. The grammar does not tie the count to the method, so
            // Text.Trim with three arguments parses, and any arity check happens elsewhere.
            // Concatenate alone takes InputParameters, which needs at least one value.
            NonTerminal.TextMethodCall.Rule
                = Terminal.TextTerm + Terminal.Dot + NonTerminal.TextMethod + Terminal.OpenParenthesisTerm + Terminal.CloseParenthesisTerm
                | Terminal.TextTerm + Terminal.Dot + NonTerminal.TextMethod + Terminal.OpenParenthesisTerm + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm
                | Terminal.TextTerm + Terminal.Dot + NonTerminal.TextMethod + Terminal.OpenParenthesisTerm + NonTerminal.SimpleParameterValue + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm
                | Terminal.TextTerm + Terminal.Dot + NonTerminal.TextMethod + Terminal.OpenParenthesisTerm + NonTerminal.SimpleParameterValue + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CommaTerm + NonTerminal.SimpleParameterValue + Terminal.CloseParenthesisTerm
                | Terminal.TextTerm + Terminal.Dot + Terminal.ConcatenateTerm + NonTerminal.InputParameters
                ;

            // ContainsTerm, StartsWithTerm and EndsWithTerm appear both here and in
            // BooleanOperator. Each one's meaning depends on whether it follows "Text." or sits
            // between two values.
            NonTerminal.TextMethod.Rule
                = Terminal.FormatTerm
                | Terminal.ConvertToUiStringTerm 
                | Terminal.ConvertToIdStringTerm
                | Terminal.ConvertToIdentityTokenTerm
                | Terminal.ReplaceTerm
                | Terminal.ConvertToYesNoQuestionTerm
                | Terminal.SplitTerm
                | Terminal.TrimTerm
                | Terminal.GenerateUniqueIdentifierTerm
                | Terminal.LeftTerm
                | Terminal.RightTerm
                | Terminal.PassesLuhnCheckTerm
                | Terminal.ContainsTerm
                | Terminal.EndsWithTerm
                | Terminal.StartsWithTerm
                | Terminal.IndexOfTerm
                | Terminal.SubTextTerm
                | Terminal.ToLowercaseTerm
                | Terminal.ToUppercaseTerm
                | Terminal.LengthTerm;

            // The parts inside the literal braces must come in this order: search criteria,
            // OrderBy, DynamicOrderBy, then the maximum number of results. Every part may be
            // empty, so "Data.Lookup{}" parses.
            NonTerminal.DataLookupMethodCall.Rule
                = ToTerm("Data") + Terminal.Dot + NonTerminal.DataLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + "}";

            // These three method names are repeated in EventLookupMethod and ListLookupMethod as
            // separate nonterminals, so editing one list does not change the others.
            NonTerminal.DataLookupMethod.Rule
                = ToTerm("Lookup")
                | ToTerm("LookupArray")
                | ToTerm("LookupFirstItem");                


            // Adds paging and then the exist and not-exist subqueries after the maximum number of
            // results. These must come in that order, and each may be empty.
            NonTerminal.ComplexDataLookupMethodCall.Rule
                = ToTerm("ComplexQuery") + Terminal.Dot + NonTerminal.DataLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + NonTerminal.PagingParameters + NonTerminal.ExistQueries + NonTerminal.NotExistQueries + "}";

            // The exist and not-exist lists can appear again inside this subquery, so subqueries
            // nest to any depth, but paging is not accepted inside them.
            NonTerminal.ExistQueryLookupMethodCall.Rule
                = ToTerm("ExistQuery") + Terminal.Dot + NonTerminal.DataLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + NonTerminal.ExistQueries + NonTerminal.NotExistQueries + "}";

            NonTerminal.ExistQueries.Rule
                = MakeStarRule(NonTerminal.ExistQueries, null, NonTerminal.ExistQueryLookupMethodCall);

            // This mirrors ExistQueryLookupMethodCall, with the NotExistQuery keyword.
            NonTerminal.NotExistQueryLookupMethodCall.Rule
                = ToTerm("NotExistQuery") + Terminal.Dot + NonTerminal.DataLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + NonTerminal.ExistQueries + NonTerminal.NotExistQueries + "}";

            NonTerminal.NotExistQueries.Rule
                = MakeStarRule(NonTerminal.NotExistQueries, null, NonTerminal.NotExistQueryLookupMethodCall);

            // This starts with the same tokens as ComplexDataLookupMethodCall up to
            // MaximumNumberOfResults. Whether JoinQueryTerm or the paging, exist or closing part
            // comes next decides which rule applies. This join form has no paging or exist
            // subqueries, and its tail ends with two CloseBracketTerm tokens.
            NonTerminal.JoinDataLookupMethodCall.Rule
                = ToTerm("ComplexQuery") + Terminal.Dot + NonTerminal.DataLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + Terminal.JoinQueryTerm + Terminal.OpenBracketTerm + NonTerminal.JoinQueries + NonTerminal.ColumnsLookupMethodCall + Terminal.CloseBracketTerm + Terminal.CloseBracketTerm;

            NonTerminal.JoinQueries.Rule
                = MakeStarRule(NonTerminal.JoinQueries, null, NonTerminal.JoinQuery);

            // Each join is JoinTerm followed by its own bracketed search criteria.
            NonTerminal.JoinQuery.Rule
                = Terminal.JoinTerm + Terminal.OpenBracketTerm + NonTerminal.SearchCriteriaExpressions + Terminal.CloseBracketTerm;

            NonTerminal.Columns.Rule
                = MakeStarRule(NonTerminal.Columns, null, NonTerminal.Column);

            // The columns block is optional. When present, it lists Column entries with no
            // separator.
            NonTerminal.ColumnsLookupMethodCall.Rule
                = Terminal.ColumnsTerm + Terminal.OpenBracketTerm + NonTerminal.Columns + Terminal.CloseBracketTerm
                | Empty;

            // A column is a name, optionally followed by a comma and a single identifier. The
            // comma here belongs to the column, not to the list.
            NonTerminal.Column.Rule
                = NonTerminal.QualifiedName
                | NonTerminal.QualifiedName + Terminal.CommaTerm + Terminal.Identifier;

            // The layout is the same as DataLookupMethodCall, led by EventTerm.
            NonTerminal.EventLookupMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + NonTerminal.EventLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + "}";

            NonTerminal.EventLookupMethod.Rule
                = ToTerm("Lookup")
                | ToTerm("LookupArray")
                | ToTerm("LookupFirstItem");

            // The layout is the same as DataLookupMethodCall, led by the "List" keyword.
            NonTerminal.ListLookupMethodCall.Rule
                = ToTerm("List") + Terminal.Dot + NonTerminal.ListLookupMethod + "{" + NonTerminal.SearchCriteriaExpressions + NonTerminal.OrderBy + NonTerminal.DynamicOrderBy + NonTerminal.MaximumNumberOfResults + "}";

            NonTerminal.ListLookupMethod.Rule
                = ToTerm("Lookup")
                | ToTerm("LookupArray")
                | ToTerm("LookupFirstItem");

            // There are four criterion forms: name, operator and value; a boolean method call; or
            // IsA or IsNotA followed by a value. Here the right-hand side is an InitializerValue,
            // so unlike BooleanExpression it can be a lookup or an arithmetic expression.
            NonTerminal.SearchCriteriaExpression.Rule
                = (NonTerminal.QualifiedName + NonTerminal.BooleanOperator + NonTerminal.InitializerValue)
                | NonTerminal.BooleanMethodCall
                | ToTerm("IsA") + NonTerminal.InitializerValue
                | ToTerm("IsNotA") + NonTerminal.InitializerValue;

            // Criteria follow each other with no separator, and zero criteria is allowed.
            NonTerminal.SearchCriteriaExpressions.Rule
                = MakeStarRule(NonTerminal.SearchCriteriaExpressions, null, NonTerminal.SearchCriteriaExpression);

            // OrderBy is optional. When present, its brackets hold zero or more sort assignments.
            NonTerminal.OrderBy.Rule
                = ToTerm("OrderBy") + Terminal.OpenBracketTerm + NonTerminal.SortAssignments + Terminal.CloseBracketTerm
                | Empty
                ;

            NonTerminal.SortAssignments.Rule
                = MakeStarRule(NonTerminal.SortAssignments, null, NonTerminal.SortAssignment);

            // Each sort assignment is a name, a comma, and one of the two fixed direction
            // keywords.
            NonTerminal.SortAssignment.Rule
                = NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.OrderByDirection;

            // Optional like OrderBy. It uses name pairs instead of a fixed direction keyword.
            NonTerminal.DynamicOrderBy.Rule
                = Terminal.DynamicOrderByTerm + Terminal.OpenBracketTerm + NonTerminal.DynamicSortAssignments + Terminal.CloseBracketTerm
                | Empty;                

            // Each direction is a single key term whose text includes the dot, so the whole
            // "Direction.Ascending" is one token.
            NonTerminal.OrderByDirection.Rule
                = ToTerm("Direction.Ascending")
                | ToTerm("Direction.Descending");

            NonTerminal.DynamicSortAssignments.Rule
                = MakeStarRule(NonTerminal.DynamicSortAssignments, null, NonTerminal.DynamicSortAssignment);

            // The second element is a QualifiedName, so the direction comes from a named value
            // instead of a fixed keyword.
            NonTerminal.DynamicSortAssignment.Rule
                = NonTerminal.QualifiedName + Terminal.CommaTerm + NonTerminal.QualifiedName;

            // When present, the limit is a single SimpleParameterValue after
            // MaximumNumberOfResultsTerm.
            NonTerminal.MaximumNumberOfResults.Rule
                = Terminal.MaximumNumberOfResultsTerm + NonTerminal.SimpleParameterValue
                | Empty;

            // Page number and page size come as a pair in this order, or not at all. One without
            // the other does not match.
            NonTerminal.PagingParameters.Rule
                = ToTerm("Paging.PageNumber") + NonTerminal.SimpleParameterValue + ToTerm("Paging.PageSize") + NonTerminal.SimpleParameterValue
                | Empty;

            // There are three forms: no parentheses at all, one ParameterValue, or two
            // ParameterValues. They use OpenParenthesesTerm and CloseParenthesesTerm, which are
            // separate Terminal members from the OpenParenthesisTerm used by most other calls.
            NonTerminal.DateMethodCall.Rule 
                = Terminal.DateTerm + Terminal.Dot + NonTerminal.DateMethod
                | Terminal.DateTerm + Terminal.Dot + NonTerminal.DateMethod + Terminal.OpenParenthesesTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesesTerm
                | Terminal.DateTerm + Terminal.Dot + NonTerminal.DateMethod + Terminal.OpenParenthesesTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesesTerm;

            NonTerminal.DateMethod.Rule
                = Terminal.TodayTerm
                | Terminal.NowTerm
                | Terminal.SystemDateTerm
                | Terminal.MonthTerm
                | Terminal.DayTerm
                | Terminal.YearTerm
                | Terminal.NumberOfDaysInYearTerm
                | Terminal.NumberOfDaysInMonthTerm
                | Terminal.DayOfWeekTerm;

            // This always takes two arguments. The method set is separate from DateMethod, so a
            // DateMethod name with two arguments matches DateMethodCall instead.
            NonTerminal.DateMathMethodCall.Rule
                = Terminal.DateTerm + Terminal.Dot + NonTerminal.DateMathMethod + Terminal.OpenParenthesesTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesesTerm;

            // MinimumOfTerm and MaximumOfTerm also appear in DecimalMethod, so after "Date." they
            // are date math, and after "Decimal." they are decimal methods.
            NonTerminal.DateMathMethod.Rule
                = Terminal.YearsBetweenTerm
                | Terminal.MonthsBetweenTerm
                | Terminal.WeeksBetweenTerm
                | Terminal.DaysBetweenTerm
                | Terminal.HoursBetweenTerm
                | Terminal.MinutesBetweenTerm
                | Terminal.MinimumOfTerm
                | Terminal.MaximumOfTerm;

            // Decimal methods take two arguments or one. The grammar does not check which methods
            // need which count.
            NonTerminal.DecimalMethodCall.Rule
                = Terminal.DecimalTerm + Terminal.Dot + NonTerminal.DecimalMethod + Terminal.OpenParenthesesTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesesTerm
                | Terminal.DecimalTerm + Terminal.Dot + NonTerminal.DecimalMethod + Terminal.OpenParenthesesTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesesTerm;

            NonTerminal.DecimalMethod.Rule
                = Terminal.MaximumOfTerm
                | Terminal.MinimumOfTerm
                | Terminal.RoundTerm
                | Terminal.PowerOfTerm
                | Terminal.ModulusOfTerm
                | Terminal.AbsoluteValueOfTerm
                | Terminal.CeilingTerm
                | Terminal.FloorTerm
                | Terminal.NaturalLogTerm
                | Terminal.TruncateTerm
                ;

            // The method name comes from DecimalMethod and only the one-argument form exists. For
            // example, "Integer.Round(x)" parses, while two-argument calls after "Integer." do
            // not.
            NonTerminal.IntegerMethodCall.Rule
                = Terminal.IntegerTerm + Terminal.Dot + NonTerminal.DecimalMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.IntegerMethod.Rule
                = ToTerm("AbsoluteValueOf");


            // Each conversion takes exactly one ParameterValue, which may be left blank.
            NonTerminal.ConvertMethodCall.Rule
                = Terminal.ConvertTerm + Terminal.Dot + NonTerminal.ConvertMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.ConvertMethod.Rule
                = Terminal.ToTextTerm
                | Terminal.ToCurrencyTerm
                | Terminal.ToIntegerTerm
                | Terminal.ToDateTerm
                | Terminal.ToDecimalTerm
                | Terminal.ToBase64TextTerm
                ;

            NonTerminal.RandomMethodCall.Rule
                = Terminal.RandomTerm + Terminal.Dot + NonTerminal.RandomMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            // The method is named by the IntegerTerm or TextTerm terminals themselves.
            NonTerminal.RandomMethod.Rule
                = Terminal.IntegerTerm
                | Terminal.TextTerm;

            // The second argument is either a general InitializerValue or a GenericList type such
            // as a List with one type argument. The first argument is a ParameterValue.
            NonTerminal.ListMethodCall.Rule
                = Terminal.ListTerm + Terminal.Dot + NonTerminal.ListMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.InitializerValue + Terminal.CloseParenthesisTerm
                | Terminal.ListTerm + Terminal.Dot + NonTerminal.ListMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.GenericList + Terminal.CloseParenthesisTerm;

            // This is the same as ListMethodCall with a required third QualifiedName argument
            // after another comma.
            NonTerminal.EntityListMethodCall.Rule
                = Terminal.EntityListTerm + Terminal.Dot + NonTerminal.ListMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.InitializerValue + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm
                | Terminal.EntityListTerm + Terminal.Dot + NonTerminal.ListMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.GenericList + Terminal.CommaTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm;

            // This set is shared by ListMethodCall and EntityListMethodCall, so adding a method
            // here makes it valid for both.
            NonTerminal.ListMethod.Rule
                = Terminal.AddTerm
                | Terminal.ClearTerm
                | Terminal.AddRangeTerm
                | Terminal.MergeTerm
                | Terminal.MergeRangeTerm
                | Terminal.CastTerm
                | Terminal.SumTerm
                | Terminal.RemoveTerm
                | Terminal.ReplaceTerm
                | Terminal.ExistsTerm
                | Terminal.DistinctTerm;

            // Both the object and the argument are bare Identifiers, so dotted names are not
            // accepted on either side.
            NonTerminal.TestMethodCall.Rule
                = Terminal.Identifier + Terminal.Dot + NonTerminal.TestMethod + Terminal.OpenParenthesisTerm + Terminal.Identifier + Terminal.CloseParenthesisTerm;

            NonTerminal.TestMethod.Rule
                = Terminal.IsTrueTerm
                | Terminal.IsFalseTerm;

            // There are eight forms. The two Loop checks take no parentheses. IsMissing and
            // IsNotMissing take one name. Validation.ContainsError and ContainsNoError take one
            // name. The last three are the text and nullable comparison calls defined below.
            NonTerminal.BooleanMethodCall.Rule
                = ToTerm("Loop") + Terminal.Dot + ToTerm("IsOnLastItem")
                | ToTerm("Loop") + Terminal.Dot + ToTerm("IsNotOnLastItem")
                | NonTerminal.BooleanMethod + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm
                | Terminal.ValidationTerm + Terminal.Dot + Terminal.ContainsErrorTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm
                | Terminal.ValidationTerm + Terminal.Dot + Terminal.ContainsNoErrorTerm + Terminal.OpenParenthesisTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesisTerm
                | NonTerminal.CaseInsensitiveCompareCall
                | NonTerminal.TextNullableCompareMethodCall
                | NonTerminal.NullableCompareMethodCall;

            NonTerminal.BooleanMethod.Rule
                = ToTerm("IsMissing")
                | ToTerm("IsNotMissing");

            // Both operands can themselves be BinaryOperatorExpressions, so a chain such as a op b
            // op c can group in more than one way. The RegisterOperators calls at the end of the
            // constructor settle the grouping by precedence, and ParenthesizedOperand forces it
            // explicitly.
            NonTerminal.BinaryOperatorExpression.Rule 
                = NonTerminal.ComplexBinaryOperand + NonTerminal.BinaryExpressionOperator + NonTerminal.ComplexBinaryOperand
                ;

            NonTerminal.ComplexBinaryOperand.Rule 
                = NonTerminal.BinaryOperand
                | NonTerminal.BinaryOperatorExpression
                ;

            // ParameterValue includes Empty, so a BinaryOperand can match nothing.
            NonTerminal.BinaryOperand.Rule
                = NonTerminal.ParameterValue
                | NonTerminal.ParenthesizedOperand
                ;

            // Parentheses wrap a full ComplexBinaryOperand, so grouping can nest to any depth, as
            // in (a op (b op c)).
            NonTerminal.ParenthesizedOperand.Rule
                = Terminal.OpenParenthesisTerm + NonTerminal.ComplexBinaryOperand + Terminal.CloseParenthesisTerm
                    ;

            NonTerminal.BinaryExpressionOperator.Rule
                = NonTerminal.IntegerBinaryOperator
                | NonTerminal.DecimalBinaryOperator
                | NonTerminal.DateBinaryOperator
                ;

            NonTerminal.IntegerBinaryOperator.Rule
                = ToTerm("IntegerDividedBy")
                | ToTerm("IntegerMultipliedBy")
                | ToTerm("IntegerIncreasedBy")
                | ToTerm("IntegerDecreasedBy")
                | ToTerm("IntegerPowerOf")
                ;

            // This tells Irony's AST builder not to create a node for this nonterminal. Because
            // this is a plain assignment, it replaces any flags already set on this term rather
            // than adding to them. The same holds for the decimal and date operator lines below.
            NonTerminal.IntegerBinaryOperator.Flags = TermFlags.NoAstNode;

            NonTerminal.DecimalBinaryOperator.Rule
                = ToTerm("DecimalDividedBy")
                | ToTerm("DecimalMultipliedBy")
                | ToTerm("DecimalIncreasedBy")
                | ToTerm("DecimalDecreasedBy")
                | ToTerm("DecimalPowerOf")
                | ToTerm("DecimalMaximumOf")
                ;

            NonTerminal.DecimalBinaryOperator.Flags = TermFlags.NoAstNode;

            NonTerminal.DateBinaryOperator.Rule
                = Terminal.AddYearsTerm
                | Terminal.SubtractYearsTerm
                | Terminal.AddMonthsTerm
                | Terminal.SubtractMonthsTerm
                | Terminal.AddDaysTerm
                | Terminal.SubtractDaysTerm
                | Terminal.AddHoursTerm
                | Terminal.SubtractHoursTerm
                | Terminal.AddMinutesTerm
                | Terminal.SubtractMinutesTerm
                | Terminal.AddSecondsTerm
                | Terminal.SubtractSecondsTerm
                | Terminal.AddMillisecondsTerm
                | Terminal.SubtractMillisecondsTerm
                ;

            NonTerminal.DateBinaryOperator.Flags = TermFlags.NoAstNode;

            // Both arguments are TextCompareParameterValue. The method comes from the five
            // case-insensitive comparisons.
            NonTerminal.CaseInsensitiveCompareCall.Rule
                = Terminal.TextTerm + Terminal.Dot + NonTerminal.CaseInsensitiveCompare + Terminal.OpenParenthesisTerm + NonTerminal.TextCompareParameterValue + Terminal.CommaTerm + NonTerminal.TextCompareParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.CaseInsensitiveCompare.Rule
                = Terminal.CaseInsensitiveContainsTerm
                | Terminal.CaseInsensitiveEndsWithTerm
                | Terminal.CaseInsensitiveEqualsTerm
                | Terminal.CaseInsensitiveNotEqualsTerm
                | Terminal.CaseInsensitiveStartsWithTerm
                ;

            // Only literals, names, TypeOf and text method calls are accepted, which is narrower
            // than SimpleParameterValue since it has no convert, random or date calls.
            NonTerminal.TextCompareParameterValue.Rule
                = NonTerminal.Literal | NonTerminal.QualifiedName
                | NonTerminal.TypeOf
                | NonTerminal.TextMethodCall
                ;

            // Each calendar method takes exactly two ParameterValues.
            NonTerminal.CalendarMathMethodCall.Rule
                = Terminal.CalendarTerm + Terminal.Dot + NonTerminal.CalendarMathMethod + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.CalendarMathMethod.Rule
                = Terminal.DifferenceInDaysTerm
                | Terminal.DifferenceInMonthsTerm
                | Terminal.DifferenceInYearsTerm
                ;

            // A type term chooses the kind being compared, followed by a dot, a nullable
            // operation, and exactly two ParameterValue arguments.
            NonTerminal.NullableCompareMethodCall.Rule
                = NonTerminal.NullableCompareTypes + Terminal.Dot + NonTerminal.NullableCompareOperations + Terminal.OpenParenthesisTerm + NonTerminal.ParameterValue + Terminal.CommaTerm + NonTerminal.ParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.NullableCompareTypes.Rule
                = Terminal.DateTerm
                | Terminal.DecimalTerm
                | Terminal.IntegerTerm
                | Terminal.EntityTerm
                | Terminal.EnumerationTerm
                | Terminal.CurrencyTerm
                ;

            NonTerminal.NullableCompareOperations.Rule
                = Terminal.NullableEqualsTerm
                | Terminal.NullableGreaterThanTerm
                | Terminal.NullableGreaterThanOrEqualToTerm
                | Terminal.NullableLessThanTerm
                | Terminal.NullableLessThanOrEqualToTerm
                | Terminal.NullableNotEqualsTerm
                ;

            // This starts with "Text." like CaseInsensitiveCompareCall. The operation keyword
            // after the dot decides which rule matches.
            NonTerminal.TextNullableCompareMethodCall.Rule
                = Terminal.TextTerm + Terminal.Dot + NonTerminal.TextNullableCompareOperations + Terminal.OpenParenthesisTerm + NonTerminal.TextCompareParameterValue + Terminal.CommaTerm + NonTerminal.TextCompareParameterValue + Terminal.CloseParenthesisTerm;

            NonTerminal.TextNullableCompareOperations.Rule
                = Terminal.NullableCaseInsensitiveEqualsTerm
                | Terminal.NullableCaseInsensitiveEndsWith
                | Terminal.NullableCaseInsensitiveContainsTerm
                | Terminal.NullableCaseInsensitiveStartsWith
                | Terminal.NullableCaseInsensitiveNotEqualsTerm
                ;

            // The bracketed body must hold the three data-binding assignments followed by a
            // required FieldMapBlock.
            NonTerminal.DataBindingMethodCall.Rule
                = Terminal.ListTerm + Terminal.Dot + Terminal.CreateFromTerm + Terminal.OpenBracketTerm + NonTerminal.DataBindingVariableAssignments + NonTerminal.FieldMapBlock + Terminal.CloseBracketTerm;

            // Source, ListItemType and FieldContainer must each appear once, in that fixed order.
            NonTerminal.DataBindingVariableAssignments.Rule
                = Terminal.SourceTerm + NonTerminal.DataBindingVariableAssignment + Terminal.ListItemTypeTerm + NonTerminal.DataBindingVariableAssignment + Terminal.FieldContainerTerm + NonTerminal.DataBindingVariableAssignment;

            // Each value is EqualTerm followed by either a bare Identifier or a full Data lookup
            // call.
            NonTerminal.DataBindingVariableAssignment.Rule
                = Terminal.EqualTerm + Terminal.Identifier
                | Terminal.EqualTerm + NonTerminal.DataLookupMethodCall
                ;

            // The FieldMapBlock is required in DataBindingMethodCall. Its bracketed list may be
            // empty.
            NonTerminal.FieldMapBlock.Rule
                = Terminal.FieldMapTerm + Terminal.OpenBracketTerm + NonTerminal.FieldMapParameters + Terminal.CloseBracketTerm;

            NonTerminal.FieldMapParameters.Rule
                = MakeStarRule(NonTerminal.FieldMapParameters, null, NonTerminal.FieldMapParameter);

            // Each mapping has three parts separated by commas: a name, a bare identifier, and
            // another name.
            NonTerminal.FieldMapParameter.Rule
                = NonTerminal.QualifiedName + Terminal.CommaTerm + Terminal.Identifier + Terminal.CommaTerm + NonTerminal.QualifiedName;

            // BaseTypeTerm with an identifier, then TypeTerm with an EntityFactory call, must come
            // in that order. An optional properties block follows before the closing bracket.
            NonTerminal.DynamicCreateMethodCall.Rule
                = NonTerminal.DynamicCreateMethod + Terminal.OpenBracketTerm + Terminal.BaseTypeTerm + Terminal.EqualTerm + Terminal.Identifier + Terminal.TypeTerm + Terminal.EqualTerm + NonTerminal.EntityFactoryMethodCall + NonTerminal.DynamicPropertiesBlock + Terminal.CloseBracketTerm;

            NonTerminal.DynamicCreateMethod.Rule
                = Terminal.DynamicCreateInstanceTerm
                | Terminal.DynamicCreateListTerm;

            NonTerminal.DynamicProperties.Rule
                = MakeStarRule(NonTerminal.DynamicProperties, null, NonTerminal.VariableAssignment);

            // This block is optional. When present, it holds zero or more ordinary variable
            // assignments.
            NonTerminal.DynamicPropertiesBlock.Rule
                = Terminal.PropertiesTerm + Terminal.OpenBracketTerm + NonTerminal.DynamicProperties + Terminal.CloseBracketTerm
                | Empty
                ;

            // Each retrieval method takes exactly one argument, either a Literal or a
            // QualifiedName.
            NonTerminal.RetrieveAppSettingMethodCall.Rule
                = Terminal.AppSettingTerm + Terminal.Dot + NonTerminal.RetrieveAppSettingMethods + Terminal.OpenParenthesisTerm + NonTerminal.RetrieveAppSettingParameters + Terminal.CloseParenthesisTerm;

            NonTerminal.RetrieveAppSettingParameters.Rule
                = NonTerminal.Literal | NonTerminal.QualifiedName;

            NonTerminal.RetrieveAppSettingMethods.Rule
                = Terminal.RetrieveIntegerTerm
                | Terminal.RetrieveDecimalTerm
                | Terminal.RetrieveDateTerm
                | Terminal.RetrieveTextTerm
                | Terminal.RetrieveYesNoQuestionTerm
                ;

            // Inside the brackets, EventTerm is used as the key of an assignment whose value must
            // be a Schedule or ScheduleOnEntity call. The second form adds a priority assignment
            // after it. The priority cannot come before the event.
            NonTerminal.ExecuteAsyncMethodCall.Rule
                = Terminal.EventTerm + Terminal.Dot + Terminal.ExecuteAsyncTerm + Terminal.OpenBracketTerm + Terminal.EventTerm + Terminal.EqualTerm + NonTerminal.ScheduleEventMethodCall + Terminal.CloseBracketTerm
                | Terminal.EventTerm + Terminal.Dot + Terminal.ExecuteAsyncTerm + Terminal.OpenBracketTerm + Terminal.EventTerm + Terminal.EqualTerm + NonTerminal.ScheduleEventMethodCall + Terminal.ExecutionPriorityTerm + Terminal.EqualTerm + NonTerminal.ExecutionPriorityParameter + Terminal.CloseBracketTerm
                ;

            // The priority is either a name or a literal.
            NonTerminal.ExecutionPriorityParameter.Rule
                = NonTerminal.QualifiedName
                | NonTerminal.Literal;

            // The bracketed body holds only assignments. Unlike ExecuteProcessCall, no result
            // handler is accepted.
            NonTerminal.ExecuteExternalProcessCall.Rule
                = Terminal.ExecuteExternalProcessTerm + Terminal.Dot + NonTerminal.QualifiedName + NonTerminal.ExecuteExternalProcessBody;

            NonTerminal.ExecuteExternalProcessBody.Rule
                = Terminal.OpenBracketTerm + NonTerminal.VariableAssignments + Terminal.CloseBracketTerm
                ;

            // Copy and CopyList take one QualifiedName. Like DateMethodCall, this uses the
            // OpenParenthesesTerm and CloseParenthesesTerm pair.
            NonTerminal.CopyMethodCall.Rule
                = Terminal.EntityTerm + Terminal.Dot + NonTerminal.CopyMethod + Terminal.OpenParenthesesTerm + NonTerminal.QualifiedName + Terminal.CloseParenthesesTerm;

            NonTerminal.CopyMethod.Rule
                = Terminal.CopyTerm
                | Terminal.CopyListTerm
                ;

            #endregion

            // RegisterOperators with only a precedence number uses Irony's default left
            // associativity. At level 1, "a IntegerDecreasedBy b IntegerDecreasedBy c" groups as
            // (a IntegerDecreasedBy b) IntegerDecreasedBy c.
            RegisterOperators(1, "IntegerIncreasedBy",
                "IntegerDecreasedBy",
                "DecimalIncreasedBy",
                "DecimalDecreasedBy");

            // The date operators share level 1 with IncreasedBy and DecreasedBy, so a date
            // operator mixed with those in one chain groups left to right, just as they do among
            // themselves.
            RegisterOperators(1, Terminal.AddYearsTerm.Text,
                Terminal.SubtractYearsTerm.Text,
                Terminal.AddMonthsTerm.Text,
                Terminal.SubtractMonthsTerm.Text,
                Terminal.AddDaysTerm.Text,
                Terminal.SubtractDaysTerm.Text,
                Terminal.AddHoursTerm.Text,
                Terminal.SubtractHoursTerm.Text,
                Terminal.AddMinutesTerm.Text,
                Terminal.SubtractMinutesTerm.Text,
                Terminal.AddSecondsTerm.Text,
                Terminal.SubtractSecondsTerm.Text,
                Terminal.AddMillisecondsTerm.Text,
                Terminal.SubtractMillisecondsTerm.Text);


            // Level 2 binds tighter than level 1. For example, "a IntegerIncreasedBy b
            // IntegerMultipliedBy c" groups as a IntegerIncreasedBy (b IntegerMultipliedBy c).
            RegisterOperators(2, "IntegerDividedBy",
                "IntegerMultipliedBy",
                 "DecimalDividedBy",
                 "DecimalMultipliedBy");


            // Level 3 binds tightest. For example, "x DecimalMultipliedBy y DecimalPowerOf z"
            // groups as x DecimalMultipliedBy (y DecimalPowerOf z), and DecimalMaximumOf groups
            // the same way. Operators in the three binary-operator rules that are not registered
            // anywhere get no precedence from this constructor.
            RegisterOperators(3,
                "IntegerPowerOf",
                "DecimalPowerOf",
                "DecimalMaximumOf");

			// Sets ProcessRoot as the start symbol, so parsing always begins by choosing one of
			// the eleven process kinds.
			Root = NonTerminal.ProcessRoot;
		}
	}
}
