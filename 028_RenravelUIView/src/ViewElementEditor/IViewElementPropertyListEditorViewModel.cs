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
    /// The members of <see cref="ViewElementPropertyListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IViewElementPropertyListEditorViewModel : IPropertyListEditorViewModel<IViewElementDefinition>
    {

    }
}
