// Stand-in for ActiproSoftware.Text (Actipro SyntaxEditor's text model): text buffer readers, positions, ranges, languages.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;

namespace ActiproSoftware.Text
{
    public interface ITextBufferReader
    {
        bool IsAtEnd { get; }
        int Offset { get; }
        char Peek();
        char PeekReverse();
        char Read();
        char ReadReverse();
        string GetSubstring(int offset, int length);
    }

    public interface IClassificationType
    {
        string Key { get; }
    }

    public struct TextPosition
    {
        public TextPosition(int line, int character) { Line = line; Character = character; }
        public int Line { get; }
        public int Character { get; }
    }

    public struct TextPositionRange
    {
        public TextPositionRange(TextPosition startPosition, TextPosition endPosition) { StartPosition = startPosition; EndPosition = endPosition; }
        public TextPosition StartPosition { get; }
        public TextPosition EndPosition { get; }
    }

    public struct TextRange
    {
        public TextRange(int startOffset, int endOffset) { StartOffset = startOffset; EndOffset = endOffset; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;

        /// <summary>True when the offset lies within the range, the end offset included.</summary>
        public bool Contains(int offset) => offset >= Math.Min(StartOffset, EndOffset) && offset <= Math.Max(StartOffset, EndOffset);
    }

    public interface ISyntaxLanguage
    {
        string Key { get; }
        ILexer GetLexer();
        IParser GetParser();
    }
}

namespace ActiproSoftware.Text.Implementation
{
    /// <summary>Reads characters of a string forwards and backwards; '\0' is returned past either end.</summary>
    public class StringTextBufferReader : ITextBufferReader
    {
        private readonly string _text;
        private int _offset;

        public StringTextBufferReader(string text) { _text = text ?? string.Empty; }

        public bool IsAtEnd => _offset >= _text.Length;
        public int Offset => _offset;
        public char Peek() => IsAtEnd ? '\0' : _text[_offset];
        public char PeekReverse() => _offset > 0 ? _text[_offset - 1] : '\0';
        public char Read() => IsAtEnd ? '\0' : _text[_offset++];
        public char ReadReverse() => _offset > 0 ? _text[--_offset] : '\0';
        public string GetSubstring(int offset, int length) => _text.Substring(offset, length);
    }

    /// <summary>A language holding the lexer and parser registered on it.</summary>
    public partial class SyntaxLanguage : ISyntaxLanguage
    {
        private ILexer _lexer;
        private IParser _parser;

        public SyntaxLanguage(string key) { Key = key; }

        public string Key { get; }
        public void RegisterLexer(ILexer lexer) { _lexer = lexer; }
        public void RegisterParser(IParser parser) { _parser = parser; }
        public ILexer GetLexer() => _lexer;
        public IParser GetParser() => _parser;
    }
}
