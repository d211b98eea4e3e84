using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Class VisualHost.
    /// </summary>
    public class VisualHost : FrameworkElement
    {
        /// <summary>
        /// The visuals
        /// </summary>
        private readonly VisualCollection _visuals;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualHost"/> class.
        /// </summary>
        public VisualHost()
        {
            // Passing this makes the host the visual parent of every visual added to the
            // collection. A visual that already has another parent cannot be added.
            _visuals = new VisualCollection(this);
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>The children.</value>
        public VisualCollection Children => _visuals;

        /// <summary>
        /// Gets the <see cref="T:System.Windows.Media.Visual" /> child at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child element. This should not return null; if the provided index is out of range, an exception is thrown.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // An empty collection gives a count of zero, so any index fails here.
            if (index < 0 || index >= _visuals.Count)
                throw new ArgumentOutOfRangeException();
            // Layout, rendering and hit testing only reach the added visuals through this override
            // and VisualChildrenCount below, so both must read the same collection.
            return _visuals[index];
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        /// <returns>The number of visual child elements for this element.</returns>
        protected override int VisualChildrenCount => _visuals.Count;
    } // End class
} // End namespace 
