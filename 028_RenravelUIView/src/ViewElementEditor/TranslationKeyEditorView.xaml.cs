/*
 * Hosts the translation key editor markup. Its view model is stored as the DataContext, so the
 * markup binds directly to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
  public partial class TranslationKeyEditorView : ViewUserControlBase, ITranslationKeyEditorView, IView, INotifyPropertyChanged, IDisposable
  {
    public ITranslationKeyEditorViewModel ViewModel
    {
      get
      {
        return (ITranslationKeyEditorViewModel) this.DataContext;
      }
      set
      {
        // Skips reassigning an equal view model, so DataContext is not reset for the same
        // instance.
        if (object.Equals(this.ViewModel, value))
          return;
        this.DataContext = value;
      }
    }

    public TranslationKeyEditorView()
    {
      this.InitializeComponent();
    }
  }
}
