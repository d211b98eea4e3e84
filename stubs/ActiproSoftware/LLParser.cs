// Stand-in for ActiproSoftware.Text.Parsing.LLParser (Actipro SyntaxEditor's LL parser framework): EBNF terms built
// with C# operators, lookahead callbacks, AST builders and a predictive recursive-descent parser over a token reader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace ActiproSoftware.Text.Parsing.LLParser
{
    public interface ITokenReader
    {
        bool IsAtEnd { get; }
        IToken LookAheadToken { get; }
        IToken Token { get; }
        /// <summary>Gets the token <paramref name="count"/> places ahead; 1 is the look-ahead token.</summary>
        IToken GetLookAheadToken(int count);
        IToken Advance();
    }

    public interface IParserState
    {
        ITokenReader TokenReader { get; }
    }

    public delegate bool ParserCanMatchCallback(IParserState state);

    public partial interface ILLParseData : IParseData
    {
        IAstNode Ast { get; }
        IList<IParseError> Errors { get; }
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
    /// <summary>Reads tokens from a mergable lexer and buffers them for look-ahead.</summary>
    public class MergableTokenReader : ITokenReader
    {
        /// <summary>Id of the token past the end of the text.</summary>
        public const int DocumentEndTokenId = -1;
        /// <summary>Id of a character no lexer matched.</summary>
        public const int InvalidTokenId = 0;

        private readonly ITextBufferReader _reader;
        private readonly IMergableLexer _rootLexer;
        private readonly List<IToken> _tokens = new List<IToken>();
        private bool _endReached;
        private int _position;

        public MergableTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
        {
            _reader = reader;
            _rootLexer = rootLexer;
        }

        public bool IsAtEnd => _reader.IsAtEnd;

        public IToken Token => _position > 0 ? _tokens[_position - 1] : null;

        public IToken LookAheadToken => GetLookAheadToken(1);

        public IToken GetLookAheadToken(int count)
        {
            int index = _position + count - 1;
            while (index >= _tokens.Count && !_endReached)
            {
                var token = GetNextToken();
                if (token == null)
                    _endReached = true;
                else
                    _tokens.Add(token);
            }
            if (index < _tokens.Count)
                return _tokens[index];
            int end = _tokens.Count > 0 ? _tokens[_tokens.Count - 1].EndOffset : 0;
            return new Token(DocumentEndTokenId, end, end, string.Empty);
        }

        public IToken Advance()
        {
            var token = LookAheadToken;
            if (token.Id != DocumentEndTokenId)
                _position++;
            return token;
        }

        /// <summary>Reads the next token from the text; null at the end of the text.</summary>
        protected virtual IToken GetNextToken()
        {
            if (_reader.IsAtEnd)
                return null;
            int start = _reader.Offset;
            var result = _rootLexer.GetNextToken(_reader, _rootLexer.DefaultLexicalState);
            if (result == null || result.MatchType == MatchType.NoMatch || result.TokenData == null || _reader.Offset == start)
            {
                // Nothing matched: the character becomes an invalid token so the parser reports it.
                _reader.Read();
                return new Token(InvalidTokenId, start, _reader.Offset, _reader.GetSubstring(start, _reader.Offset - start));
            }
            return new Token(result.TokenData.TokenId, start, _reader.Offset, _reader.GetSubstring(start, _reader.Offset - start));
        }
    }

    /// <summary>The result of an LL parse: the AST of the root production and the errors found.</summary>
    public partial class LLParseData : ILLParseData
    {
        public IAstNode Ast { get; set; }
        public IList<IParseError> Errors { get; } = new List<IParseError>();
        public bool HasErrors => Errors.Count > 0;
    }

    internal class ParserState : IParserState
    {
        public ParserState(ITokenReader tokenReader, LLParseData data) { TokenReader = tokenReader; Data = data; }
        public ITokenReader TokenReader { get; }
        public LLParseData Data { get; }
        public IToken LastConsumed { get; set; }
        public int Consumed { get; set; }

        public void ReportError(string description)
        {
            var token = TokenReader.LookAheadToken;
            // One error per position: an outer term failing at the same token adds nothing new.
            if (Data.Errors.OfType<ParseError>().Any(e => e.StartOffset == token.StartOffset))
                return;
            Data.Errors.Add(new ParseError(ParseErrorLevel.Error, description, token.StartOffset, Math.Max(token.EndOffset, token.StartOffset)));
        }
    }

    /// <summary>An EBNF term. Terms combine with + (sequence), | (alternation) and > (AST builder).</summary>
    public abstract class EbnfTerm
    {
        public EbnfTerm SetLabel(string label) => new EbnfLabel(this, label);
        public EbnfTerm Optional() => new EbnfOptional(this);
        public EbnfTerm ZeroOrMore() => new EbnfZeroOrMore(this);
        public EbnfTerm OnErrorContinue() => new EbnfErrorContinue(this);

        public static EbnfTerm operator +(EbnfTerm left, EbnfTerm right) => new EbnfSequence(left, right);
        public static EbnfTerm operator |(EbnfTerm left, EbnfTerm right) => new EbnfAlternation(left, right);
        public static EbnfTerm operator >(EbnfTerm term, IAstNodeBuilder builder) => new EbnfBuilderTerm(term, builder);
        public static EbnfTerm operator <(EbnfTerm term, IAstNodeBuilder builder) { throw new NotSupportedException(); }

        internal abstract bool CanMatch(ParserState state);
        internal abstract bool IsNullable(HashSet<NonTerminal> visiting);
        /// <summary>Matches the term at the reader's position, setting labels into <paramref name="labels"/>.</summary>
        internal abstract bool Match(ParserState state, IDictionary<string, object> labels, out object result);
        internal abstract string ExpectedText { get; }
    }

    public class Terminal : EbnfTerm
    {
        public Terminal(int id) : this(id, null) { }
        public Terminal(int id, string key) { Id = id; Key = key; }

        public int Id { get; }
        public string Key { get; }
        public string ErrorAlias { get; set; }

        internal override string ExpectedText => ErrorAlias ?? Key ?? Convert.ToString(Id);
        internal override bool CanMatch(ParserState state) => state.TokenReader.LookAheadToken.Id == Id;
        internal override bool IsNullable(HashSet<NonTerminal> visiting) => false;

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            result = null;
            if (!CanMatch(state))
            {
                state.ReportError(ExpectedText + " expected");
                return false;
            }
            var token = state.TokenReader.Advance();
            state.LastConsumed = token;
            state.Consumed++;
            result = new DefaultAstNode(token.Text) { StartOffset = token.StartOffset, EndOffset = token.EndOffset };
            return true;
        }
    }

    public class NonTerminal : EbnfTerm
    {
        private bool? _nullable;

        public NonTerminal(string key) { Key = key; }

        public string Key { get; }
        public EbnfTerm Production { get; set; }
        /// <summary>When set, decides alone whether the non-terminal can start at the current token.</summary>
        public ParserCanMatchCallback CanMatchCallback { get; set; }

        internal override string ExpectedText => Key;

        internal override bool CanMatch(ParserState state)
        {
            if (CanMatchCallback != null)
                return CanMatchCallback(state);
            return Production != null && Production.CanMatch(state);
        }

        internal override bool IsNullable(HashSet<NonTerminal> visiting)
        {
            if (_nullable.HasValue)
                return _nullable.Value;
            if (Production == null || !visiting.Add(this))
                return false;
            bool nullable = Production.IsNullable(visiting);
            visiting.Remove(this);
            _nullable = nullable;
            return nullable;
        }

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            result = null;
            if (!CanMatch(state) && !IsNullable(new HashSet<NonTerminal>()))
            {
                state.ReportError(ExpectedText + " expected");
                return false;
            }
            return Production.Match(state, new Dictionary<string, object>(), out result);
        }
    }

    internal class EbnfSequence : EbnfTerm
    {
        private readonly List<EbnfTerm> _terms = new List<EbnfTerm>();

        public EbnfSequence(EbnfTerm left, EbnfTerm right)
        {
            if (left is EbnfSequence sequence)
                _terms.AddRange(sequence._terms);
            else
                _terms.Add(left);
            _terms.Add(right);
        }

        internal override string ExpectedText => _terms[0].ExpectedText;

        internal override bool CanMatch(ParserState state)
        {
            foreach (var term in _terms)
            {
                if (term.CanMatch(state))
                    return true;
                if (!term.IsNullable(new HashSet<NonTerminal>()))
                    return false;
            }
            return false;
        }

        internal override bool IsNullable(HashSet<NonTerminal> visiting) => _terms.All(t => t.IsNullable(visiting));

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            result = null;
            foreach (var term in _terms)
            {
                if (!term.Match(state, labels, out _))
                    return false;
            }
            return true;
        }
    }

    internal class EbnfAlternation : EbnfTerm
    {
        private readonly List<EbnfTerm> _terms = new List<EbnfTerm>();

        public EbnfAlternation(EbnfTerm left, EbnfTerm right)
        {
            if (left is EbnfAlternation alternation)
                _terms.AddRange(alternation._terms);
            else
                _terms.Add(left);
            _terms.Add(right);
        }

        internal override string ExpectedText => string.Join(" or ", _terms.Select(t => t.ExpectedText));
        internal override bool CanMatch(ParserState state) => _terms.Any(t => t.CanMatch(state));
        internal override bool IsNullable(HashSet<NonTerminal> visiting) => _terms.Any(t => t.IsNullable(visiting));

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            // The first alternative that can start at the look-ahead token is taken, without backtracking.
            var chosen = _terms.FirstOrDefault(t => t.CanMatch(state)) ?? _terms.FirstOrDefault(t => t.IsNullable(new HashSet<NonTerminal>()));
            if (chosen == null)
            {
                result = null;
                state.ReportError(ExpectedText + " expected");
                return false;
            }
            return chosen.Match(state, labels, out result);
        }
    }

    internal abstract class EbnfWrapper : EbnfTerm
    {
        protected EbnfWrapper(EbnfTerm inner) { Inner = inner; }
        protected EbnfTerm Inner { get; }
        internal override string ExpectedText => Inner.ExpectedText;
        internal override bool CanMatch(ParserState state) => Inner.CanMatch(state);
        internal override bool IsNullable(HashSet<NonTerminal> visiting) => Inner.IsNullable(visiting);
    }

    internal class EbnfLabel : EbnfWrapper
    {
        private readonly string _label;

        public EbnfLabel(EbnfTerm inner, string label) : base(inner) { _label = label; }

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            if (!Inner.Match(state, labels, out result))
                return false;
            labels[_label] = result;
            return true;
        }
    }

    internal class EbnfOptional : EbnfWrapper
    {
        public EbnfOptional(EbnfTerm inner) : base(inner) { }

        internal override bool IsNullable(HashSet<NonTerminal> visiting) => true;

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            result = null;
            if (!Inner.CanMatch(state))
                return true;
            return Inner.Match(state, labels, out result);
        }
    }

    internal class EbnfZeroOrMore : EbnfWrapper
    {
        public EbnfZeroOrMore(EbnfTerm inner) : base(inner) { }

        internal override bool IsNullable(HashSet<NonTerminal> visiting) => true;

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            var list = new DefaultAstNode(null);
            result = list;
            while (Inner.CanMatch(state))
            {
                int consumed = state.Consumed;
                if (!Inner.Match(state, labels, out var item))
                    return false;
                if (item != null)
                    list.Children.Add(item);
                if (state.Consumed == consumed)
                    break;
            }
            return true;
        }
    }

    internal class EbnfErrorContinue : EbnfWrapper
    {
        public EbnfErrorContinue(EbnfTerm inner) : base(inner) { }

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            // A failure is already reported as an error; parsing goes on after it.
            if (!Inner.Match(state, labels, out result))
                result = null;
            return true;
        }
    }

    internal class EbnfBuilderTerm : EbnfWrapper
    {
        private readonly IAstNodeBuilder _builder;

        public EbnfBuilderTerm(EbnfTerm inner, IAstNodeBuilder builder) : base(inner) { _builder = builder; }

        internal override bool Match(ParserState state, IDictionary<string, object> labels, out object result)
        {
            result = null;
            var ownLabels = new Dictionary<string, object>();
            var first = state.TokenReader.LookAheadToken;
            int consumed = state.Consumed;
            if (!Inner.Match(state, ownLabels, out _))
                return false;
            int start = first.StartOffset;
            int end = state.Consumed > consumed ? state.LastConsumed.EndOffset : start;
            result = _builder.Build(new AstBuildContext(ownLabels, start, end, state.Data));
            return true;
        }
    }

    /// <summary>What an AST builder sees: the labelled results of its term, the term's span and the parse data.</summary>
    public class AstBuildContext
    {
        internal AstBuildContext(IDictionary<string, object> labels, int startOffset, int endOffset, LLParseData data)
        {
            Labels = labels;
            StartOffset = startOffset;
            EndOffset = endOffset;
            Data = data;
        }

        public IDictionary<string, object> Labels { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        internal LLParseData Data { get; }

        internal void ReportError(string description)
        {
            Data.Errors.Add(new ParseError(ParseErrorLevel.Error, description, StartOffset, EndOffset));
        }
    }

    public interface IAstNodeBuilder
    {
        object Build(AstBuildContext context);
    }

    /// <summary>Results of several nodes, spliced into the list they are added to.</summary>
    internal class AstNodeList : List<object> { }

    internal class AstFromBuilder : IAstNodeBuilder
    {
        private readonly string _label;
        public AstFromBuilder(string label) { _label = label; }
        public object Build(AstBuildContext context) => context.Labels.TryGetValue(_label, out var node) ? node : null;
    }

    internal class AstChildrenFromBuilder : IAstNodeBuilder
    {
        private readonly string _label;
        public AstChildrenFromBuilder(string label) { _label = label; }

        public object Build(AstBuildContext context)
        {
            var list = new AstNodeList();
            if (context.Labels.TryGetValue(_label, out var node) && node is DefaultAstNode parent)
                list.AddRange(parent.Children);
            return list;
        }
    }

    internal class AstValueBuilder : IAstNodeBuilder
    {
        private readonly string _value;
        private readonly IAstNodeBuilder[] _children;

        public AstValueBuilder(string value, IAstNodeBuilder[] children) { _value = value; _children = children; }

        public object Build(AstBuildContext context)
        {
            var node = new DefaultAstNode(_value) { StartOffset = context.StartOffset, EndOffset = context.EndOffset };
            foreach (var child in _children ?? new IAstNodeBuilder[0])
            {
                var built = child.Build(context);
                if (built is AstNodeList list)
                    foreach (var item in list)
                        node.Children.Add(item);
                else if (built != null)
                    node.Children.Add(built);
            }
            return node;
        }
    }

    /// <summary>
    /// Builds a node of type T (or takes one from a label, or passes a single result through) and sets its properties.
    /// </summary>
    public class AstNodeBuilder<T> : IAstNodeBuilder
    {
        private readonly Func<AstBuildContext, object> _source;
        private readonly IAstNodeBuilder[] _conditionalBuilders;
        private readonly List<Action<object, AstBuildContext>> _setters = new List<Action<object, AstBuildContext>>();

        internal AstNodeBuilder(Func<AstBuildContext, object> source, IAstNodeBuilder[] conditionalBuilders)
        {
            _source = source;
            _conditionalBuilders = conditionalBuilders;
        }

        public AstNodeBuilder<T> SetProperty<TValue>(Expression<Func<T, TValue>> property, IAstNodeBuilder valueBuilder)
        {
            var info = GetProperty(property);
            _setters.Add((node, context) => AssignValue(node, info, valueBuilder.Build(context), context));
            return this;
        }

        public AstNodeBuilder<T> SetProperty<TValue>(Expression<Func<T, TValue>> property, TValue value)
        {
            var info = GetProperty(property);
            _setters.Add((node, context) => info.SetValue(node, value, null));
            return this;
        }

        public AstNodeBuilder<T> AddToCollectionProperty<TItem>(Expression<Func<T, IList<TItem>>> property, IAstNodeBuilder valueBuilder)
        {
            var getter = property.Compile();
            _setters.Add((node, context) =>
            {
                var collection = getter((T)node);
                var built = valueBuilder.Build(context);
                foreach (var item in built is AstNodeList list ? list : new List<object> { built })
                {
                    if (item is TItem typed)
                        collection.Add(typed);
                    else if (item != null)
                        context.ReportError("Unexpected " + item + ".");
                }
            });
            return this;
        }

        public object Build(AstBuildContext context)
        {
            object node;
            if (_conditionalBuilders != null)
            {
                // A new node is made only when more than one of the builders gives a result;
                // otherwise the single result is passed on as it is.
                var results = _conditionalBuilders.Select(b => b.Build(context)).Where(r => r != null && !(r is AstNodeList l && l.Count == 0)).ToList();
                if (results.Count <= 1)
                    return results.FirstOrDefault();
                node = CreateNode(context);
            }
            else if (_source != null)
            {
                node = _source(context);
                if (!(node is T))
                    return node;
            }
            else
            {
                node = CreateNode(context);
            }

            foreach (var setter in _setters)
                setter(node, context);
            return node;
        }

        private static object CreateNode(AstBuildContext context)
        {
            var node = Activator.CreateInstance(typeof(T));
            if (node is IAstNode astNode)
            {
                astNode.StartOffset = context.StartOffset;
                astNode.EndOffset = context.EndOffset;
            }
            return node;
        }

        private static PropertyInfo GetProperty(LambdaExpression property)
        {
            var body = property.Body;
            while (body is UnaryExpression unary)
                body = unary.Operand;
            return (PropertyInfo)((MemberExpression)body).Member;
        }

        private static void AssignValue(object node, PropertyInfo info, object value, AstBuildContext context)
        {
            if (value == null || value is AstNodeList)
                return;
            var type = info.PropertyType;
            if (type.IsInstanceOfType(value))
            {
                info.SetValue(node, value, null);
                return;
            }
            var text = value is DefaultAstNode valueNode ? valueNode.Value : null;
            try
            {
                if (text == null)
                    context.ReportError("Unexpected " + value + ".");
                else if (type == typeof(string))
                    info.SetValue(node, text, null);
                else if (type.IsEnum)
                    info.SetValue(node, Enum.Parse(type, text), null);
                else
                    info.SetValue(node, Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type), null);
            }
            catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                context.ReportError("'" + text + "' is not a valid " + type.Name + ".");
            }
        }
    }

    internal class AstLeftAssociativityBuilder<TBase, TBinary> : IAstNodeBuilder where TBinary : class, TBase
    {
        private readonly IAstNodeBuilder _builder;
        private readonly PropertyInfo _left;
        private readonly PropertyInfo _right;
        private readonly Func<TBinary, TBinary, bool> _canRotate;

        public AstLeftAssociativityBuilder(IAstNodeBuilder builder, Expression<Func<TBinary, TBase>> left, Expression<Func<TBinary, TBase>> right, Func<TBinary, TBinary, bool> canRotate)
        {
            _builder = builder;
            _left = (PropertyInfo)((MemberExpression)left.Body).Member;
            _right = (PropertyInfo)((MemberExpression)right.Body).Member;
            _canRotate = canRotate;
        }

        public object Build(AstBuildContext context)
        {
            var result = _builder.Build(context);
            // The right operand was built by the same production, so it is already grouped to the left: the new
            // node takes the place of its leftmost operand, e.g. a - ((b - c) - d) becomes ((a - b) - c) - d.
            if (!(result is TBinary node) || !(_right.GetValue(node, null) is TBinary top) || !_canRotate(node, top))
                return result;
            var innermost = top;
            while (_left.GetValue(innermost, null) is TBinary next && _canRotate(node, next))
                innermost = next;
            var operand = _left.GetValue(innermost, null);
            _right.SetValue(node, operand, null);
            _left.SetValue(innermost, node, null);
            if (node is IAstNode nodeSpan && operand is IAstNode operandSpan)
                nodeSpan.EndOffset = operandSpan.EndOffset;
            for (var spine = top; spine != node; spine = (TBinary)_left.GetValue(spine, null))
                if (spine is IAstNode spineSpan && node is IAstNode startSpan)
                    spineSpan.StartOffset = startSpan.StartOffset;
            return top;
        }
    }

    /// <summary>A grammar: terminals, non-terminals and their productions, from the Root non-terminal.</summary>
    public class Grammar
    {
        public Grammar(string key) { Key = key; }

        public string Key { get; }
        public NonTerminal Root { get; set; }

        protected IAstNodeBuilder Ast(string value, params IAstNodeBuilder[] childBuilders) => new AstValueBuilder(value, childBuilders);

        protected AstNodeBuilder<T> Ast<T>() => new AstNodeBuilder<T>(null, null);

        protected IAstNodeBuilder AstFrom(string label) => new AstFromBuilder(label);

        protected AstNodeBuilder<T> AstFrom<T>(string label)
        {
            var from = new AstFromBuilder(label);
            return new AstNodeBuilder<T>(from.Build, null);
        }

        protected IAstNodeBuilder AstChildrenFrom(string label) => new AstChildrenFromBuilder(label);

        protected AstNodeBuilder<T> AstConditional<T>(params IAstNodeBuilder[] builders) => new AstNodeBuilder<T>(null, builders);

        /// <summary>
        /// Regroups what a right-recursive binary production builds to the left: a node whose right operand is a node
        /// the callback allows (same precedence) becomes that operand's leftmost such node's left operand.
        /// </summary>
        protected IAstNodeBuilder AstLeftAssociativity<TBase, TBinary>(IAstNodeBuilder builder, Expression<Func<TBinary, TBase>> leftProperty, Expression<Func<TBinary, TBase>> rightProperty, Func<TBinary, TBinary, bool> canRotate)
            where TBinary : class, TBase
        {
            return new AstLeftAssociativityBuilder<TBase, TBinary>(builder, leftProperty, rightProperty, canRotate);
        }

        /// <summary>Parses the whole token stream from the Root non-terminal.</summary>
        internal LLParseData Parse(ITokenReader tokenReader)
        {
            var data = new LLParseData();
            var state = new ParserState(tokenReader, data);
            if (Root.Match(state, new Dictionary<string, object>(), out var result))
                data.Ast = result as IAstNode;
            if (tokenReader.LookAheadToken.Id != MergableTokenReader.DocumentEndTokenId)
                state.ReportError("Unexpected '" + tokenReader.LookAheadToken.Text + "'");
            return data;
        }
    }

    /// <summary>A parser running a grammar over the tokens of a parse request's text.</summary>
    public abstract class LLParserBase : IParser
    {
        protected LLParserBase(Grammar grammar) { Grammar = grammar; }

        public Grammar Grammar { get; }

        public abstract ITokenReader CreateTokenReader(ITextBufferReader reader);

        public virtual IParseData Parse(IParseRequest request)
        {
            return Grammar.Parse(CreateTokenReader(request.TextBufferReader));
        }
    }
}
