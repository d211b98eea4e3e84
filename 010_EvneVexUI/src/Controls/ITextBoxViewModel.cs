/*
 * Declares a text box view model holding text, caret position, enabled and validity state, a
 * text-changed event with its connector, and an update-trigger setting. Validation is available
 * both as the IsValid property and as the Validate call.
 */
using EvneVex.UI.Behaviors;
using System;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Explicit is the first member, so it is the enum's default value. The three names match
    /// members of WPF's UpdateSourceTrigger.
    /// </summary>
    public enum TextBoxUpdateSourceTrigger
    {
        Explicit,
        LostFocus,
        PropertyChanged
    }

    public interface ITextBoxViewModel
        : IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable
    {
        event EventHandler<TextChangedEventArgs> TextChanged;
        int CaretIndex { get; set; }
        bool IsEnabled { get; }
        bool IsValid { get; }
        string Text { get; set; }
        TextChangedEventConnector TextChangedConnector { get; }
        TextBoxUpdateSourceTrigger UpdateSourceTrigger { get; }
        string GetCurrentText();
        void ResetToModelValue();
        bool Validate();
    }
}
