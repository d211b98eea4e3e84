// Stand-in for ActiproSoftware.Text's document model as SyntaxEditor uses it: code documents, snapshots, offsets and
// ranges, text changes, language services, tagging (classification, token and squiggle tags), searching options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Searching;

namespace ActiproSoftware.Text
{
    public interface ITextChangeType { string Key { get; } }

    public static class TextChangeTypes
    {
        private class ChangeType : ITextChangeType { public string Key { get; set; } }
        public static readonly ITextChangeType Typing = new ChangeType { Key = "Typing" };
        public static readonly ITextChangeType Custom = new ChangeType { Key = "Custom" };
    }

    public interface ITextChange
    {
        ITextChangeType Type { get; }
    }

    public interface ITextSnapshot
    {
        ITextDocument Document { get; }
        string Text { get; }
        int Length { get; }
    }

    public interface ITextDocument
    {
        string Text { get; }
        ITextSnapshot CurrentSnapshot { get; }
        bool IsReadOnly { get; set; }
        PropertyDictionary Properties { get; }
        bool InsertText(ITextChangeType type, int offset, string text, TextChangeOptions options);
    }

    public interface ICodeDocument : ITextDocument
    {
        ISyntaxLanguage Language { get; set; }
        IParseData ParseData { get; set; }
    }

    /// <summary>Objects stored on a document under a key.</summary>
    public class PropertyDictionary : Dictionary<object, object>
    {
        public T GetOrCreateSingleton<T>(object key, Func<T> creator)
        {
            if (!TryGetValue(key, out object value))
                this[key] = value = creator();
            return (T)value;
        }
    }

    public enum TextOffsetTrackingMode { Default }

    public struct TextSnapshotOffset
    {
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset) { Snapshot = snapshot; Offset = offset; }
        public ITextSnapshot Snapshot { get; }
        public int Offset { get; }
        public bool IsDeleted => Snapshot == null;

