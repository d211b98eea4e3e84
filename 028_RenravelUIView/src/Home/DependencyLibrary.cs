/*
 * Wraps a LibraryDco as a checkable, selectable entry for a check-box list and raises
 * PropertyChanged when a property's value changes. IsLocked freezes IsChecked: while it is true,
 * assignments to IsChecked are ignored. A locked entry therefore keeps whatever check state it had
 * when it was locked.
 */
using System.ComponentModel;
using Renravel.Common.Attribute;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.Home
{
  public class DependencyLibrary : ICheckBoxListItem, INotifyPropertyChanged
  {
    #region Fields

    private bool _isChecked;
    private LibraryDco _libraryDco;
    private bool _isLocked;

    #endregion

    #region Constructors

    /// <summary>
    /// Entries created through this overload start unchecked.
    /// </summary>
    public DependencyLibrary(LibraryDco libraryDco)
      : this (libraryDco, false)
    {
      
    }

    public DependencyLibrary(LibraryDco libraryDco, bool isChecked)
    {
      LibraryDco = libraryDco;
      // IsLocked is still false at this point, so the initial check state always takes effect.
      IsChecked = isChecked;
    }

    #endregion

    #region Implementation of INotifyPropertyChanged

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Implementation of ICheckBoxListItem

    public bool IsChecked
    {
      get
      {
        return _isChecked;
      }
      set
      {
        if (_isChecked == value)
          return;

        // A rejected assignment on a locked entry leaves the field unchanged and raises no
        // PropertyChanged.
        if (IsLocked == false)
        {
          _isChecked = value;
          OnPropertyChanged("IsChecked");
        }
      }
    }

    #endregion


    /// <summary>
    /// Gets/sets the library data carrier.
    /// </summary>
    public LibraryDco LibraryDco
    {
      get
      {
        return _libraryDco;
      }
      set
      {
        if (Equals(_libraryDco, value))
          return;

        _libraryDco = value;
        OnPropertyChanged("LibraryDco");
      }
    }

    /// <summary>
    /// Selection is independent of IsChecked and is not affected by IsLocked.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        if (_isSelected == value)
          return;

        _isSelected = value;
        OnPropertyChanged(@"IsSelected");
      }
    }

    private bool _isSelected;

    /// <summary>
    /// Gets/sets whether the IsChecked setting is locked. If so, further applications to the IsChecked property do nothing.
    /// </summary>
    public bool IsLocked
    {
      get
      {
        return _isLocked;
      }
      set
      {
        if (_isLocked == value)
          return;

        _isLocked = value;
        OnPropertyChanged("IsLocked");
      }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the delegate to a local means a subscriber removed between the null check and the
      // call cannot cause a null invocation.
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
