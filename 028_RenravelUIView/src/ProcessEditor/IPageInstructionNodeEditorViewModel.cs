/*
 * Declares the page instruction node editor, with a parent view definition and a context each
 * picked from lists, a page instruction picked from the available ones, the current view element
 * container, and add and edit mode flags.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.Process;
    using MiriRa.View;

    /// <summary>
    /// Defines the view model for the page instruction node editor
    /// </summary>
    public interface IPageInstructionNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Settable, unlike the get-only Show flags in the instruction editor interfaces.
        /// </summary>
        bool ShowParentViewChooser { get; set; }
        List<IViewDefinition> AvailableParentViewDefinitions { get; }
        IViewDefinition SelectedParentViewDefinition { get; set; }
        IViewElementContainerDefinition CurrentViewElementContainer { get; }
        List<string> AvailableContexts { get; }
        string SelectedContext { get; set; }
        IEnumerable<IViewElementDefinition> AvailablePageInstructions { get; }
        IViewElementDefinition SelectedPageInstruction { get; set; }
        bool ShowOptions { get; }
        /// <summary>
        /// InAddMode and InEditMode are separate settable flags, and nothing in this interface ties
        /// one to the other.
        /// </summary>
        bool InAddMode { get; set; }
        bool InEditMode { get; set; }
    }
}
