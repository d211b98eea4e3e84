namespace Renravel.UI.View.ViewElementEditor
{
    using System;
    using System.Linq;
    using Renravel.UI.Common.UserControls;
    using MiriRa.View;
    using Renravel.UI.View.EntityEditor;
    using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
    using System.Windows;
    using MiriRa.Entity;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the view element property list editor
    /// </summary>
    public interface IViewElementPropertyListEditorViewModel : IPropertyListEditorViewModel<IViewElementDefinition>
    {

    }
}
