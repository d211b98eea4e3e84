using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ExpressionEditor;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class IlTextBox : UserControl
    {
        #region private properties

        public static readonly DependencyProperty BackgroundColorProperty;

        public static readonly DependencyProperty ContextDataProperty;

        public static readonly DependencyProperty InputOutputVariablesProperty;

        public static readonly DependencyProperty IsReadOnlyProperty;

        public static readonly DependencyProperty ModelTypeProperty;

        public static readonly DependencyProperty OperatingContextProperty;

        public static readonly RoutedEvent TextChangedEvent;

        public static readonly DependencyProperty TextChangedProperty;
        public static readonly DependencyProperty ReferencedModelDefinitionsProperty;

        public static readonly DependencyProperty TextProperty;

        private ICompletionProvider completionProvider;

        private string searchText;

        private IlCompletionItemResolver completionItemResolver;

        #endregion
        #region events

        /// <summary>
        /// Occurs when the text has been changed.
        /// </summary>
        public event RoutedEventHandler TextChanged
        {
			add => AddHandler(TextChangedEvent, value);
			remove => RemoveHandler(TextChangedEvent, value);
		}
	
        #endregion
        #region Properties

        public IlCompletionItemResolver CompletionItemResolver
        {
            get { return completionItemResolver; }
            set { completionItemResolver = value; }
        }

        public IEnumerable<IVariableDefinition> InputOutputVariables
        {
            get { return (IEnumerable<IVariableDefinition>)GetValue(InputOutputVariablesProperty); }
            set { SetValue(InputOutputVariablesProperty, value); }
        }

        public IEnumerable<ReferencedModelDefinition> ReferencedModelDefinitions
        {
            get { return (IEnumerable<ReferencedModelDefinition>)GetValue(ReferencedModelDefinitionsProperty); }
            set { SetValue(ReferencedModelDefinitionsProperty, value); }
        }

        public ICompletionProvider CompletionProvider
        {
            get { return completionProvider; }
            set
            {
                completionProvider = value;
                SyntaxEditor.Document.Language.RegisterService<ICompletionProvider>(value);
            }
        }

        public object ContextData
        {
            get { return GetValue(ContextDataProperty); }
            set { SetValue(ContextDataProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ModelType ModelType
        {
            get { return (ModelType)GetValue(ModelTypeProperty); }
            set { SetValue(ModelTypeProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Brush BackgroundColor
        {
            get { return (Brush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public IOperatingContext OperatingContext
        {
            get { return (IOperatingContext)GetValue(OperatingContextProperty); }
            set { SetValue(OperatingContextProperty, value); }
        }

        #endregion
        #region Constructors

        /// <summary>  
        /// DependencyProperty static constructor   
        /// </summary>  
        static IlTextBox()
        {
            BackgroundColorProperty = DependencyProperty.Register(
                "BackgroundColor",
                typeof(Brush),
                typeof(IlTextBox),
                new PropertyMetadata(null));

            ContextDataProperty = DependencyProperty.Register(
                "ContextData",
                typeof(object),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(null, OnContextDataChanged));

            InputOutputVariablesProperty = DependencyProperty.Register(
                "InputOutputVariables",
                typeof(IEnumerable<IVariableDefinition>),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(null, OnInputOutputVariablesChanged));

            IsReadOnlyProperty = DependencyProperty.Register(
                "IsReadOnly",
                typeof(bool),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            ModelTypeProperty = DependencyProperty.Register(
                "ModelType",
                typeof(ModelType),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(
                    ModelType.Process,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnModelTypeChanged));

            OperatingContextProperty = DependencyProperty.Register(
                "OperatingContext",
                typeof(IOperatingContext),
                typeof(IlTextBox),
                new PropertyMetadata(null, OnOperatingContextChanged));
            ReferencedModelDefinitionsProperty = DependencyProperty.Register(
                "ReferencedModelDefinitions",
                typeof(IEnumerable<ReferencedModelDefinition>),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(null, OnReferencedModelDefinitionsChanged));
            TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(IlTextBox));
            TextChangedProperty = DependencyProperty.Register("TextChanged", typeof(KeyEventHandler), typeof(IlTextBox),
                new PropertyMetadata(null));

            TextProperty = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(IlTextBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        /// <summary>
        /// Initializes a new instance of the IlTextBox class. 
        /// This is used to create the IL TextBox custom control.
        /// </summary>
        public IlTextBox()
        {
            InitializeComponent();
            // Each editor gets a language of its own, so the services registered on it do not
            // land on the shared plain-text language.
            SyntaxEditor.Document.Language = new SyntaxLanguage("PlainText");
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the completion support when the operating context changes.
        /// </summary>
        /// <param name="o">object - DependencyObject</param>
        /// <param name="as">DependencyPropertyChangedEventArgs - DependencyPropertyChangedEventArgs</param>
        private static void OnOperatingContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            IlTextBox br = o as IlTextBox;

            // The resolver and provider are rebuilt from scratch on every operating context
            // change, so the keywords follow the model type current at that moment.
            br.CompletionItemResolver = new IlCompletionItemResolver(new IlKeywordProvider(br.ModelType).Keywords);
            br.CompletionProvider = new CompletionProvider(br.CompletionItemResolver, 
                br.OperatingContext ?? ProjectDefinition.Current.Context);

            // ContextData, InputOutputVariables and ReferencedModelDefinitions may have been set
            // before the resolver existed; their change handlers skip while it is null, so they
            // are copied onto the new resolver here.
            if (br.ReferencedModelDefinitions != null)
            {
                br.CompletionItemResolver.ReferencedModelDefinitions = br.ReferencedModelDefinitions;
            }

            if (br.ContextData != null)
            {
                br.CompletionItemResolver.SetContextData(br.ContextData as IVariableDefinitionCollection);
            }

            if (br.InputOutputVariables != null)
            {
                br.CompletionItemResolver.InputOutputVariables = br.InputOutputVariables;
            }
            // The highlighting is applied before the completion provider is registered again,
            // because for non-process models it replaces the document language with plain text,
            // and the provider registered by the CompletionProvider setter would stay on the old
            // language.
            ApplySyntaxLanguage(br);
            // The CompletionProvider setter has already registered this provider once, but that
            // was on the language in place before ApplySyntaxLanguage ran.
            br.SyntaxEditor.Document.Language.RegisterService(br.CompletionProvider);
        }

        /// <summary>
        /// Applies the syntax highlighting that matches the model type.
        /// </summary>
        /// <param name="o">IlTextBox - IlTextBox control</param>
        private static void ApplySyntaxLanguage(IlTextBox o)
        {
            // Only process models get a highlighting tagger, and it is added as a service to the
            // current language. Other model types switch the document to plain text.
            if (o.ModelType == ModelType.Process)
            {
                o.SyntaxEditor.Document.Language.RegisterService(new CodeDocumentTaggerProvider<ProcessIlSyntaxHighlighterTagger>(typeof(ProcessIlSyntaxHighlighterTagger)));
            }
            else
            {
                 o.SyntaxEditor.Document.Language = new SyntaxLanguage("PlainText");
            }
        }

	    /// <summary>
        /// Handle input output variables changed.
        /// </summary>
        /// <param name="o">object - the DependencyObject</param>
        /// <param name="as">object - the EventArgs</param>
        private static void OnInputOutputVariablesChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            IlTextBox br = (IlTextBox)o;
            IEnumerable<IVariableDefinition> bs = @as.NewValue as IEnumerable<IVariableDefinition>;
            // The resolver exists only after an operating context has been set. Until then the new
            // value is only stored, and OnOperatingContextChanged copies it later.
            if (br.CompletionItemResolver != null)
            {
                br.CompletionItemResolver.InputOutputVariables = bs;
            }
        }

	    /// <summary>
        /// Handle context data changed.
        /// </summary>
        /// <param name="o">object - DependencyObject</param>
        /// <param name="as">DependencyPropertyChangedEventArgs - DependencyPropertyChangedEventArgs</param>
        private static void OnContextDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            IlTextBox br = (IlTextBox)o;
            IVariableDefinitionCollection bs = @as.NewValue as IVariableDefinitionCollection;
            if (br.CompletionItemResolver != null)
            {
                // A value that is not an IVariableDefinitionCollection reaches the resolver as
                // null.
                br.CompletionItemResolver.SetContextData(bs);
            }
        }

        /// <summary>
        /// Handle model type changed.
        /// </summary>
        /// <param name="o">object - DependencyObject</param>
        /// <param name="as">DependencyPropertyChangedEventArgs - DependencyPropertyChangedEventArgs</param>
        private static void OnModelTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            IlTextBox br = (IlTextBox)o;
            // This writes the value the property already holds, so it does not raise the change
            // callback again.
            br.ModelType = (ModelType)@as.NewValue;
            // Once the completion support exists it is rebuilt, so the keywords follow the new
            // model type and the provider is registered on the resulting language.
            if (br.CompletionItemResolver != null)
            {
                OnOperatingContextChanged(br, @as);
            }
            else
            {
                ApplySyntaxLanguage(br);
            }
        }

        private static void OnReferencedModelDefinitionsChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            IlTextBox ilTextBox = (IlTextBox)o;
            IEnumerable<ReferencedModelDefinition> referencedModelDefinitionsCollection = @as.NewValue as IEnumerable<ReferencedModelDefinition>;
            // A null collection is ignored, so clearing this property leaves the previous
            // definitions on the resolver.
            if (referencedModelDefinitionsCollection != null && ilTextBox.CompletionItemResolver != null)
            {
                ilTextBox.CompletionItemResolver.ReferencedModelDefinitions = referencedModelDefinitionsCollection;
            }
        }

        /// <summary>
        /// Searches the editor text for the text of the search box.
        /// </summary>
        /// <param name="sender">object - the sender</param>
        /// <param name="eventArgs">RoutedEventArgs - RoutedEventArgs </param>
		private void SearchButtonClickEvent(object sender, RoutedEventArgs eventArgs)
        {
            searchText = SearchTextBox.Text;
            SearchEditorText();
        }

        /// <summary>
        /// This method is used to search syntax editor text.
        /// </summary>
        private void SearchEditorText()
        {
            EditorSearchOptions editorSearchOptions = new EditorSearchOptions();
            // Nothing is searched when either the search text or the editor text is empty. Each
            // call finds the next match after the current position using wildcard patterns.
            if (searchText.IsNotEmpty() && SyntaxEditor.Text.IsNotEmpty())
            {
                editorSearchOptions.FindText = searchText;
                editorSearchOptions.PatternProvider = ActiproSoftware.Text.Searching.SearchPatternProviders.Wildcard;
                SyntaxEditor.ActiveView.Searcher.FindNext(editorSearchOptions);
            }
        }

        /// <summary>
        /// Opens the completion list when a dot is typed after a completable statement.
        /// </summary>
        /// <param name="o">object - the sender</param>
        /// <param name="as">EditorSnapshotChangedEventArgs - EditorSnapshotChangedEventArgs </param>
        private void HandleDocumentTextChanged(object o, EditorSnapshotChangedEventArgs @as)
        {
            // Completion opens only when the typed text is exactly a single dot. Other edits,
            // including pastes that contain a dot, do not open it.
            if (@as.TypedText == ".")
            {
                string textPrecedingCursor = this.SyntaxEditor.ActiveView.GetTextPrecedingCursor();
                if (!String.IsNullOrEmpty(textPrecedingCursor) && CompletionItemResolver != null)
                {
                    // The same fallback to the project context as at construction keeps the check
                    // consistent with the context the provider was built with.
                    if (CompletionItemResolver.CanCompleteStatement(textPrecedingCursor, OperatingContext ?? ProjectDefinition.Current.Context))
                    {
                        // The provider is fetched from the language, so it is whichever one was
                        // registered last.
                        this.SyntaxEditor.Document.Language.GetService<ICompletionProvider>().RequestSession(this.SyntaxEditor.ActiveView, true);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the TextChanged event when a key is pressed in the editor.
        /// </summary>
        /// <param name="o">object - object control sender</param>
        /// <param name="as">KeyEventArgs - KeyEventArgs</param>
        private void HandleEditorPreviewKeyDown(object o, KeyEventArgs @as)
        {
            // TextChanged is raised on every key press in the editor, before the key is handled,
            // including keys that do not change the text.
            RaiseEvent(new RoutedEventArgs(TextChangedEvent));
        }

        /// <summary>
        /// Searches the editor text when Return is pressed in the search box.
        /// </summary>
        /// <param name="sender">object - the sender</param>
        /// <param name="eventArgs">KeyEventArgs - KeyEventArgs </param>
		private void HandlePreviewKeyUpEvent(object sender, KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == Key.Return || eventArgs.Key == Key.Return)
            {
                // The source is cast to TextBox, so this handler expects key events that come from
                // the inner search text box.
                searchText = ((TextBox)eventArgs.OriginalSource).Text;
                SearchEditorText();
            }
        }
        #endregion
    }
}
