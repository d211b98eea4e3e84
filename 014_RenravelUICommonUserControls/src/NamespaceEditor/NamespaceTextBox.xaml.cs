using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Renravel.UI.Common.UserControls.ExpressionEditor;

using MiriRa.BoundedContext;

using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace Renravel.UI.Common.UserControls.NamespaceEditor
{
    /// <summary>
    /// The namespace textbox, to determine whether a solution or model type name exists.
    /// </summary>
	public partial class NamespaceTextBox : UserControl
    {
        public static readonly DependencyProperty EditBackgroundFocusedBrushProperty = DependencyProperty.Register("EditBackgroundFocusedBrush", typeof(SolidColorBrush), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty EditBackgroundHoverBrushProperty = DependencyProperty.Register("EditBackgroundHoverBrush", typeof(SolidColorBrush), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty EditBorderFocusedBrushProperty = DependencyProperty.Register("EditBorderFocusedBrush", typeof(SolidColorBrush), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty EditBorderHoverBrushProperty = DependencyProperty.Register("EditBorderHoverBrush", typeof(SolidColorBrush), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty NamespaceRootProperty = DependencyProperty.Register("NamespaceRoot", typeof(string), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(string.Empty, OnNamespaceRootChanged));
        public static readonly DependencyProperty OperatingContextProperty = DependencyProperty.Register("OperatingContext", typeof(Context), typeof(NamespaceTextBox), new PropertyMetadata(null, OnOperatingContextChanged));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NamespaceTextBox), new FrameworkPropertyMetadata(string.Empty, OnTextChanged));

        private ICompletionProvider _completionProvider;

        /// <summary>
        /// Gets or sets the text to be validated as a namespace.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Gets or sets the namespace root to be used as the base of the namespace.
        /// </summary>
        public string NamespaceRoot
        {
            get => (string)GetValue(NamespaceRootProperty);
            set => SetValue(NamespaceRootProperty, value);
        }

        /// <summary>
        /// Gets or sets the provider used for completion functionality.
        /// </summary>
        public ICompletionProvider CompletionProvider
        {
            get => _completionProvider;
            set
            {
                _completionProvider = value;
                // The editor looks the provider up through the language's services when a session
                // is requested, not through the backing field, so this registration is what makes
                // completion work.
                SyntaxEditor.Document.Language.RegisterService(value);
            }
        }

        /// <summary>
        /// Gets or sets the current operating context.
        /// </summary>
        public Context OperatingContext
        {
            get => (Context)GetValue(OperatingContextProperty);
            set => SetValue(OperatingContextProperty, value);
        }

        /// <summary>
        /// Gets or sets the focused background color.
        /// </summary>
        public SolidColorBrush EditBackgroundFocusedBrush
        {
            get => (SolidColorBrush)GetValue(EditBackgroundFocusedBrushProperty);
            set => SetValue(EditBackgroundFocusedBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the hover background color.
        /// </summary>
        public SolidColorBrush EditBackgroundHoverBrush
        {
            get => (SolidColorBrush)GetValue(EditBackgroundHoverBrushProperty);
            set => SetValue(EditBackgroundHoverBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the focused border color.
        /// </summary>
        public SolidColorBrush EditBorderFocusedBrush
        {
            get => (SolidColorBrush)GetValue(EditBorderFocusedBrushProperty);
            set => SetValue(EditBorderFocusedBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the hover border color.
        /// </summary>
        public SolidColorBrush EditBorderHoverBrush
        {
            get => (SolidColorBrush)GetValue(EditBorderHoverBrushProperty);
            set => SetValue(EditBorderHoverBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the completion item resolver.
        /// </summary>
        protected NamespaceCompletionItemResolver CompletionItemResolver { get; set; }

        /// <summary>
        /// Initializes an instance of the <see cref="NamespaceTextBox"/> class.
        /// </summary>
        public NamespaceTextBox() => InitializeComponent();

        /// <summary>
        /// Events fired when the operating context dependency property is changed.
        /// </summary>
        /// <param name="o">The owner of the property.</param>
        /// <param name="as">The event arguments.</param>
        private static void OnOperatingContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            NamespaceTextBox @this = (NamespaceTextBox)o;
            // A new resolver is built on every context change, so state held by the old resolver
            // does not carry over.
            @this.CompletionItemResolver = new NamespaceCompletionItemResolver();
            // This provider is bound to the context value at the time of the change, so a later
            // context change must rebuild it.
            @this.CompletionProvider = new CompletionProvider(@this.CompletionItemResolver, @this.OperatingContext);
            // The root is copied here because a root set before any context exists has no resolver
            // to receive it.
            @this.CompletionItemResolver.NamespaceRoot = @this.NamespaceRoot;
        }

        /// <summary>
        /// Events fired when the text dependency property is changed.
        /// </summary>
        /// <param name="o">The owner of the property.</param> 
        /// <param name="as">The event arguments.</param>
        private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            if (o is NamespaceTextBox namespaceTextBox)
            {
                // Setting the editor text raises DocumentTextChanged, which writes Text back only
                // when the value differs, so this does not loop.
                namespaceTextBox.SyntaxEditor.Text = (string)@as.NewValue;
            }
        }

        /// <summary>
        /// Events fired when the namespace root dependency property is changed.
        /// </summary>
        /// <param name="o">The owner of the property.</param>
        /// <param name="as">The event arguments.</param>
        private static void OnNamespaceRootChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            if (o is NamespaceTextBox namespaceTextBox)
            {
                string newRoot = (string)@as.NewValue;
                // Before the first context is set there is no resolver, and the root is applied
                // when one is created.
                if (namespaceTextBox.CompletionItemResolver != null)
                {
                    namespaceTextBox.CompletionItemResolver.NamespaceRoot = newRoot;
                }
            }
        }

        /// <summary>
        /// Event fired when the document has been changed.
        /// </summary>
        /// <param name="o">The owner of the property.</param>
        /// <param name="as">The event arguments.</param>
        private void SyntaxEditorDocumentChanged(object o, EditorSnapshotChangedEventArgs @as)
        {
            string newText = @as.NewSnapshot.Text;
            // Only typed changes get the dot prefix, so text arriving by other change types is
            // kept as given. Typing "a" into an empty editor gives ".a".
            if (@as.TextChange.Type == ActiproSoftware.Text.TextChangeTypes.Typing && !newText.StartsWith("."))
            {
                ActiproSoftware.Text.Implementation.TextChangeOptions textChangeOptions = new ActiproSoftware.Text.Implementation.TextChangeOptions()
                {
                    RetainSelection = true
                };

                // This insert raises the handler again, but the text then starts with ".", so no
                // second dot is added. RetainSelection keeps the caret after the typed character
                // rather than before it.
                SyntaxEditor.Document.InsertText(ActiproSoftware.Text.TextChangeTypes.Typing, 0, ".", textChangeOptions);
                // The snapshot in the event arguments predates the insert, so the text is read
                // again from the editor.
                newText = SyntaxEditor.Text;
            }

            // This comparison breaks the loop with OnTextChanged, which pushes Text back into the
            // editor.
            if (newText != Text)
            {
                Text = newText;
            }

            // A completion session is only considered right after a dot is typed and once a
            // context has created a resolver.
            if (this.CompletionItemResolver != null && @as.TypedText == ".")
            {
                // The root and the completion source are joined with no separator, so any dot
                // between them must come from one of the two strings.
                string operationNamespace = NamespaceRoot + this.CompletionItemResolver.GetCompletionSource(this.SyntaxEditor.ActiveView);
                // The result is empty only when the root and the completion source are both empty.
                if (!(string.IsNullOrEmpty(operationNamespace)) && this.CompletionItemResolver.CanCompleteStatement(operationNamespace, OperatingContext))
                {
                    // The provider is fetched from the language service, so this uses whichever
                    // provider the CompletionProvider setter last registered.
                    this.SyntaxEditor.Document.Language.GetService<ICompletionProvider>().RequestSession(this.SyntaxEditor.ActiveView, true);
                }
            }
        }
    }
}