        /// <summary>Moves the offset to another snapshot of the same document, kept within its length.</summary>
        public TextSnapshotOffset TranslateTo(ITextSnapshot newSnapshot, TextOffsetTrackingMode offsetTrackingMode) =>
            newSnapshot == null ? this : new TextSnapshotOffset(newSnapshot, Math.Min(Offset, newSnapshot.Length));
    }

    public struct TextSnapshotRange : IEquatable<TextSnapshotRange>
    {
        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset) { Snapshot = snapshot; StartOffset = startOffset; EndOffset = endOffset; }
        public TextSnapshotRange(TextSnapshotOffset textSnapshotOffset) : this(textSnapshotOffset.Snapshot, textSnapshotOffset.Offset, textSnapshotOffset.Offset) { }
        public ITextSnapshot Snapshot { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        public string Text => Snapshot?.Text.Substring(StartOffset, Length) ?? string.Empty;
        public static TextSnapshotRange FromSpan(ITextSnapshot snapshot, int offset, int length) => new TextSnapshotRange(snapshot, offset, offset + length);
        public bool Equals(TextSnapshotRange other) => Snapshot == other.Snapshot && StartOffset == other.StartOffset && EndOffset == other.EndOffset;
        public override bool Equals(object obj) => obj is TextSnapshotRange other && Equals(other);
        public override int GetHashCode() => StartOffset ^ (EndOffset << 16);
        public static bool operator ==(TextSnapshotRange a, TextSnapshotRange b) => a.Equals(b);
        public static bool operator !=(TextSnapshotRange a, TextSnapshotRange b) => !a.Equals(b);
    }

    public class NormalizedTextSnapshotRangeCollection : List<TextSnapshotRange>
    {
        public NormalizedTextSnapshotRangeCollection(IEnumerable<TextSnapshotRange> ranges) : base(ranges) { }
    }

    public static class ClassificationTypes
    {
        public static readonly IClassificationType Keyword = new ClassificationType("Keyword", "Keyword");
        public static readonly IClassificationType Warning = new ClassificationType("Warning", "Warning");
        public static readonly IClassificationType SyntaxError = new ClassificationType("SyntaxError", "Syntax Error");
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key, string description) { Key = key; Description = description; }
        public string Key { get; }
        public string Description { get; }
    }

    public class TextChangeOptions
    {
        public bool RetainSelection { get; set; }
    }

    public partial class SyntaxLanguage
    {
        /// <summary>A language with no lexer and no parser.</summary>
        public static readonly ISyntaxLanguage PlainText = new SyntaxLanguage("PlainText");
    }

    /// <summary>Reads a language definition. No definition format is read here: the language is named after the
    /// stream's first line and has neither lexer nor parser, so the text shows plain.</summary>
    public class SyntaxLanguageDefinitionSerializer
    {
        public ISyntaxLanguage LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return new SyntaxLanguage(reader.ReadLine() ?? "PlainText");
        }
    }

    /// <summary>A document holding text, its language and the last parse result.</summary>
    public class CodeDocument : ICodeDocument
    {
        private string _text = string.Empty;
        private ISyntaxLanguage _language = SyntaxLanguage.PlainText;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text => _text;
        public ITextSnapshot CurrentSnapshot { get; private set; }
        public bool IsReadOnly { get; set; }
        public PropertyDictionary Properties { get; } = new PropertyDictionary();
        public IParseData ParseData { get; set; }

        public ISyntaxLanguage Language
        {
            get => _language;
            set { _language = value ?? SyntaxLanguage.PlainText; Parse(); }
        }

        public CodeDocument() { CurrentSnapshot = new TextSnapshot(this, _text); }

        public void SetText(ITextChangeType type, string text) => Replace(type, 0, _text.Length, text ?? string.Empty, null);

        public bool InsertText(ITextChangeType type, int offset, string text, TextChangeOptions options) => Replace(type, offset, 0, text, options);

        /// <summary>Replaces a span of the text; a read-only document refuses.</summary>
        public bool Replace(ITextChangeType type, int offset, int length, string text, TextChangeOptions options)
        {
            if (IsReadOnly) return false;
            var oldSnapshot = CurrentSnapshot;
            _text = _text.Remove(offset, length).Insert(offset, text);
            CurrentSnapshot = new TextSnapshot(this, _text);
            Parse();
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldSnapshot, CurrentSnapshot, new TextChange(type, offset, length, text, options)));
            return true;
        }

        private void Parse()
        {
            var parser = _language.GetParser();
            ParseData = parser?.Parse(new ActiproSoftware.Text.Parsing.Implementation.ParseRequest(null, new StringTextBufferReader(_text), _language, null));
            if (ParseData is ActiproSoftware.Text.Parsing.LLParser.Implementation.LLParseData llParseData)
                llParseData.Snapshot = CurrentSnapshot;
        }
    }

    public class TextSnapshot : ITextSnapshot
    {
        public TextSnapshot(ITextDocument document, string text) { Document = document; Text = text; }
        public ITextDocument Document { get; }
        public string Text { get; }
        public int Length => Text.Length;
    }

    public class TextChange : ITextChange
    {
        public TextChange(ITextChangeType type, int offset, int deletedLength, string insertedText, TextChangeOptions options)
        {
            Type = type; Offset = offset; DeletedLength = deletedLength; InsertedText = insertedText; Options = options;
        }
        public ITextChangeType Type { get; }
        public int Offset { get; }
        public int DeletedLength { get; }
        public string InsertedText { get; }
        public TextChangeOptions Options { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot, TextChange change) { OldSnapshot = oldSnapshot; NewSnapshot = newSnapshot; TextChange = change; }
        public ITextSnapshot OldSnapshot { get; }
        public ITextSnapshot NewSnapshot { get; }
        public TextChange TextChange { get; }
        /// <summary>The text a single typing change inserted; empty otherwise.</summary>
        public string TypedText => TextChange.Type == TextChangeTypes.Typing && TextChange.DeletedLength == 0 ? TextChange.InsertedText : string.Empty;
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser
{
    public partial interface ILLParseData
    {
        ITextSnapshot Snapshot { get; }
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
    public partial class LLParseData
    {
        public ITextSnapshot Snapshot { get; set; }
    }
}

namespace ActiproSoftware.Text.Utility
{
    public interface IKeyedObject { string Key { get; } }

    public interface IOrderable { IEnumerable<Ordering> Orderings { get; } }

    public class Ordering
    {
        public Ordering(string key, OrderPlacement placement) { Key = key; Placement = placement; }
        public string Key { get; }
        public OrderPlacement Placement { get; }
    }

    public enum OrderPlacement { }
}

namespace ActiproSoftware.Text.Searching
{
    public interface ISearchPatternProvider
    {
        /// <summary>The regular expression that finds the given text.</summary>
        string GetFindPattern(string findText);
    }

    public static class SearchPatternProviders
    {
        private class WildcardProvider : ISearchPatternProvider
        {
            public string GetFindPattern(string findText) =>
                System.Text.RegularExpressions.Regex.Escape(findText).Replace(@"\*", ".*").Replace(@"\?", ".");
        }

        /// <summary>'*' matches any run of characters, '?' any one character.</summary>
        public static readonly ISearchPatternProvider Wildcard = new WildcardProvider();
    }
}


namespace ActiproSoftware.Text.Tagging
{
    using ActiproSoftware.Text.Utility;

    public interface ITag { }

    public interface IClassificationTag : ITag { IClassificationType ClassificationType { get; } }

    public interface ITokenTag : IClassificationTag { IToken Token { get; } }

    public interface ISquiggleTag : IClassificationTag { }

    public interface ITagger<T> : IKeyedObject where T : ITag
    {
        IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
    }

    public interface ICodeDocumentTaggerProvider
    {
        ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag;
    }

    public struct TagSnapshotRange<T> where T : ITag
    {
        public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag) { SnapshotRange = snapshotRange; Tag = tag; }
        public TextSnapshotRange SnapshotRange { get; }
        public T Tag { get; }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    using System.Linq;
    using ActiproSoftware.Text.Lexing.Implementation;
    using ActiproSoftware.Text.Parsing.LLParser.Implementation;
    using ActiproSoftware.Text.Utility;

    public class ClassificationTag : IClassificationTag
    {
        public ClassificationTag() { }
        public ClassificationTag(IClassificationType classificationType) { ClassificationType = classificationType; }
        public IClassificationType ClassificationType { get; set; }
    }

    public class SquiggleTag : ClassificationTag, ISquiggleTag { }

    public class TokenTag : ClassificationTag, ITokenTag
    {
        public TokenTag(IToken token, IClassificationType classificationType) : base(classificationType) { Token = token; }
        public IToken Token { get; }
    }

    public abstract class TaggerBase<T> : ITagger<T> where T : ITag
    {
        /// <summary>
        /// The orderings and isForLanguage arguments are dropped in this stub, so a tagger here
        /// carries no orderings, while the library's TaggerBase keeps the orderings it is given.
        /// </summary>
        protected TaggerBase(string key, IEnumerable<Ordering> orderings, ICodeDocument document, bool isForLanguage)
        {
            Key = key;
            Document = document;
        }

        public string Key { get; }
        public ICodeDocument Document { get; }
        public abstract IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
    }

    /// <summary>Tags each token the document's language lexer reads with the classification ClassifyToken gives.</summary>
    public class TokenTagger : TaggerBase<ITokenTag>
    {
        public TokenTagger(ICodeDocument document) : base("Token", null, document, true) { }

        public virtual IClassificationType ClassifyToken(IToken token) => null;

        public override IEnumerable<TagSnapshotRange<ITokenTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            foreach (var range in snapshotRanges)
            {
                if (!(Document.Language.GetLexer() is IMergableLexer lexer)) yield break;
                var reader = new MergableTokenReader(new StringTextBufferReader(range.Snapshot.Text), lexer);
                for (var token = reader.Advance(); token.Id != MergableTokenReader.DocumentEndTokenId; token = reader.Advance())
                {
                    if (token.EndOffset <= range.StartOffset || token.StartOffset >= range.EndOffset) continue;
                    yield return new TagSnapshotRange<ITokenTag>(new TextSnapshotRange(range.Snapshot, token.StartOffset, token.EndOffset), new TokenTag(token, ClassifyToken(token)));
                }
            }
        }
    }

    public abstract class TaggerProviderBase<TTagger> where TTagger : class { }

    /// <summary>Creates one tagger of the given type per document (its constructor takes the document).</summary>
    public class CodeDocumentTaggerProvider<TTagger> : ICodeDocumentTaggerProvider where TTagger : class
    {
        private readonly Type _taggerType;

        public CodeDocumentTaggerProvider(Type taggerType) { _taggerType = taggerType; }

        public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag
        {
            if (!typeof(ITagger<T>).IsAssignableFrom(_taggerType)) return null;
            return (ITagger<T>)document.Properties.GetOrCreateSingleton(_taggerType, () => Activator.CreateInstance(_taggerType, document));
        }
    }
}
