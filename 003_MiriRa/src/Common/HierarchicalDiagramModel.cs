using System;
using System.ComponentModel;
using System.Windows;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.Common
{
    /// <summary>
    /// The model holds no view port of its own; reading or moving the visible area always goes
    /// through the two delegates given to the constructor.
    /// </summary>
    public class HierarchicalDiagramModel : FlowDiagramModel, IHierarchicalDiagramModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Returns a function that when called returns the current diagram model's view port
        /// </summary>
        public Func<Rect> GetViewPortFunction { get; }
        /// <summary>
        ///     An action that is called in order to set the diagram model's current viewport
        /// </summary>
        public Action<Rect> SetViewPortFunction { get; }

        /// <summary>
        ///     create a new <see cref="HierarchicalDiagramModel"/>
        /// </summary>
        /// <param name="getViewPortFunction"></param>
        /// <param name="setViewPortFunction"></param>
        public HierarchicalDiagramModel([NotNull] Func<Rect> getViewPortFunction, [NotNull] Action<Rect> setViewPortFunction)
        {
            // Both delegates are required, so a null is rejected here rather than failing later
            // when the view port is first read or set.
            Guard.NullArgument(getViewPortFunction, "getViewPortFunction");
            Guard.NullArgument(setViewPortFunction, "setViewPortFunction");

            GetViewPortFunction = getViewPortFunction;
            SetViewPortFunction = setViewPortFunction;
        }

    }
}
