/*
 * Presents one batch of pending synchronization changes as an expandable tree row whose child rows
 * sit in an observable collection. The batch carrier drives the type label: the BatchChangeDco
 * setter raises change notifications for both itself and ComponentTypeDescription, so bindings
 * refresh the label whenever the batch is replaced. Construction goes through the base
 * component-based constructor first, then stores the batch and copies the given children.
 */
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Common;
using MiriRa.Project;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ComponentChangeType = Renravel.Dal.Interface.ComponentChangeType;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Renravel.UI.View.Synchronization
{

  public class BatchPendingChangeViewItem : PendingChangeViewItem
  {
    private readonly ObservableCollection<PendingChangeViewItem> children;
    private bool isExpanded;
    private BatchChangeDco batchChangeDco;

    /// <summary>
    /// Maps the batch type to a fixed label. Only the behaviors and usages batches, and any
    /// unlisted type, reuse the base description, e.g. a base description of "Widget" with
    /// LibraryAndUsages gives "Widget and its usages".
    /// </summary>
    public override string ComponentTypeDescription
    {
      get
      {
        string componentTypeDescription = base.ComponentTypeDescription;
        switch (BatchChangeDco.BatchType)
        {
          case BatchType.SelectedLibraryNormal:
            return "Library";

          case BatchType.SelectedLibraryDependencies:
            return "Library dependencies";

          case BatchType.SelectedLibraryDependents:
            return $"Library and its dependents";

          case BatchType.Project:
            return "Project";

          case BatchType.ProjectAndAllLibraries:
            return $"Project and its libraries";

          case BatchType.LibraryAndBehaviors:
            return $"{componentTypeDescription} and its behaviors";

          case BatchType.LibraryAndUsages:
            return $"{componentTypeDescription} and its usages";

          default:
            return componentTypeDescription;
        }
      }
    }

    public override bool IsExpanded
    {
      get { return isExpanded; }
      set
      {
        // Skips notification when the value is unchanged, so setting a tree node to its current
        // state raises nothing.
        if (isExpanded == value) return;
        isExpanded = value;
        OnPropertyChanged();
      }
    }

    public override bool IsExpandable { get { return true; } }

    public override ObservableCollection<PendingChangeViewItem> Children { get { return children; } }

    public BatchChangeDco BatchChangeDco { get { return batchChangeDco; } set { if (Equals(batchChangeDco, value)) return; batchChangeDco = value; OnPropertyChanged("ComponentTypeDescription"); OnPropertyChanged(); } }

    /// <summary>
    /// A batch with no owner model and no children of its own.
    /// </summary>
    public BatchPendingChangeViewItem(BatchChangeDco batchChange, PropertyChangedEventHandler propertyChangedHandler)
      : this(batchChange, Enumerable.Empty<PendingChangeViewItem>(), propertyChangedHandler, null)
    {
    }

    public BatchPendingChangeViewItem(BatchChangeDco batchChange,
                                      IEnumerable<PendingChangeViewItem> children,
                                      PropertyChangedEventHandler propertyChangedHandler,
                                      IEditableComponent editableComponent)
      : base(ComponentChangeType.ModelActionComponent, propertyChangedHandler, editableComponent)
    {
      // Assigned through the property so the label notification fires. The base constructor has
      // already set the id, name and location from the editable component, which is null for the
      // two-argument constructor.
      BatchChangeDco = batchChange;
      // The children are copied into a new collection, so later changes to the passed sequence do
      // not show up here.
      this.children = new ObservableCollection<PendingChangeViewItem>(children);
    }


    /// <summary>
    /// True when the other batch reports any file path of this batch as contained; a batch with no
    /// files never intersects.
    /// </summary>
    public bool IntersectsWith(BatchChangeDco otherBatch)
    {
      return BatchChangeDco.Files.Any(file => otherBatch.Contains(file.FilePath));
    }

    /// <summary>
    /// Library batches resolve the name of the project library whose Id equals LibraryId, and First
    /// throws if none matches. Project batches give the current project name, and any other type
    /// gives an empty string.
    /// </summary>
    private static string RetrieveComponentNameOrDefault(BatchChangeDco o)
    {
      switch (o.BatchType)
      {
        case BatchType.SelectedLibraryNormal:
        case BatchType.SelectedLibraryDependents:
        case BatchType.SelectedLibraryDependencies:
          return ProjectDefinition.Current.Libraries.First(library => library.Id == o.LibraryId).Name;

        case BatchType.Project:
        case BatchType.ProjectAndAllLibraries:
          return ProjectDefinition.Current.Name;

        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// All five library and project batch types are located in the current project, so they return
    /// its name; other types return an empty string.
    /// </summary>
    private static string RetrieveLocationNameOrDefault(BatchChangeDco o)
    {
      switch (o.BatchType)
      {
        case BatchType.SelectedLibraryNormal:
        case BatchType.SelectedLibraryDependents:
        case BatchType.SelectedLibraryDependencies:
        case BatchType.Project:
        case BatchType.ProjectAndAllLibraries:
          return ProjectDefinition.Current.Name;
        default:
          return string.Empty;
      }
    }
  }
}
