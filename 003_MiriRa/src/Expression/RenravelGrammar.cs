/*
 * Defines the LL grammar that turns a token stream into an expression tree of comparisons,
 * arithmetic, timespans, member access chains, function calls and enumeration references. One
 * instance is built in the static constructor and shared through Current. The private constructor
 * declares terminals by token id, declares nonterminals, attaches lookahead callbacks, and then
 * wires each production to the AST node it builds. Precedence runs downward from the root: at most
 * one relational comparison, then additive, then multiplicative, then an optional date unit
 * suffix, then primary operands. Several rules can start with the same token, so the callbacks at
 * the bottom peek two tokens ahead to tell a plain name from a function call, an enumeration or a
 * property chain.
 */
using System;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;

namespace MiriRa.Expression
{
	/// <summary>
	/// Represents a LL Parser grammar.
	/// </summary>
	public class RenravelGrammar : Grammar
	{
		/// <summary>
		/// Backing field for Current. It is assigned only through the private setter, and only the
		/// static constructor calls that setter.
		/// </summary>
		private static RenravelGrammar _current;

		/// <summary>
		/// Gets the shared instance of the grammar.
		/// </summary>
		public static RenravelGrammar Current
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _current;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set
			{
				_current = value;
			}
		}

		/// <summary>
		/// The static constructor runs before any static member is first used, so a caller outside
		/// the class that reads Current always gets the instance built here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static RenravelGrammar()
		{
			Current = new RenravelGrammar();
		}
		/// <summary>
		/// The constructor is private, so the only instance is the one made by the static
		/// constructor. Terminals, nonterminals and callbacks are all created before any production
		/// refers to them, because the productions are assembled from these local objects.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private RenravelGrammar()
			:		base("Simple")
		{
			// Create terminals
			Terminal _Number = new Terminal(19, "Number") { ErrorAlias = "Number" };
			// The first argument of each Terminal is the token id it matches, and ErrorAlias is
			// the text used in parse error messages. The callbacks below compare raw ids (9, 2,
			// 41, 42 and the date unit ids) against these same numbers, so renumbering a terminal
			// means updating them as well.
			Terminal _Identifier = new Terminal(9, "Identifier") { ErrorAlias = "Identifier" };
			Terminal _Addition = new Terminal(13, "Addition") { ErrorAlias = "'+'" };
			Terminal _Subtraction = new Terminal(14, "Subtraction") { ErrorAlias = "'-'" };
			Terminal _Multiplication = new Terminal(15, "Multiplication") { ErrorAlias = "'*'" };
			Terminal _Division = new Terminal(16, "Division") { ErrorAlias = "'/'" };
			Terminal _OpenParenthesis = new Terminal(2, "OpenParenthesis") { ErrorAlias = "'('" };
			Terminal _CloseParenthesis = new Terminal(3, "CloseParenthesis") { ErrorAlias = "')'" };
			Terminal _Comma = new Terminal(17, "Comma") { ErrorAlias = "','" };
			Terminal _Day = new Terminal(27, "Day") { ErrorAlias = "Day" };
			Terminal _Days = new Terminal(28, "Days") { ErrorAlias = "Days" };
			Terminal _Month = new Terminal(29, "Month") { ErrorAlias = "Month" };
			Terminal _Months = new Terminal(30, "Months") { ErrorAlias = "Months" };
			Terminal _Year = new Terminal(31, "Year") { ErrorAlias = "Year" };
			Terminal _Years = new Terminal(32, "Years") { ErrorAlias = "Years" };
			Terminal _Hours = new Terminal(60, "Hours") { ErrorAlias = "Hours" };
			Terminal _Minutes = new Terminal(61, "Minutes") { ErrorAlias = "Minutes" };
			Terminal _Seconds = new Terminal(62, "Seconds") { ErrorAlias = "Seconds" };
			Terminal _Milliseconds = new Terminal(63, "Milliseconds") { ErrorAlias = "Milliseconds" };
			// Relational operators come in pairs: each plain operator has an Optional counterpart
			// with its own token id and its own OperatorType value in RelationalOperator.
			Terminal _IsEqualTo = new Terminal(10) { ErrorAlias = "IsEqualTo" };
			Terminal _IsEqualToOptional = new Terminal(51) { ErrorAlias = "IsEqualToOptional" };
			Terminal _IsNotEqualTo = new Terminal(11) { ErrorAlias = "IsNotEqualTo" };
			Terminal _IsNotEqualToOptional = new Terminal(52) { ErrorAlias = "IsNotEqualToOptional" };
			Terminal _IsGreaterThan = new Terminal(33) { ErrorAlias = "IsGreaterThan" };
			Terminal _IsGreaterThanOptional = new Terminal(53) { ErrorAlias = "IsGreaterThanOptional" };
			Terminal _IsLessThan = new Terminal(35) { ErrorAlias = "IsLessThan" };
			Terminal _IsLessThanOptional = new Terminal(55) { ErrorAlias = "IsLessThanOptional" };
			Terminal _IsGreaterThanOrEqualTo = new Terminal(34) { ErrorAlias = "IsGreaterThanOrEqualTo" };
			Terminal _IsGreaterThanOrEqualToOptional = new Terminal(54) { ErrorAlias = "IsGreaterThanOrEqualToOptional" };
			Terminal _IsLessThanOrEqualTo = new Terminal(36) { ErrorAlias = "IsLessThanOrEqualTo" };
			Terminal _IsLessThanOrEqualToOptional = new Terminal(56) { ErrorAlias = "IsLessThanOrEqualToOptional" };
			Terminal _StartsWith = new Terminal(37) { ErrorAlias = "StartsWith" };
			Terminal _StartsWithOptional = new Terminal(58) { ErrorAlias = "StartsWithOptional" };
			Terminal _EndsWith = new Terminal(38) { ErrorAlias = "EndsWith" };
			Terminal _EndsWithOptional = new Terminal(59) { ErrorAlias = "EndsWithOptional" };
			Terminal _Contains = new Terminal(39) { ErrorAlias = "Contains" };
			Terminal _ContainsOptional = new Terminal(57) { ErrorAlias = "ContainsOptional" };
			Terminal _StringLiteral = new Terminal(40) { ErrorAlias = "Literal string" };
			Terminal _ReferenceSeparator = new Terminal(41) { ErrorAlias = "." };
			Terminal _DictionarySeparator = new Terminal(42) { ErrorAlias = ":" };
			Terminal _Date = new Terminal(43) { ErrorAlias = "Date" };
			Terminal _Decimal = new Terminal(44) { ErrorAlias = "Decimal" };
			Terminal _BuiltInTypeText = new Terminal(45) { ErrorAlias = "Text" };
			Terminal _BuiltInTypeList = new Terminal(46) { ErrorAlias = "List" };
			// The Views, TranslationKeys, Resources and ValidationResult tokens are used only as
			// the root of a SystemEnumerationExpression. Date, Decimal, Text and List make up
			// BuiltInType.
			Terminal _BuiltInTypeViews = new Terminal(47) { ErrorAlias = "Views" };
			Terminal _BuiltInTypeTranslationKey = new Terminal(48) { ErrorAlias = "TranslationKeys" };
			Terminal _BuiltInTypeResource = new Terminal(49) { ErrorAlias = "Resources" };
			Terminal _BuiltInTypeValidationResult = new Terminal(50) { ErrorAlias = "ValidationResult" };
			
			// Create ENBF rules
			NonTerminal _RootExpression = new NonTerminal("Compilation unit");
			NonTerminal _RelationalExpression = new NonTerminal("RelationalExpression");
			NonTerminal _RelationalOperator = new NonTerminal("RelationalOperator");
			NonTerminal _AdditiveExpression = new NonTerminal("AdditiveExpression");
			NonTerminal _MultiplicativeExpression = new NonTerminal("MultiplicativeExpression");
			NonTerminal _PrimaryExpression = new NonTerminal("PrimaryExpression");
			NonTerminal _NumberExpression = new NonTerminal("NumberExpression");
			NonTerminal _ParenthesizedExpression = new NonTerminal("ParenthesizedExpression");
			NonTerminal _FunctionCallParameters = new NonTerminal("FunctionCallParameters");
			NonTerminal _Parameter = new NonTerminal("Parameter");
			NonTerminal _SimpleName = new NonTerminal("SimpleName");
			NonTerminal _DateUnit = new NonTerminal("DateUnit");
			NonTerminal _DateExpression = new NonTerminal("DateExpression");
			NonTerminal _LiteralStringExpression = new NonTerminal("LiteralStringExpression");
			NonTerminal _MemberEnabledExpression = new NonTerminal("MemberEnabledExpression");
			NonTerminal _MemberAccessExpression = new NonTerminal("MemberAccessExpression");
			NonTerminal _FunctionCallExpression = new NonTerminal("FunctionCallExpression");
			NonTerminal _PropertyChain = new NonTerminal("PropertyChain");
			NonTerminal _EnumerationExpression = new NonTerminal("EnumerationExpression");
			NonTerminal _BuiltInType = new NonTerminal("BuiltInType");
			NonTerminal _BuiltInTypeFunctionCall = new NonTerminal("BuiltInTypeFunctionCall");
			NonTerminal _SystemEnumerationExpressionRoot = new NonTerminal("SystemEnumerationExpressionRoot");
			NonTerminal _SystemEnumerationExpressionTail = new NonTerminal("SystemEnumerationExpressionTail");
			NonTerminal _SystemEnumerationExpression = new NonTerminal("SystemEnumerationExpression");
			NonTerminal _NegatedNumberExpression = new NonTerminal("NegatedNumberExpression");
			_FunctionCallExpression.CanMatchCallback = new ParserCanMatchCallback(IsFunctionCallStart);
			// A name is rejected when an Identifier is followed by '(' or ':', which leaves those
			// inputs to FunctionCallExpression and EnumerationExpression.
			_SimpleName.CanMatchCallback = new ParserCanMatchCallback(IsSimpleNameStart);
			_EnumerationExpression.CanMatchCallback = new ParserCanMatchCallback(IsEnumerationStart);
			_PropertyChain.CanMatchCallback = new ParserCanMatchCallback(IsPropertyChainStart);
			_BuiltInTypeFunctionCall.CanMatchCallback = new ParserCanMatchCallback(IsFunctionCallStart);
			
			// Parsing starts at the Compilation unit rule, whose AST is just the relational
			// expression beneath it.
			Root = _RootExpression;
			
			// Define rules
			_RootExpression.Production =  _RelationalExpression.SetLabel("exp") > AstFrom("exp");
			
			// At most one comparison is allowed, because neither side recurses into
			// RelationalExpression. Through AstConditional, a lone operand is passed up unchanged,
			// while an operand, an operator and a second operand yield a BinaryOperatorExpression
			// with OperatorType and both sides set. OnErrorContinue lets parsing go on after a
			// malformed right side.
			_RelationalExpression.Production = _AdditiveExpression.SetLabel("leftexp") + ((_RelationalOperator.SetLabel("op") + _AdditiveExpression.SetLabel("rightexp")).OnErrorContinue()).Optional() > AstConditional<BinaryOperatorExpression>(AstFrom("leftexp"), AstFrom("rightexp")).SetProperty<OperatorType>(expr => expr.OperatorType, AstFrom("op")).SetProperty<Expression>(expr => expr.AstLeftExpression, AstFrom("leftexp")).SetProperty<Expression>(expr => expr.AstRightExpression, AstFrom("rightexp"));
			
			// Each alternative emits the string form of an OperatorType member, and the
			// SetProperty<OperatorType> in RelationalExpression turns it back into the enum.
			// Adding an operator needs a terminal, an alternative here and a matching enum member.
			_RelationalOperator.Production = (_IsEqualTo > Ast(Convert.ToString(OperatorType.Equality)) | _IsEqualToOptional > Ast(Convert.ToString(OperatorType.OptionalEquality)) | _IsNotEqualTo > Ast(Convert.ToString(OperatorType.Inequality)) | _IsNotEqualToOptional > Ast(Convert.ToString(OperatorType.OptionalInequality)) | _IsGreaterThan > Ast(Convert.ToString(OperatorType.GreaterThan)) | _IsGreaterThanOptional > Ast(Convert.ToString(OperatorType.OptionalGreaterThan)) | _IsLessThan > Ast(Convert.ToString(OperatorType.LessThan)) | _IsLessThanOptional > Ast(Convert.ToString(OperatorType.OptionalLessThan)) | _IsGreaterThanOrEqualTo > Ast(Convert.ToString(OperatorType.GreaterThanOrEqualTo)) | _IsGreaterThanOrEqualToOptional > Ast(Convert.ToString(OperatorType.OptionalGreaterThanOrEqualTo)) | _IsLessThanOrEqualTo > Ast(Convert.ToString(OperatorType.LessThanOrEqualTo)) | _IsLessThanOrEqualToOptional > Ast(Convert.ToString(OperatorType.OptionalLessThanOrEqualTo)) | _StartsWith > Ast(Convert.ToString(OperatorType.StartsWith)) | _StartsWithOptional > Ast(Convert.ToString(OperatorType.OptionalStartsWith)) | _EndsWith > Ast(Convert.ToString(OperatorType.EndsWith)) | _EndsWithOptional > Ast(Convert.ToString(OperatorType.OptionalEndsWith)) | _Contains > Ast(Convert.ToString(OperatorType.Contains)) | _ContainsOptional > Ast(Convert.ToString(OperatorType.OptionalContains))).SetLabel("op") > AstFrom("op");
			
			// The inner rule is AdditiveExpression, not RelationalExpression, so a comparison
			// cannot appear inside parentheses. A missing ')' is reported, but parsing continues.
			_ParenthesizedExpression.Production = _OpenParenthesis + _AdditiveExpression.SetLabel("exp") + _CloseParenthesis.OnErrorContinue() > Ast<ParenthesizedExpression>().SetProperty<Expression>(expr => expr.AstChildExpression, AstFrom("exp"));
			
			// The rule is right-recursive; the left associativity builder regroups its result so
			// "a - b - c" groups as (a - b) - c.
			_AdditiveExpression.Production = _MultiplicativeExpression.SetLabel("leftexp") + ((_Addition > Ast(Convert.ToString(OperatorType.Addition)) | _Subtraction > Ast(Convert.ToString(OperatorType.Subtraction))).SetLabel("op") + _AdditiveExpression.SetLabel("rightexp")).OnErrorContinue().Optional() > AstLeftAssociativity<Expression, BinaryOperatorExpression>(AstConditional<BinaryOperatorExpression>(AstFrom("leftexp"), AstFrom("rightexp")).SetProperty<OperatorType>(expr => expr.OperatorType, AstFrom("op")).SetProperty<Expression>(expr => expr.AstLeftExpression, AstFrom("leftexp")).SetProperty<Expression>(expr => expr.AstRightExpression, AstFrom("rightexp")), expr => expr.AstLeftExpression, expr => expr.AstRightExpression, (expr, right) => right.OperatorType == OperatorType.Addition || right.OperatorType == OperatorType.Subtraction);
			
			// Same shape as the additive rule, so "a / b / c" groups as (a / b) / c.
			_MultiplicativeExpression.Production = _DateExpression.SetLabel("leftexp") + ((_Multiplication > Ast(Convert.ToString(OperatorType.Multiplication)) | _Division > Ast(Convert.ToString(OperatorType.Division))).SetLabel("op") + _MultiplicativeExpression.SetLabel("rightexp").OnErrorContinue()).Optional() > AstLeftAssociativity<Expression, BinaryOperatorExpression>(AstConditional<BinaryOperatorExpression>(AstFrom("leftexp"), AstFrom("rightexp")).SetProperty<OperatorType>(expr => expr.OperatorType, AstFrom("op")).SetProperty<Expression>(expr => expr.AstLeftExpression, AstFrom("leftexp")).SetProperty<Expression>(expr => expr.AstRightExpression, AstFrom("rightexp")), expr => expr.AstLeftExpression, expr => expr.AstRightExpression, (expr, right) => right.OperatorType == OperatorType.Multiplication || right.OperatorType == OperatorType.Division);
			
			// An optional date unit after a primary operand wraps that operand in a
			// TimespanExpression, whose TimespanType comes from the unit name. For example, "3
			// Days" gives TimespanExpression(Days, LiteralExpression "3"), and without a unit the
			// operand passes through. Because this rule sits below multiplication, "2 * 3 Days"
			// multiplies 2 by the timespan.
			_DateExpression.Production = _PrimaryExpression.SetLabel("exp") + _DateUnit.SetLabel("op").Optional() > AstConditional<TimespanExpression>(AstFrom<Expression>("exp"), AstFrom("op")).SetProperty<TimespanType>(expr => expr.TimespanType, AstFrom("op")).SetProperty<Expression>(expr => expr.AstExpression, AstFrom("exp"));
			// Each unit yields its own name as text, and that text must match a TimespanType
			// member for the conversion in DateExpression. Plural and singular forms are kept as
			// separate alternatives.
			_DateUnit.Production = _Years > Ast("Years") | _Year > Ast("Year") | _Days > Ast("Days") | _Day > Ast("Day") | _Months > Ast("Months") | _Month > Ast("Month") | _Hours > Ast("Hours") | _Minutes > Ast("Minutes") | _Seconds > Ast("Seconds") | _Milliseconds > Ast("Milliseconds");
			
			// Several of these alternatives can begin with an Identifier, so the CanMatch
			// callbacks attached in the constructor decide which one applies.
			_PrimaryExpression.Production = _NegatedNumberExpression.SetLabel("exp") > AstFrom("exp") | _MemberAccessExpression.SetLabel("exp") > AstFrom("exp") | _LiteralStringExpression.SetLabel("exp") > AstFrom("exp") | _ParenthesizedExpression.SetLabel("exp") > AstFrom("exp") | _FunctionCallExpression.SetLabel("exp") > AstFrom("exp") | _BuiltInTypeFunctionCall.SetLabel("exp") > AstFrom("exp") | _SystemEnumerationExpression.SetLabel("exp") > AstFrom("exp");
			// Name takes the identifier text, and the arguments are the children of the
			// FunctionArgumentList node built by FunctionCallParameters. So "f()" gets no
			// arguments and "f(a, 'x', -2)" gets three.
			_FunctionCallExpression.Production = _Identifier.SetLabel("name") + _OpenParenthesis + _FunctionCallParameters.SetLabel("args").Optional() + _CloseParenthesis.OnErrorContinue() > Ast<FunctionCallExpression>().SetProperty<string>(expr => expr.Name, AstFrom("name")).AddToCollectionProperty<Expression>(expr => expr.AstArguments, AstChildrenFrom("args"));
			
			// Builds one FunctionArgumentList node from the first parameter plus each
			// comma-prefixed parameter, in source order.
			_FunctionCallParameters.Production = _Parameter.SetLabel("exp") + ((_Comma + _Parameter.SetLabel("exp") > AstFrom("exp")).ZeroOrMore()).SetLabel("moreexps") > Ast("FunctionArgumentList", AstFrom("exp"), AstChildrenFrom("moreexps"));
			
			// Arguments are limited to these four forms, so arithmetic, parentheses, comparisons
			// and timespans are not accepted as an argument. For example, "f(1 + 2)" does not
			// parse as a call with one argument.
			_Parameter.Production = _LiteralStringExpression.SetLabel("exp") > AstFrom("exp") | _NegatedNumberExpression.SetLabel("exp") > AstFrom("exp") | _MemberAccessExpression.SetLabel("exp") > AstFrom("exp") | _BuiltInTypeFunctionCall.SetLabel("exp") > AstFrom("exp");
			// Built from a root keyword, a ':' and a member access. For "<root>:a.b", AstRoot is
			// the root keyword and AstPropertyChain is the member access for a.b.
			_SystemEnumerationExpression.Production = _SystemEnumerationExpressionRoot.SetLabel("owner") + _SystemEnumerationExpressionTail.SetLabel("property") > Ast<SystemEnumerationExpression>().SetProperty<IdentifierExpression>(expr => expr.AstRoot, AstFrom("owner")).SetProperty<MemberAccessComponent>(expr => expr.AstPropertyChain, AstFrom("property"));
			
			// Each of the four root keywords becomes an IdentifierExpression that holds the token
			// text, with IsRoot set.
			_SystemEnumerationExpressionRoot.Production = _BuiltInTypeViews.SetLabel("root") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("root")).SetProperty<bool>(expr => expr.IsRoot, true) | _BuiltInTypeTranslationKey.SetLabel("root") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("root")).SetProperty<bool>(expr => expr.IsRoot, true) | _BuiltInTypeResource.SetLabel("root") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("root")).SetProperty<bool>(expr => expr.IsRoot, true) | _BuiltInTypeValidationResult.SetLabel("root") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("root")).SetProperty<bool>(expr => expr.IsRoot, true);
			
			// The tail drops the ':' and yields only the member access that follows it.
			_SystemEnumerationExpressionTail.Production =  _DictionarySeparator + _MemberAccessExpression.SetLabel("exp") > AstFrom("exp");
			
			// With no chain, the owner passes through as is. With a chain, a
			// MemberAccessExpression holds the owner, marked IsRoot, as AstOwner and the chain as
			// AstMember. For example, "a.b.c" gives MemberAccess(a, MemberAccess(b, c)).
			_MemberAccessExpression.Production = _MemberEnabledExpression.SetLabel("owner") + _PropertyChain.SetLabel("property").Optional() > AstConditional<MemberAccessExpression>(AstFrom("owner"), AstFrom("property")).SetProperty<MemberAccessComponent>(expr => expr.AstOwner, AstFrom<IMemberAccessComponent>("owner").SetProperty<bool>(exp => exp.IsRoot, true)).SetProperty<MemberAccessComponent>(expr => expr.AstMember, AstFrom("property"));
			
			// Each step consumes a '.' and then takes one of two forms. A function call ends the
			// chain; a simple name may be followed by more chain, nested to the right. So in
			// "a.b.f()" the call f() is the last link, under MemberAccess(b, f()).
			_PropertyChain.Production = _ReferenceSeparator + (_FunctionCallExpression.SetLabel("func") > AstFrom("func") | _SimpleName.SetLabel("prop") + _PropertyChain.SetLabel("chain").Optional().OnErrorContinue() > AstConditional<MemberAccessExpression>(AstFrom("prop"), AstFrom("chain")).SetProperty<MemberAccessComponent>(exp => exp.AstOwner, AstFrom("prop")).SetProperty<MemberAccessComponent>(exp => exp.AstMember, AstFrom("chain"))).SetLabel("test") > AstFrom("test");
			
			// An owner is a plain name, an enumeration reference or a built-in type keyword; the
			// callbacks on SimpleName and EnumerationExpression keep the first two apart.
			_MemberEnabledExpression.Production = _SimpleName.SetLabel("exp") > AstFrom("exp") | _EnumerationExpression.SetLabel("exp") > AstFrom("exp") | _BuiltInType.SetLabel("exp") > AstFrom("exp");
			
			// A built-in type followed by '.' and a call becomes a MemberAccessExpression, with
			// the type as the root owner and the call as the member.
			_BuiltInTypeFunctionCall.Production = _BuiltInType.SetLabel("owner") + _ReferenceSeparator + _FunctionCallExpression.SetLabel("func") > AstConditional<MemberAccessExpression>(AstFrom("owner"), AstFrom("func")).SetProperty<MemberAccessComponent>(expr => expr.AstOwner, AstFrom<IMemberAccessComponent>("owner").SetProperty<bool>(exp => exp.IsRoot, true)).SetProperty<MemberAccessComponent>(expr => expr.AstMember, AstFrom("func"));
			
			// Holds the token text as StringValue. IsRoot is not set here; the member access rules
			// set it when they use the type as an owner.
			_BuiltInType.Production = _Date.SetLabel("name") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name")) | _Decimal.SetLabel("name") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name")) | _BuiltInTypeText.SetLabel("name") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name")) | _BuiltInTypeList.SetLabel("name") > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name"));
			
			// The token text becomes StringValue unchanged. OnErrorContinue lets a missing literal
			// be reported without ending the parse.
			_LiteralStringExpression.Production = _StringLiteral.SetLabel("expr").OnErrorContinue() > Ast<LiteralExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("expr"));
			
			// An Identifier becomes an IdentifierExpression with IsRoot set, while a date unit
			// token used as a name leaves IsRoot unset.
			_SimpleName.Production = _Identifier.SetLabel("name").OnErrorContinue() > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name")).SetProperty<bool>(expr => expr.IsRoot, true) | _DateUnit.SetLabel("name").OnErrorContinue() > Ast<IdentifierExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("name"));
			
			// The IsEnumerationStart callback admits this rule only when ':' follows the
			// identifier, so when the rule is chosen the separator and a second identifier are
			// expected. Both EnumerationName and EnumerationValue then come from token text.
			_EnumerationExpression.Production = _Identifier.SetLabel("name") + (_DictionarySeparator + _Identifier.SetLabel("value")).Optional() > AstConditional<EnumerationExpression>(AstFrom("name"), AstFrom("value")).SetProperty<string>(expr => expr.EnumerationName, AstFrom("name")).SetProperty<string>(expr => expr.EnumerationValue, AstFrom("value"));
			
			// "-5" gives UnaryOperatorExpression(Negation, LiteralExpression "5"), and without the
			// '-' the literal passes through. In "a - 5" the '-' is instead taken as Subtraction
			// by the additive rule, because the left operand has already ended at "a".
			_NegatedNumberExpression.Production = (_Subtraction > Ast(Convert.ToString(OperatorType.Negation))).Optional().SetLabel("op") + _NumberExpression.SetLabel("exp") > AstConditional<UnaryOperatorExpression>(AstFrom<Expression>("exp"), AstFrom("op")).SetProperty<OperatorType>(expr => expr.OperatorType, AstFrom("op")).SetProperty<Expression>(expr => expr.AstExpression, AstFrom<Expression>("exp"));
			
			// The number stays as text in StringValue; no numeric conversion happens in this
			// grammar.
			_NumberExpression.Production = _Number.SetLabel("num").OnErrorContinue() > Ast<LiteralExpression>().SetProperty<string>(expr => expr.StringValue, AstFrom("num"));
		}
		
		#region Match Callbacks

		#region IsAbbrevFunctionName_41_9

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		/// <summary>
		/// Represents the callback when determining if the next token in the stream matches the
		/// predetermined sequence starting with a '.' followed by an Identifier.
		/// </summary>
		private bool IsPropertyChainStart(IParserState o)
		{
			// LookAheadToken is the next token and GetLookAheadToken(2) is the one after it. The
			// result is true only for '.' (41) followed by an Identifier (9), so a '.' followed by
			// any other token does not start a chain.
			return ((((o.TokenReader.LookAheadToken.Id == 41))
				 && (o.TokenReader.GetLookAheadToken(2).Id == 9))
				 || false);
		}
						
		#endregion
		
		#region IsAbbrevFunctionName_9_2

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		/// <summary>
		/// Represents the callback when determining if the next token in the stream matches the
		/// predetermined sequence starting with an Identifier followed by an '('.
		/// </summary>
		private bool IsFunctionCallStart(IParserState o)
		{
			// True for an Identifier (9) followed by '(' (2), as in "f(". An identifier followed
			// by '.' or by nothing fails the test.
			return ((((o.TokenReader.LookAheadToken.Id == 9))
				 && (o.TokenReader.GetLookAheadToken(2).Id == 2))
				 || false);
		}
						
		#endregion
		
		#region TestEnumeration_9_42

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		/// <summary>
		/// Represents the callback when determining if the next token in the stream matches the
		/// predetermined sequence starting with an Identifier followed by an ':'.
		/// </summary>
		private bool IsEnumerationStart(IParserState o)
		{
			// True for an Identifier (9) followed by ':' (42), the separator between an
			// enumeration name and its value.
			return ((((o.TokenReader.LookAheadToken.Id == 9))
				 && (o.TokenReader.GetLookAheadToken(2).Id == 42))
				 || false);
		}
						
		#endregion
		
		#region TestSimpleName_9_2_42

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		/// <summary>
		/// Represents the callback when determining if the next token in the stream matches the
		/// predetermined sequence starting with an Identifier or a date unit not followed by an '(' or ':'.
		/// </summary>
		private bool IsSimpleNameStart(IParserState o)
		{
			// An Identifier or a date unit token counts as a name unless the token after it is '('
			// or ':', since those belong to function calls and enumerations. For example, "Days"
			// on its own is a name, but "x(" is not.
			var _token = o.TokenReader.LookAheadToken.Id;
			if (((_token == 9)
				 || IsDateUnitToken(_token)))
			{
				var _token1 = o.TokenReader.GetLookAheadToken(2).Id;
				if (((_token1 == 2)
					 || (_token1 == 42)))
				{
					return false;
				}
				
				return true;
			}
			
			// Any other first token, such as a number, a string literal or a built-in type
			// keyword, cannot start a simple name.
			return false;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsDateUnitToken(int o)
		{
			// Lists the ten date unit token ids, the same numbers given to the Day through
			// Milliseconds terminals. A new unit terminal must also be added here, or
			// IsSimpleNameStart will not accept it as a name.
			switch (o)
			{
				case 29:
				case 30:
				case 27:
				case 28:
				case 31:
				case 32:
				case 60:
				case 61:
				case 62:
				case 63:
					return true;
				default:
					return false;
			}
		}
		#endregion
		
		#endregion
	}
}
