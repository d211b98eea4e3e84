// Stand-in for ActiproSoftware.Text.Parsing (Actipro SyntaxEditor's parse requests, parse data, errors and AST nodes).
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace ActiproSoftware.Text.Parsing
{
    public interface IParseTarget
    {
        Guid UniqueId { get; }
        void NotifyParseComplete(IParseRequest request, IParseData result);
    }

    public interface IParseRequest
    {
        string SourceKey { get; }
        ITextBufferReader TextBufferReader { get; }
        ISyntaxLanguage Language { get; }
        IParseTarget ParseTarget { get; }
    }

    public interface IParseData { }

    public interface IParser
    {
        IParseData Parse(IParseRequest request);
    }

    public enum ParseErrorLevel
    {
        Error
    }

    public interface IParseError
    {
        IClassificationType ClassificationType { get; }
        string Description { get; }
        ParseErrorLevel Level { get; }
        TextPositionRange PositionRange { get; }
    }

    public interface IAstNode
    {
        int Id { get; }
        int? StartOffset { get; set; }
        int? EndOffset { get; set; }
    }

    public class ParseDataPropertyChangedEventArgs : EventArgs
    {
        public ParseDataPropertyChangedEventArgs(IParseData oldValue, IParseData newValue) { OldValue = oldValue; NewValue = newValue; }
        public IParseData OldValue { get; }
        public IParseData NewValue { get; }
    }
}

namespace ActiproSoftware.Text.Parsing.Implementation
{
    using ActiproSoftware.Text.Lexing.Implementation;

    public class ParseRequest : IParseRequest
    {
        public ParseRequest(string sourceKey, ITextBufferReader reader, ISyntaxLanguage language, IParseTarget parseTarget)
        {
            SourceKey = sourceKey;
            TextBufferReader = reader;
            Language = language;
            ParseTarget = parseTarget;
        }

        public string SourceKey { get; }
        public ITextBufferReader TextBufferReader { get; }
        public ISyntaxLanguage Language { get; }
        public IParseTarget ParseTarget { get; }
    }

    public class ParseError : IParseError
    {
        public ParseError(ParseErrorLevel level, string description, int startOffset, int endOffset)
        {
            Level = level;
            Description = description;
            StartOffset = startOffset;
            EndOffset = endOffset;
            PositionRange = new TextPositionRange(new TextPosition(0, startOffset), new TextPosition(0, endOffset));
        }

        public IClassificationType ClassificationType => null;
        public string Description { get; }
        public ParseErrorLevel Level { get; }
        public TextPositionRange PositionRange { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public override string ToString() => Description;
    }

    public abstract class AstNodeBase : IAstNode
    {
        public abstract int Id { get; }
        public int? StartOffset { get; set; }
        public int? EndOffset { get; set; }
    }

    /// <summary>A node holding a text value (a token's text or a literal) and child nodes.</summary>
    public class DefaultAstNode : AstNodeBase
    {
        public DefaultAstNode(string value) { Value = value; }
        public override int Id => 0;
        public string Value { get; set; }
        public IList<object> Children { get; } = new List<object>();
        public override string ToString() => Value;
    }

    public abstract class AstNodeIdProviderBase : IdProviderBase { }
}
