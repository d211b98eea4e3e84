/*
 * Combines several contracts into one editable component: component definition, identifier
 * provider, equality against identifier providers, namespace provider and property change
 * notification. On top of these it adds the component type, the model type, the owning library and
 * the persistence path details, and a method that moves the component to a target library.
 */
using System;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Project;

namespace MiriRa.Common
{
  public interface IEditableComponent :
    IComponentDefinition, IIdentifierProvider, IEquatable<IIdentifierProvider>, INamespaceProvider, INotifyPropertyChanged
  {
    #region Properties

    ComponentType ComponentType { get; }

    ILibraryDefinition LibraryDefinition { get; }

    ModelType ModelType { get; }

    PersistencePathDetailsDco PersistencePathDetails { get; }

    #endregion

    #region Methods

    void UpdateLibrary(ILibraryDefinition targetLibraryDefinition);

    #endregion
  }
}
