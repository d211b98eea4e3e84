/*
 * Hosts a SyntaxEditor taken from the control template and keeps its text in step with the
 * inherited Text property in both directions. OnApplyTemplate builds the editor's language (lexer,
 * parser, token tagger and completion provider) and a completion item resolver. Change callbacks
 * for ContextData, IsLookup and IsReadOnly forward new values to the editor or resolver only after
 * the template has created them; earlier values are read at template time instead. Typing '.' or
 * ':' asks the resolver whether completion applies and opens a session through the registered
 * provider, and the editor view's focus is mirrored into the read-only EditorFocused.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Themes;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.VariableDefinition;

namespace Renravel.UI.Common.UserControls.ExpressionEditor
{
  using SyntaxEditor = ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor;
  public class RenravelExpressionTextBox : RenravelFilterableTextBox
  {
    public static readonly DependencyProperty ContextDataProperty;
    public static readonly DependencyProperty EditorFocusedProperty;
    public static readonly DependencyProperty EditorPaddingProperty;
    public static readonly DependencyProperty IsLookupProperty;
    public static readonly DependencyProperty IsMultiLineProperty;
    public static readonly DependencyProperty OperatingContextProperty;

    /// <summary>
    /// Filled on first access to EditorFocusedPropertyKey; the static constructor reads that
    /// getter, so registration happens there and the key stays private, leaving only this class
    /// able to set EditorFocused.
    /// </summary>
    private static DependencyPropertyKey s_editorFocusedPropertyKey;

    /// <summary>
    /// Null until OnApplyTemplate finds the editor; the ContextData and IsLookup callbacks test it
    /// and do nothing while it is null.
    /// </summary>
    private ExpressionCompletionItemResolver _completionItemResolver;
    private SyntaxEditor _syntaxEditor;

    private static DependencyPropertyKey EditorFocusedPropertyKey
    {
      // The ?? caches the key, so the read-only property is registered once; later reads return
      // the same key.
      get { return s_editorFocusedPropertyKey ?? (s_editorFocusedPropertyKey = DependencyProperty.RegisterReadOnly("EditorFocused", typeof (bool), typeof (RenravelExpressionTextBox), new PropertyMetadata(false))); }
    }

    public Thickness EditorPadding
    {
      get { return (Thickness)GetValue(EditorPaddingProperty); }
      set { SetValue(EditorPaddingProperty, value); }
    }
    public bool EditorFocused
    {
      get { return (bool)GetValue(EditorFocusedProperty); }
    }
    public bool IsMultiLine
    {
      get { return (bool)GetValue(IsMultiLineProperty); }
      set { SetValue(IsMultiLineProperty, value); }
    }
    public bool IsLookup
    {
      get { return (bool)GetValue(IsLookupProperty); }
      set { SetValue(IsLookupProperty, value); }
    }
    public object ContextData
    {
      get { return GetValue(ContextDataProperty); }
      set { SetValue(ContextDataProperty, value); }
    }
    public Context OperatingContext
    {
      get { return (Context)GetValue(OperatingContextProperty); }
      set { SetValue(OperatingContextProperty, value); }
    }

    static RenravelExpressionTextBox()
    {
      ContextDataProperty = DependencyProperty.Register("ContextData", typeof(object), typeof(RenravelExpressionTextBox), new PropertyMetadata(null, OnContextDataPropertyChanged));
      EditorFocusedProperty = EditorFocusedPropertyKey.DependencyProperty;
      // The default top padding of 5 is copied into the editor only in
      // InitializeSyntaxEditorResources, so changes after the template is applied do not reach the
      // editor.
      EditorPaddingProperty = DependencyProperty.Register("EditorPadding", typeof(Thickness), typeof(RenravelExpressionTextBox), new PropertyMetadata(new Thickness(0, 5, 0, 0)));
      IsLookupProperty = DependencyProperty.Register("IsLookup", typeof(bool), typeof(RenravelExpressionTextBox), new PropertyMetadata(false, OnIsLookupPropertyChanged));
      IsMultiLineProperty = DependencyProperty.Register("IsMultiLine", typeof(bool), typeof(RenravelExpressionTextBox), new PropertyMetadata(false));
      // No change callback is given, so only the value present when the template is applied
      // reaches the completion provider.
      OperatingContextProperty = DependencyProperty.Register("OperatingContext", typeof(Context), typeof(RenravelExpressionTextBox), new PropertyMetadata(null));
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelExpressionTextBox), new FrameworkPropertyMetadata(typeof(RenravelExpressionTextBox)));
      // Adds a callback for this type so toggling IsReadOnly also locks or unlocks the hosted
      // editor's document.
      IsReadOnlyProperty.OverrideMetadata(typeof(RenravelExpressionTextBox), new FrameworkPropertyMetadata(OnIsReadOnlyPropertyChanged));
      TextProperty.OverrideMetadata(typeof(RenravelExpressionTextBox), new FrameworkPropertyMetadata(OnTextPropertyChanged));
    }
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // If the template has no SyntaxEditor named InputTextBox, nothing below runs and the sync
      // callbacks keep skipping their work.
      _syntaxEditor = GetTemplateChild("InputTextBox") as SyntaxEditor;
      if (_syntaxEditor != null)
      {
        InitializeSyntaxEditorResources(_syntaxEditor);
        ExpressionKeywordProviderService keywordService = new ExpressionKeywordProviderService();
        _completionItemResolver = new ExpressionCompletionItemResolver(keywordService.Keywords.ToArray());
        // A ContextData value that is not an IVariableDefinitionCollection reaches the resolver as
        // null.
        _completionItemResolver.SetContextData(ContextData as IVariableDefinitionCollection);
        _completionItemResolver.SetLookup(IsLookup);
        // When OperatingContext is null the provider falls back to the current project's context.
        VariableCompletionProvider completionProvider = new VariableCompletionProvider(_completionItemResolver, (IOperatingContext)OperatingContext ?? ProjectDefinition.Current.Context);
        ClassificationTypeProvider classificationTypeProvider = new ClassificationTypeProvider();
        // tagger for language parser and highlighting
        Parser parser = new Parser(RenravelGrammar.Current);
        // The language is replaced first, so both services below attach to this new language.
        _syntaxEditor.Document.Language = new Language(Lexer.Current, parser);
        _syntaxEditor.Document.Language.RegisterService(new TokenTaggerProvider(classificationTypeProvider));
        // Registered under this interface so OnSyntaxEditorDocumentTextChanged can fetch it again
        // to open sessions.
        _syntaxEditor.Document.Language.RegisterService<IRenravelCompletionProvider>(completionProvider);
        // The hosted editor shows and edits this text box's Text.
        _syntaxEditor.Text = Text ?? string.Empty;
        // Subscribing after the initial copy keeps that assignment from running the handler.
        _syntaxEditor.DocumentTextChanged += OnSyntaxEditorDocumentTextChanged;
      }
    }

    private static void OnTextPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SyntaxEditor syntaxEditor = ((RenravelExpressionTextBox)o)._syntaxEditor;
      string text = (string)e.NewValue ?? string.Empty;
      // The inequality test ends the echo: an editor edit sets Text, this callback then finds
      // equal text and stops. A null Text becomes an empty string.
      if (syntaxEditor != null && syntaxEditor.Text != text) syntaxEditor.Text = text;
    }

    private static void OnIsReadOnlyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SyntaxEditor syntaxEditor = ((RenravelExpressionTextBox)o)._syntaxEditor;
      if (syntaxEditor != null)
      {
        syntaxEditor.Document.IsReadOnly = (bool)e.NewValue;
      }
    }
    private static void OnContextDataPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      RenravelExpressionTextBox control = (RenravelExpressionTextBox)o;
      if (control._completionItemResolver != null)
      {
        IVariableDefinitionCollection contextData = e.NewValue as IVariableDefinitionCollection;
        control._completionItemResolver.SetContextData(contextData);
      }
    }
    private static void OnIsLookupPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      RenravelExpressionTextBox control = (RenravelExpressionTextBox)o;
      if (control._completionItemResolver != null)
      {
        // Converts the boxed new value to the bool the resolver expects.
        bool isLookup = Convert.ToBoolean(e.NewValue);
        control._completionItemResolver.SetLookup(isLookup);
      }
    }
    private void InitializeSyntaxEditorResources(SyntaxEditor editor)
    {
      // Copies EditorPadding into the editor; the transparent brushes below keep hover and focus
      // from changing its look, and the caret takes this control's Foreground.
      editor.Resources[AssetResourceKeys.EditPaddingNormalThicknessKey] = new Thickness(EditorPadding.Left, EditorPadding.Top, EditorPadding.Right, EditorPadding.Bottom);
      editor.Resources[AssetResourceKeys.EditBorderFocusedBrushKey] = Brushes.Transparent;
      editor.Resources[AssetResourceKeys.EditBackgroundHoverBrushKey] = Brushes.Transparent;
      editor.Resources[AssetResourceKeys.EditBackgroundFocusedBrushKey] = Brushes.Transparent;
      editor.Resources[AssetResourceKeys.EditBorderHoverBrushKey] = Brushes.Transparent;
      editor.Resources[AssetResourceKeys.EditCaretBackgroundNormalBrushKey] = Foreground;
      // Only the view active now is watched for focus changes.
      editor.ActiveView.HasFocusChanged += OnActiveViewHasFocusChanged;
      editor.Document.IsReadOnly = IsReadOnly;

      // Workaround for margin issue.
      System.Reflection.FieldInfo fieldInfo = editor.ActiveView.GetType().GetField(
        "#k9b", System.Reflection.BindingFlags.NonPublic |
        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
      // Looks up a non-public instance field on the view's runtime type; if the field is absent or
      // its value is not a FrameworkElement, the margin is left as is.
      if (fieldInfo != null)
      {
        FrameworkElement gutter = fieldInfo.GetValue(editor.ActiveView) as FrameworkElement;
        if (gutter != null) gutter.Margin = new Thickness(0, 0, 0, 0);
      }
    }


    private void OnActiveViewHasFocusChanged(object sender, EventArgs e)
    {
      IEditorView view = sender as IEditorView;
      // Read-only properties can only be set through the private key.
      if (view != null) SetValue(EditorFocusedPropertyKey, view.HasFocus);
    }
    private void OnSyntaxEditorDocumentTextChanged(object s, EditorSnapshotChangedEventArgs e)
    {
      SyntaxEditor control = (SyntaxEditor)s;
      // Skips the assignment when equal, which would otherwise start the echo through
      // OnTextPropertyChanged.
      if (Text != control.Text) Text = control.Text;
      // Only a single typed '.' or ':' triggers completion; pasted or longer text does not.
      if (e.TypedText == "." || e.TypedText == ":")
      {
        bool canCommitWithoutPopup;

        // check for enum type variable which has ':' on the first variable item.
        bool isEnum = e.TypedText == ":";

        // The resolver reports canCommitWithoutPopup and may change isEnum by reference; the typed
        // character is appended, so a returned source "Customer" becomes "Customer." before the
        // check below.
        string completionSource = _completionItemResolver.GetCompletionSource(control.ActiveView, out canCommitWithoutPopup, ref isEnum) + e.TypedText;

        if (completionSource.IsNotEmpty() && _completionItemResolver.CanCompleteStatement(completionSource, canCommitWithoutPopup))
        {
          // Opens the session through the provider registered in OnApplyTemplate, passing isEnum
          // as the resolver left it.
          control.Document.Language.GetService<IRenravelCompletionProvider>().RequestSession(control.ActiveView, true, isEnum);
        }
      }
    }
  }
}
