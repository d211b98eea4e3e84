// Stand-in for ActiproSoftware SyntaxEditor for WPF: a plain editor control over a TextBox (document, active view with
// caret, words, token reader and searcher), highlighting style registry, IntelliPrompt completion and quick-info
// sessions (shown in a context menu and a tooltip), and the theme resource keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>The services a language offers (completion, taggers, ...), registered by type.</summary>
    public static class SyntaxLanguageServiceExtensions
    {
        private static readonly ConditionalWeakTable<ISyntaxLanguage, Dictionary<Type, object>> Services = new ConditionalWeakTable<ISyntaxLanguage, Dictionary<Type, object>>();

        public static void RegisterService<T>(this ISyntaxLanguage language, T service) where T : class =>
            Services.GetOrCreateValue(language)[typeof(T)] = service;

        public static T GetService<T>(this ISyntaxLanguage language) where T : class
        {
            var services = Services.GetOrCreateValue(language);
            if (services.TryGetValue(typeof(T), out object service))
                return (T)service;
            foreach (var registered in services.Values)
                if (registered is T match)
                    return match;
            return null;
        }
    }

    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public EditorSnapshotChangedEventArgs(Text.Implementation.TextChangedEventArgs e) { OldSnapshot = e.OldSnapshot; NewSnapshot = e.NewSnapshot; TextChange = e.TextChange; TypedText = e.TypedText; }
        public ITextSnapshot OldSnapshot { get; }
        public ITextSnapshot NewSnapshot { get; }
        public ITextChange TextChange { get; }
        public string TypedText { get; }
    }

    public class EditorSearchOptions
    {
        public string FindText { get; set; }
        public ISearchPatternProvider PatternProvider { get; set; }
    }

    public interface ITextViewLine
    {
        int StartOffset { get; }
        string Text { get; }
    }

    public interface IEditorSelection
    {
        TextPosition CaretPosition { get; }
        int CaretOffset { get; }
    }

    /// <summary>Reads the tokens of the view's text backwards and forwards from the caret.</summary>
    public interface ITextSnapshotReader
    {
        IToken Token { get; }
        string TokenText { get; }
        bool GoToPreviousToken();
        IToken PeekTokenReverse();
        ITextViewLine SnapshotLine { get; }
    }

    public interface IEditorSearcher
    {
        bool FindNext(EditorSearchOptions options);
    }

    public interface IEditorView
    {
        ITextSnapshot CurrentSnapshot { get; }
        ITextViewLine CurrentViewLine { get; }
        IEditorSelection Selection { get; }
        IEditorSearcher Searcher { get; }
        bool HasFocus { get; }
        event EventHandler HasFocusChanged;
        string GetCurrentWordText();
        TextRange GetCurrentWordTextRange();
        int FindCurrentWordStart();
        ITextSnapshotReader GetReader();
        void InsertText(string text);
    }

    /// <summary>A plain text editor over a TextBox whose text is kept in a code document.</summary>
    public class SyntaxEditor : ContentControl
    {
        private bool _updating, _syncingSelection;

        public event EventHandler<EditorSnapshotChangedEventArgs> DocumentTextChanged;

        public SyntaxEditor()
        {
            // Text is edited in an ordinary WPF TextBox, so nothing here draws syntax coloring.
            // Actipro's SyntaxEditor renders its own text view and colors tokens with the
            // registered highlighting styles.
            TextBox = new TextBox { AcceptsReturn = true, AcceptsTab = true, BorderThickness = new Thickness(0) };
            Content = TextBox;
            Document = new CodeDocument();
            var view = new EditorView(Document) { Host = this };
            ActiveView = view;
            TextBox.SelectionChanged += (s, e) => { _syncingSelection = true; view.SelectionStart = TextBox.SelectionStart; view.SelectionLength = TextBox.SelectionLength; _syncingSelection = false; };
            TextBox.GotKeyboardFocus += (s, e) => view.HasFocus = true;
            TextBox.LostKeyboardFocus += (s, e) => view.HasFocus = false;
            view.SelectionChanged += (s, e) => { if (!_syncingSelection && TextBox.SelectionStart != view.SelectionStart || TextBox.SelectionLength != view.SelectionLength) TextBox.Select(view.SelectionStart, view.SelectionLength); };
            TextBox.TextChanged += (s, e) =>
            {
                if (_updating) return;
                var change = e.Changes.FirstOrDefault();
                bool accepted = change == null || Document.Replace(TextChangeTypes.Typing, change.Offset, change.RemovedLength,
                    TextBox.Text.Substring(change.Offset, change.AddedLength), null);
                if (!accepted || Document.Text != TextBox.Text) SyncTextBox();
            };
            Document.TextChanged += (s, e) =>
            {
                if (TextBox.Text != Document.Text) SyncTextBox();
                DocumentTextChanged?.Invoke(this, new EditorSnapshotChangedEventArgs(e));
            };
        }

        public TextBox TextBox { get; }
        public CodeDocument Document { get; }
        public IEditorView ActiveView { get; }

        public string Text
        {
            get => Document.Text;
            set => Document.SetText(TextChangeTypes.Custom, value);
        }

        private void SyncTextBox()
        {
            _updating = true;
            int caret = TextBox.CaretIndex;
            TextBox.Text = Document.Text;
            TextBox.CaretIndex = Math.Min(caret + 1, Document.Text.Length);
            _updating = false;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    /// <summary>A view of a document with a caret (the selection's end) and a selection.</summary>
    public class EditorView : IEditorView, IEditorSelection, ITextViewLine, IEditorSearcher
    {
        private readonly CodeDocument _document;
        private bool _hasFocus;
        private int _selectionStart, _selectionLength;

        public EditorView(CodeDocument document) { _document = document; }

        public event EventHandler HasFocusChanged;
        public event EventHandler SelectionChanged;

        /// <summary>The control showing the view, if any.</summary>
        public object Host { get; set; }
        public ITextSnapshot CurrentSnapshot => _document.CurrentSnapshot;
        public IEditorSelection Selection => this;
        public ITextViewLine CurrentViewLine => this;
        public IEditorSearcher Searcher => this;

        public bool HasFocus
        {
            get => _hasFocus;
            set { if (_hasFocus == value) return; _hasFocus = value; HasFocusChanged?.Invoke(this, EventArgs.Empty); }
        }

        public int SelectionStart { get => _selectionStart; set { _selectionStart = value; SelectionChanged?.Invoke(this, EventArgs.Empty); } }
        public int SelectionLength { get => _selectionLength; set { _selectionLength = value; SelectionChanged?.Invoke(this, EventArgs.Empty); } }

        private string DocumentText => _document.Text;

        public int CaretOffset
        {
            get => Math.Min(SelectionStart + SelectionLength, DocumentText.Length);
            set { _selectionLength = 0; SelectionStart = value; }
        }

        public TextPosition CaretPosition
        {
            get
            {
                int lineStart = StartOffset;
                return new TextPosition(DocumentText.Take(lineStart).Count(c => c == '\n'), CaretOffset - lineStart);
            }
        }

        /// <summary>Offset where the caret's line starts.</summary>
        public int StartOffset => CaretOffset == 0 ? 0 : DocumentText.LastIndexOf('\n', CaretOffset - 1) + 1;

        /// <summary>Text of the caret's line.</summary>
        public string Text
        {
            get
            {
                int end = DocumentText.IndexOf('\n', StartOffset);
                return (end < 0 ? DocumentText.Substring(StartOffset) : DocumentText.Substring(StartOffset, end - StartOffset)).TrimEnd('\r');
            }
        }

        private static int CharClass(char c) => char.IsLetterOrDigit(c) || c == '_' ? 0 : char.IsWhiteSpace(c) ? 1 : 2;

        /// <summary>The word ending at the caret: a run of letters and digits, a run of white space, or one other character.</summary>
        public TextRange GetCurrentWordTextRange()
        {
            string text = DocumentText;
            int caret = CaretOffset;
            if (caret == 0) return new TextRange(0, 0);
            int cls = CharClass(text[caret - 1]);
            int start = caret - 1, end = caret;
            if (cls != 2)
            {
                while (start > 0 && CharClass(text[start - 1]) == cls) start--;
                while (end < text.Length && CharClass(text[end]) == cls) end++;
            }
            return new TextRange(start, end);
        }

        public string GetCurrentWordText()
        {
            var range = GetCurrentWordTextRange();
            return DocumentText.Substring(range.StartOffset, range.Length);
        }

        public int FindCurrentWordStart() => GetCurrentWordTextRange().StartOffset;

        public ITextSnapshotReader GetReader() => new TokenSnapshotReader(_document, CaretOffset);

        public void InsertText(string text)
        {
            int caret = CaretOffset;
            if (_document.InsertText(TextChangeTypes.Custom, caret, text, null))
                CaretOffset = caret + text.Length;
        }

        public bool FindNext(EditorSearchOptions options)
        {
            string pattern = options.PatternProvider?.GetFindPattern(options.FindText) ?? Regex.Escape(options.FindText);
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var match = regex.Match(DocumentText, CaretOffset);
            if (!match.Success) match = regex.Match(DocumentText);
            if (match.Success) { _selectionStart = match.Index; SelectionLength = match.Length; }
            return match.Success;
        }
    }

    /// <summary>Tokens of the document read with its language's lexer; starts on the token at the caret.</summary>
    public class TokenSnapshotReader : ITextSnapshotReader
    {
        private readonly List<IToken> _tokens = new List<IToken>();
        private int _index;

        public TokenSnapshotReader(ICodeDocument document, int offset)
        {
            if (document.Language.GetLexer() is IMergableLexer lexer)
            {
                var reader = new MergableTokenReader(new StringTextBufferReader(document.Text), lexer);
                for (var token = reader.Advance(); token.Id != MergableTokenReader.DocumentEndTokenId; token = reader.Advance())
                    _tokens.Add(token);
            }
            string text = document.Text;
            int lineStart = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;
            int lineEnd = text.IndexOf('\n', lineStart);
            SnapshotLine = new SnapshotLineInfo { StartOffset = lineStart, Text = (lineEnd < 0 ? text.Substring(lineStart) : text.Substring(lineStart, lineEnd - lineStart)).TrimEnd('\r') };
            _index = _tokens.FindIndex(t => t.EndOffset > offset);
            if (_index < 0) _index = _tokens.Count;
        }

        private class SnapshotLineInfo : ITextViewLine
        {
            public int StartOffset { get; set; }
            public string Text { get; set; }
        }

        /// <summary>The line the reader started on.</summary>
        public ITextViewLine SnapshotLine { get; }

        public IToken Token => _index >= 0 && _index < _tokens.Count ? _tokens[_index] : new Token(MergableTokenReader.DocumentEndTokenId, 0, 0, string.Empty);
        public string TokenText => Token.Text;

        public bool GoToPreviousToken()
        {
            if (_index <= 0) return false;
            _index--;
            return true;
        }

        public IToken PeekTokenReverse() => _index > 0 ? _tokens[_index - 1] : new Token(MergableTokenReader.DocumentEndTokenId, 0, 0, string.Empty);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
        Brush Foreground { get; }
    }

    public interface IHighlightingStyleRegistry
    {
        IClassificationType GetClassificationType(string key);
        void Register(IClassificationType classificationType, IHighlightingStyle style);
        IHighlightingStyle this[IClassificationType classificationType] { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle(Color foreground) { Foreground = new SolidColorBrush(foreground); }
        public Brush Foreground { get; }
    }

    /// <summary>The styles shared by every editor, by classification type key.</summary>
    public class AmbientHighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly Dictionary<string, Tuple<IClassificationType, IHighlightingStyle>> _styles = new Dictionary<string, Tuple<IClassificationType, IHighlightingStyle>>();

        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        public IClassificationType GetClassificationType(string key) => _styles.TryGetValue(key, out var entry) ? entry.Item1 : null;

        public void Register(IClassificationType classificationType, IHighlightingStyle style) =>
            _styles[classificationType.Key] = Tuple.Create(classificationType, style);

        public IHighlightingStyle this[IClassificationType classificationType] =>
            classificationType != null && _styles.TryGetValue(classificationType.Key, out var entry) ? entry.Item2 : null;
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IImageSourceProvider
    {
        ImageSource GetImageSource();
    }

    public interface IContentProvider
    {
        object GetContent();
    }

    public interface ICompletionItem
    {
        string Text { get; set; }
        IImageSourceProvider ImageSourceProvider { get; set; }
        IContentProvider DescriptionProvider { get; set; }
        string AutoCompletePreText { get; set; }
        string AutoCompletePostText { get; set; }
        object Tag { get; set; }
    }

    public interface ICompletionSession
    {
        IList<ICompletionItem> Items { get; }
        bool IsOpen { get; }
        void Open(IEditorView view);
        void Close(bool cancelled);
    }

    public interface ICompletionProvider : IKeyedObject, IOrderable
    {
        bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public enum CommonImageKind
    {
        ClassPublic,
        Keyword,
        MethodPublic,
        Namespace,
        PropertyPublic
    }

    public class CompletionItem : ICompletionItem
    {
        public CompletionItem() { }
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider) { Text = text; ImageSourceProvider = imageSourceProvider; }
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, object tag) : this(text, imageSourceProvider) { Tag = tag; }
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider) : this(text, imageSourceProvider) { DescriptionProvider = descriptionProvider; }
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText) : this(text, imageSourceProvider, descriptionProvider)
        {
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText, object tag)
            : this(text, imageSourceProvider, descriptionProvider, autoCompletePreText, autoCompletePostText) { Tag = tag; }

        public string Text { get; set; }
        public IImageSourceProvider ImageSourceProvider { get; set; }
        public IContentProvider DescriptionProvider { get; set; }
        public string AutoCompletePreText { get; set; }
        public string AutoCompletePostText { get; set; }
        public object Tag { get; set; }
        public override string ToString() => Text;
    }

    /// <summary>A completion list shown in a context menu at the editor; choosing an item inserts its text at the caret.</summary>
    public class CompletionSession : ICompletionSession
    {
        private ContextMenu _menu;

        public IList<ICompletionItem> Items { get; } = new List<ICompletionItem>();
        public bool CanCommitWithoutPopup { get; set; }
        /// <summary>
        /// These two flags are stored but never read here, so the menu neither filters nor
        /// highlights items as the user types. Actipro's session does both when the flags are set.
        /// </summary>
        public bool CanFilterUnmatchedItems { get; set; }
        public bool CanHighlightMatchedText { get; set; }
        public bool IsOpen { get; private set; }
        public IEditorView View { get; private set; }

        public void SortItems()
        {
            var sorted = Items.OrderBy(i => i.Text, StringComparer.OrdinalIgnoreCase).ToList();
            Items.Clear();
            foreach (var item in sorted) Items.Add(item);
        }

        public void Open(IEditorView view)
        {
            View = view;
            if (CanCommitWithoutPopup && Items.Count == 1)
            {
                Commit(Items[0]);
                return;
            }
            IsOpen = true;
            _menu = new ContextMenu { PlacementTarget = (view as EditorView)?.Host as UIElement };
            foreach (var item in Items)
            {
                var menuItem = new MenuItem { Header = item.Text, ToolTip = item.DescriptionProvider?.GetContent() };
                menuItem.Click += (s, e) => Commit(item);
                _menu.Items.Add(menuItem);
            }
            _menu.Closed += (s, e) => IsOpen = false;
            _menu.IsOpen = true;
        }

        public void Commit(ICompletionItem item)
        {
            View.InsertText((item.AutoCompletePreText ?? item.Text) + (item.AutoCompletePostText ?? string.Empty));
            Close(false);
        }

        public void Close(bool cancelled)
        {
            IsOpen = false;
            if (_menu != null) _menu.IsOpen = false;
        }
    }

    public abstract class CompletionProviderBase : ICompletionProvider
    {
        protected CompletionProviderBase(string key) { Key = key; }
        public string Key { get; }
        public IEnumerable<Ordering> Orderings => Enumerable.Empty<Ordering>();
        public abstract bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }

    public class PlainTextContentProvider : IContentProvider
    {
        private readonly string _text;
        public PlainTextContentProvider(string text) { _text = text; }
        public object GetContent() => _text;
    }

    /// <summary>Content given as simple HTML (&lt;b&gt;, &lt;i&gt;, &lt;br/&gt;); shown here as plain text.</summary>
    public class HtmlContentProvider : IContentProvider
    {
        private readonly string _html;
        public HtmlContentProvider(string html) { _html = html; }
        public static string Escape(string text) => System.Net.WebUtility.HtmlEncode(text ?? string.Empty);
        public object GetContent() =>
            System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(_html ?? string.Empty, @"<br\s*/?>", Environment.NewLine), "<[^>]+>", string.Empty));
    }

    /// <summary>Quick info: a context for an offset, then a session showing content for it.</summary>
    public abstract class QuickInfoProviderBase
    {
        protected virtual IEnumerable<Type> ContextTypes => Enumerable.Empty<Type>();
        public abstract object GetContext(IEditorView view, int offset);
        protected abstract bool RequestSession(IEditorView view, object context);
    }

    /// <summary>Shows its content in a tooltip at the editor.</summary>
    public class QuickInfoSession
    {
        public object Context { get; set; }
        public object Content { get; set; }

        /// <summary>
        /// The range argument is ignored. The tooltip is attached to the whole host control and
        /// replaces any tooltip it had, while Actipro's session places its popup at the given text
        /// range.
        /// </summary>
        public void Open(IEditorView view, TextSnapshotRange range)
        {
            if ((view as EditorView)?.Host is FrameworkElement host)
                host.ToolTip = new ToolTip { Content = Content, IsOpen = true };
        }
    }
}

namespace ActiproSoftware.Windows.Themes
{
    public static class AssetResourceKeys
    {
        public const string EditPaddingNormalThicknessKey = "EditPaddingNormalThicknessKey";
        public const string EditBorderFocusedBrushKey = "EditBorderFocusedBrushKey";
        public const string EditBackgroundHoverBrushKey = "EditBackgroundHoverBrushKey";
        public const string EditBackgroundFocusedBrushKey = "EditBackgroundFocusedBrushKey";
        public const string EditBorderHoverBrushKey = "EditBorderHoverBrushKey";
        public const string EditCaretBackgroundNormalBrushKey = "EditCaretBackgroundNormalBrushKey";
    }
}
