/*
 * Wraps an entity definition property as a bindable option whose display name falls back to "[This
 * entity]" when no property is held, notifying listeners whenever the property is replaced.
 */
using System.ComponentModel;
using MiriRa.Entity;

namespace Renravel.UI.View.ProcessEditor
{
  public class PropertyOption : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public EntityDefinitionProperty Property
    {
      get => this.property;
      set
      {
        if (Equals(this.property, value)) return;
        this.property = value;
        // Name is derived from Property, so both change notices are raised; assigning an equal
        // property returns early and raises neither.
        this.OnPropertyChanged(propertyName: "Name");
        this.OnPropertyChanged(propertyName: "Property");
      }
    }

    public string Name
    {
      get { return this.Property == null ? ("[This entity]") : this.Property.Name; }
    }

    public PropertyOption(EntityDefinitionProperty property)
    {
      this.Property = property;
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      var handler = this.PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    private EntityDefinitionProperty property;
  }
}
