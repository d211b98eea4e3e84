/*
 * Holds the display state of one pending change row: identifier, name, location, type and
 * change-type labels, an inclusion flag and an optional editable component. Each setter compares
 * with the stored value and raises PropertyChanged only on a real change. Items are built from
 * explicit values, from values read off an IEditableComponent, or from values copied from a
 * SynchronizedFileDco. A handler passed at construction is subscribed to PropertyChanged and
 * removed again by Dispose, so callers that pass one should dispose the item.
 */
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Common;
using MiriRa.Project;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ComponentChangeType = Renravel.Dal.Interface.ComponentChangeType;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Renravel.UI.View.Synchronization
{
  public partial class PendingChangeViewItem : System.ComponentModel.INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// If not null, is removed from PropertyChanged event when this instance is disposed.
    /// </summary>
    private readonly PropertyChangedEventHandler propertyChangedHandler;

    public event PropertyChangedEventHandler PropertyChanged;
    private Identifier id;
    private string componentTypeDescription;
    private string name;
    private string location;
    private bool isIncluded;
    private string changeTypeDescription;
    private IEditableComponent editableComponent;

    public virtual Identifier Id
    {
      get { return id; }
      private set
      {
        // Equality is decided by Identifier's own comparison; equal ids raise no notification.
        if (id == value) return;
        id = value;
        OnPropertyChanged();
      }
    }

    public virtual string ComponentTypeDescription
    {
      get { return componentTypeDescription; }
      private set
      {
        // Ordinal comparison: values differing only by case, such as "Library" and "library",
        // count as a change.
        if (string.Equals(componentTypeDescription, value, StringComparison.Ordinal)) return;
        componentTypeDescription = value;
        OnPropertyChanged();
      }
    }

    public virtual bool IsExpandable => false;

    /// <summary>
    /// Leaf rows cannot expand: the getter is fixed at false and assignments have no effect.
    /// </summary>
    public virtual bool IsExpanded { get { return false; } set { } }

    /// <summary>
    /// Leaf rows report null rather than an empty collection; code walking the tree must check for
    /// null.
    /// </summary>
    public virtual ObservableCollection<PendingChangeViewItem> Children => null;

    public string Name
    {
      get { return name; }
      private set
      {
        if (string.Equals(name, value, StringComparison.Ordinal)) return;
        name = value;
        OnPropertyChanged();
      }
    }

    public string Location
    {
      get { return location; }
      private set
      {
        if (string.Equals(location, value, StringComparison.Ordinal)) return;
        location = value;
        OnPropertyChanged();
      }
    }

    public bool IsIncluded
    {
      get { return isIncluded; }
      set
      {
        if (isIncluded == value) return;
        isIncluded = value;
        OnPropertyChanged();
      }
    }

    public string ChangeTypeDescription { get { return changeTypeDescription; } private set { if (string.Equals(changeTypeDescription, value, StringComparison.Ordinal)) return; changeTypeDescription = value; OnPropertyChanged(); } }

    public IEditableComponent EditableComponent
    {
      get { return editableComponent; }
      set
      {
        if (Equals(editableComponent, value)) return;
        editableComponent = value;
        OnPropertyChanged();
      }
    }

    public PendingChangeViewItem(Identifier id,
                                 string changeName,
                                 string location,
                                 string componentTypeDescription,
                                 ComponentChangeType changeType,
                                 PropertyChangedEventHandler propertyChangedHandler)
    {
      Id = id;
      IsIncluded = false;
      // The enum value is turned into its display text here; only the text is kept, not the enum.
      ChangeTypeDescription = Renravel.Common.Utility.EnumFriendlyNameRetriever.RetrieveFriendlyName(changeType);
      Name = changeName;
      Location = location;
      ComponentTypeDescription = componentTypeDescription;
      // The handler is attached after the assignments above, so it does not receive notifications
      // for the initial values.
      this.propertyChangedHandler = propertyChangedHandler;
      if (this.propertyChangedHandler != null)
      {
        PropertyChanged += this.propertyChangedHandler;
      }
    }

    /// <summary>
    /// Builds a row from the component with no external handler, so Dispose has nothing to remove.
    /// </summary>
    public PendingChangeViewItem(ComponentChangeType changeType,
                                 IEditableComponent editableComponent)
      : this(changeType, null, editableComponent)
    {
    }

    /// <summary>
    /// Describes a changed model from the component itself: its name, its file and its component type as the synchronization log describes it.
    /// </summary>
    public PendingChangeViewItem(ComponentChangeType changeType,
                                 PropertyChangedEventHandler propertyChangedHandler,
                                 IEditableComponent editableComponent)
      : this(editableComponent?.Id, editableComponent?.DisplayName, editableComponent?.PersistencePathDetails.GetPersistencePath(),
             editableComponent == null ? null : MiriRa.Project.SynchronizationLoggingService.GetComponentTypeDescription(editableComponent),
             changeType, propertyChangedHandler)
    {
      // The field is set directly, bypassing the setter, so no EditableComponent notification is
      // raised. The id, name, path and type description have already come from the component
      // through null-conditional access, so all of them are null when the component is null.
      this.editableComponent = editableComponent;
    }

    /// <summary>
    /// Copies ready-made text from the file carrier. No handler is subscribed, so the readonly
    /// handler field stays null.
    /// </summary>
    public PendingChangeViewItem(SynchronizedFileDco synchronizedFile)
    {
      Id = synchronizedFile.Id;
      // New items start excluded; since the field already defaults to false, this raises no
      // notification.
      IsIncluded = false;
      ChangeTypeDescription = synchronizedFile.ChangeTypeDescription;
      EditableComponent = null;
      Name = synchronizedFile.Name;
      Location = synchronizedFile.Location;
      ComponentTypeDescription = synchronizedFile.ComponentTypeDescription;
    }
    public void Dispose()
    {
      // Only the handler added by the constructor is removed; other subscribers stay attached.
      if (propertyChangedHandler != null)
      {
        PropertyChanged -= propertyChangedHandler;
      }
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so the Name setter raises "Name".
    /// Callers pass an explicit name when notifying for another property.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }
}
