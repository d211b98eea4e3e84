using System;
using System.Windows;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Common
{
  /// <summary>
  /// This model is required for saving sources to project file.
  /// Service interface binding <see cref="IDiagramModel"/>
  /// </summary>
  public interface IHierarchicalDiagramModel : IDiagramModel
  {
    #region Properties

    /// <summary>
    /// The get and set functions let the diagram viewport be read and restored without the model
    /// holding the view.
    /// </summary>
    Func<Rect> GetViewPortFunction { get; }

    Action<Rect> SetViewPortFunction { get; }

    #endregion
  }
}
