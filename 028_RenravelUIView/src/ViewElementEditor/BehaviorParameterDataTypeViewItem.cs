/*
 * Presents a data type as an item in a parameter type selection, wrapping either a full type
 * definition or only a type name with a namespace. The type-definition constructor copies display
 * name, qualified names, name and namespace from the definition once, so later changes to the
 * definition are not reflected in the cached names. The name-only constructor sets just the
 * display name and namespace, leaving TypeDefinition, Name, both qualified names and Id null.
 * Name, Namespace and TypeDefinition raise PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace Renravel.UI.View.ViewElementEditor
{
  public class BehaviorParameterDataTypeViewItem : INamespaceProvider, INotifyPropertyChanged
  {
    private readonly string displayName;
    private readonly string localizedQualifiedName;
    private readonly string qualifiedName;
    public static string RelatedEnumerationName
    {
      get
      {
        return "[Related entity]";
      }
    }

    public string DisplayName
    {
      get
      {
        return this.displayName;
      }
    }

    public string LocalizedQualifiedName
    {
      get
      {
        return this.localizedQualifiedName;
      }
    }
    private string name;
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        if (string.Equals(this.name, value, StringComparison.Ordinal))
          return;
        this.name = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (Name)));
      }
    }
    private NamespaceInfo namespaceInfo;
    public NamespaceInfo Namespace
    {
      get
      {
        return this.namespaceInfo;
      }
      set
      {
        if (this.namespaceInfo == value)
          return;
        this.namespaceInfo = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (Namespace)));
      }
    }

    public string QualifiedName
    {
      get
      {
        return this.qualifiedName;
      }
    }
    private ITypeDefinition typeDefinition;
    public ITypeDefinition TypeDefinition
    {
      get
      {
        return this.typeDefinition;
      }
      set
      {
        if (object.Equals(this.typeDefinition, value))
          return;
        this.typeDefinition = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (TypeDefinition)));
      }
    }

    /// <summary>
    /// The wrapped type definition's identifier; a bare type name has none.
    /// </summary>
    public Renravel.Common.Identifiers.Identifier Id => this.typeDefinition?.Id;

    /// <summary>
    /// True only for another item of this class whose type definitions are equal by object.Equals
    /// and whose display names match ordinally; namespaces are not compared, so two name-only items
    /// "Int32" with different namespaces are equal.
    /// </summary>
    public bool Equals(Renravel.Common.Identifiers.IIdentifierProvider other) => other is BehaviorParameterDataTypeViewItem item && Equals(this.typeDefinition, item.typeDefinition) && string.Equals(this.displayName, item.displayName, StringComparison.Ordinal);

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
      // The handler is copied to a local first, so a subscriber removed between the check and the
      // call cannot cause a null invocation.
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, eventArgs);
    }

    /// <summary>
    /// TypeDefinition is assigned first because the following lines read from it; a null argument
    /// therefore fails at the DisplayName read. No listener can exist yet, so the notifications
    /// raised here go nowhere.
    /// </summary>
    public BehaviorParameterDataTypeViewItem(ITypeDefinition typeDefinition)
    {
      this.TypeDefinition = typeDefinition;
      this.displayName = this.TypeDefinition.DisplayName;
      this.localizedQualifiedName = this.TypeDefinition.LocalizedQualifiedName;
      this.Name = this.TypeDefinition.Name;
      this.Namespace = this.TypeDefinition.Namespace;
      this.qualifiedName = this.TypeDefinition.QualifiedName;
    }

    /// <summary>
    /// Leaves qualifiedName and localizedQualifiedName unset, so QualifiedName and
    /// LocalizedQualifiedName return null for such items.
    /// </summary>
    public BehaviorParameterDataTypeViewItem(string typeName, NamespaceInfo namespaceInfo)
    {
      this.displayName = typeName;
      this.Namespace = namespaceInfo;
    }
  }
}
