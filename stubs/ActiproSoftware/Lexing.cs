// Stand-in for ActiproSoftware.Text.Lexing (Actipro SyntaxEditor's mergable lexer framework).
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        int Length { get; }
        string Text { get; }
    }

    public interface IIdProvider
    {
        int MinId { get; }
        int MaxId { get; }
        bool ContainsId(int id);
        string GetDescription(int id);
        string GetKey(int id);
    }

    public interface ITokenIdProvider : IIdProvider { }

    public interface ILexicalStateIdProvider : IIdProvider { }

    public interface ILexicalState
    {
        int Id { get; }
        string Key { get; }
    }

    public interface ILexicalStateTransition
    {
        ILexicalState SourceState { get; }
        ILexicalState TargetState { get; }
    }

    public interface ILexer
    {
        ITokenIdProvider TokenIdProvider { get; }
        ILexicalStateIdProvider LexicalStateIdProvider { get; }
        ILexicalState DefaultLexicalState { get; }
    }

    public interface IMergableLexer : ILexer
    {
        MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
        IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();
    }

    public enum MatchType
    {
        NoMatch,
        ExactMatch
    }

    public interface ILexicalStateTokenData
    {
        ILexicalState LexicalState { get; }
        int TokenId { get; }
    }

    public class LexicalStateTokenData : ILexicalStateTokenData
    {
        public LexicalStateTokenData(ILexicalState lexicalState, int tokenId) { LexicalState = lexicalState; TokenId = tokenId; }
        public ILexicalState LexicalState { get; }
        public int TokenId { get; }
    }

    public class MergableLexerResult
    {
        public static readonly MergableLexerResult NoMatch = new MergableLexerResult(MatchType.NoMatch, null);

        public MergableLexerResult(MatchType matchType, ILexicalStateTokenData tokenData) { MatchType = matchType; TokenData = tokenData; }
        public MatchType MatchType { get; }
        public ILexicalStateTokenData TokenData { get; }
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    /// <summary>A token with its id and its place in the text.</summary>
    public class Token : IToken
    {
        public Token(int id, int startOffset, int endOffset, string text) { Id = id; StartOffset = startOffset; EndOffset = endOffset; Text = text; }
        public int Id { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        public string Text { get; }
        public override string ToString() => Text;
    }

    public abstract class IdProviderBase : IIdProvider
    {
        public abstract int MinId { get; }
        public abstract int MaxId { get; }
        public abstract bool ContainsId(int id);
        public abstract string GetDescription(int id);
        public abstract string GetKey(int id);
    }

    public abstract class TokenIdProviderBase : IdProviderBase, ITokenIdProvider { }

    public abstract class LexicalStateIdProviderBase : IdProviderBase, ILexicalStateIdProvider { }

    public class ProgrammaticLexicalState : ILexicalState
    {
        public ProgrammaticLexicalState(int id, string key) { Id = id; Key = key; }
        public int Id { get; }
        public string Key { get; }
        public IList<ILexicalStateTransition> LexicalStateTransitions { get; } = new List<ILexicalStateTransition>();
    }

    /// <summary>The lexical states of one lexer.</summary>
    public class LexicalStateCollection : List<ILexicalState>
    {
        public LexicalStateCollection(ILexer lexer) { Lexer = lexer; }
        public ILexer Lexer { get; }

        public IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            foreach (var state in this)
                if (state is ProgrammaticLexicalState programmatic)
                    foreach (var transition in programmatic.LexicalStateTransitions)
                        yield return transition;
        }
    }

    /// <summary>A lexer that reads one token at a time from a text reader.</summary>
    public abstract class MergableLexerBase : IMergableLexer
    {
        protected ITokenIdProvider TokenIdProviderCore { get; set; }
        protected ILexicalStateIdProvider LexicalStateIdProviderCore { get; set; }
        protected ILexicalState DefaultLexicalStateCore { get; set; }

        public ITokenIdProvider TokenIdProvider => TokenIdProviderCore;
        public ILexicalStateIdProvider LexicalStateIdProvider => LexicalStateIdProviderCore;
        public ILexicalState DefaultLexicalState => DefaultLexicalStateCore;

        public abstract MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);

        public virtual IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions() => new ILexicalStateTransition[0];
    }
}
