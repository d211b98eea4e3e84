/*
 * Builds the entries of a toolbox tree. An entry is one of three kinds: a leaf for one view
 * element, a group whose children are leaves, or a library entry that has no children. Children is
 * never null.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.Project;
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.ViewEditor
{
    /// <summary>
    /// An entry of the view editor's toolbox: one view element, a named group of them, or a named
    /// library entry (the Element Pack).
    /// </summary>
    public class ViewElementItemContainer
    {
        public ViewElementItemContainer(IViewElementDefinition viewElementDefinition)
        {
            ViewElementDefinition = viewElementDefinition;
            // Uses Name when no display name is set. A null definition throws here.
            DisplayName = viewElementDefinition.ViewElementDisplayName ?? viewElementDefinition.Name;
            LibraryDefinition = viewElementDefinition.LibraryDefinition;
            Children = Enumerable.Empty<ViewElementItemContainer>();
        }

        /// <summary>
        /// A group leaves ViewElementDefinition and LibraryDefinition null.
        /// </summary>
        public ViewElementItemContainer(string displayName, IEnumerable<IViewElementDefinition> viewElementDefinitions)
        {
            DisplayName = displayName;
            // Each definition is wrapped as a leaf, so a group is only one level deep. ToList
            // builds the list once, so enumerating Children again does not create new containers.
            Children = viewElementDefinitions.Select(viewElement => new ViewElementItemContainer(viewElement)).ToList();
        }

        public ViewElementItemContainer(string displayName, ILibraryDefinition libraryDefinition)
        {
            DisplayName = displayName;
            LibraryDefinition = libraryDefinition;
            Children = Enumerable.Empty<ViewElementItemContainer>();
        }

        public IViewElementDefinition ViewElementDefinition { get; }

        public string DisplayName { get; }

        public ILibraryDefinition LibraryDefinition { get; }

        public IEnumerable<ViewElementItemContainer> Children { get; }
    }
}
