using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MiriRa.View
{
  public class TranslationKey : INotifyPropertyChanged
  {
    #region FIELDS

    private string mKey;

    #endregion

    #region EVENTS

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region PROPERTIES

    public string Key
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mKey; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (string.Equals(mKey, value, StringComparison.Ordinal))
        {
          return;
        }

        mKey = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
      }
    }

    #endregion

    #region (de)constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TranslationKey(string key)
    {
      Key = key;
    }

    #endregion

    #region Property change notification methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    [GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
    [DebuggerNonUserCode]
    protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke(this, eventArgs);
    }

    #endregion
  }
}
