using System.Xml.Linq;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides means to handle selectable elements in the diagram.
    /// </summary>
    public interface ISelectableElement
    {
        #region Properties

        /// <summary>
        ///     Gets the type of the element.
        /// </summary>
        SelectableElementType ElementType { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the element, e.g. for the clipboard.
        /// </summary>
        XElement ToXml();

        #endregion
    }

    /// <summary>
    ///     Selectable types
    /// </summary>
    public enum SelectableElementType
    {
        /// <summary>
        /// A diagram node.
        /// </summary>
        Node,
        /// <summary>
        /// A connection between nodes.
        /// </summary>
        Connection
    }
}
