/*
 * Declares the properties editor for a view element. It combines the display field values and
 * their provider, the containing view definition, the library and the container editor. IsReadOnly
 * is get-only, so only the implementation decides editability.
 */
using System;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.WebService;

namespace Renravel.UI.View.ViewEditorCommon
{
    public interface IViewElementPropertiesEditorViewModel :
        IDataEditorViewModel
    {
        ChangeMonitor ChangeMonitor { get; set; }
        FieldValueCollection DisplayFieldValueCollection { get; set; }
        bool IsReadOnly { get; }
        ILibraryDefinition LibraryDefinition { get; set; }
        IViewElementContainerDefinition ViewDefinition { get; set; }
        ViewElementContainerEditorViewModelBase ViewEditorViewModel { get; set; }
        IViewElementFieldValueProvider ViewElementFieldValueProvider { get; set; }

        /// <summary>
        /// Lets listeners react to field edits without polling DisplayFieldValueCollection.
        /// </summary>
        event EventHandler<FieldChangedEventArgs> FieldChanged;
    }
}
