/*
 * Declares the content instruction editor, a page instruction editor that picks a container node
 * from a list and holds expression text for view elements and a target element id suffix.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.View;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the content instruction editor
    /// </summary>
    public interface IContentInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        /// <summary>
        /// A plain List, so changes to its items raise no collection notifications.
        /// </summary>
        List<ViewDiagramNode> AvailableContainerViewElementNodes { get; }
        ViewDiagramNode SelectedContainer { get; set; }
        string ViewElementListExpressionText { get; set; }
        string ContainerLabel { get; }
        bool DisplayViewElementList { get; }
        string ViewElementsListLabel { get; }
        string TargetElementIdSuffixText { get; set; }
    }
}
