/*
 * Lets the user enter one translation key and, on commit, adds it to the local translation keys of
 * the view element definition. OK stays disabled while the key is null, empty or whitespace.
 */
using System;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ViewElementEditor
{
  public class TranslationKeyEditorViewModel : DataEditorViewModel, ITranslationKeyEditorViewModel
  {
    private string translationKey;
    private IViewElementDefinition viewElementDefinition;
    public IViewElementDefinition ViewElementDefinition
    {
      get
      {
        return this.viewElementDefinition;
      }
      set
      {
        if (object.Equals(this.viewElementDefinition, value))
          return;
        this.OnPropertyChanging("ViewElementDefinition");
        this.viewElementDefinition = value;
        this.OnPropertyChanged("ViewElementDefinition");
      }
    }
    public string TranslationKey
    {
      get
      {
        return this.translationKey;
      }
      set
      {
        if (string.Equals(this.translationKey, value, StringComparison.Ordinal))
          return;
        this.OnPropertyChanging("TranslationKey");
        this.translationKey = value;
        this.OnPropertyChanged("TranslationKey");
        // The key decides whether OK may run, so each change makes the command re-query
        // CanExecuteOkCommand.
        this.OkButtonCommand.RaiseCanExecuteChanged();
      }
    }

    public TranslationKeyEditorViewModel(ITranslationKeyEditorView view)
      : base(view)
    {
    }

    protected override bool CanExecuteOkCommand()
    {
      return !string.IsNullOrWhiteSpace(this.TranslationKey);
    }

    protected override void PerformCommitChanges()
    {
      // Wraps the raw text in a new TranslationKey; ViewElementDefinition must already be set, or
      // this line fails on the null reference.
      this.ViewElementDefinition.LocalTranslationKeys.Add(new TranslationKey(this.TranslationKey));
    }
  }
}
