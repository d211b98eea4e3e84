namespace Renravel.UI.View.ViewElementEditor
{
    using MiriRa.Entity;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using Renravel.UI.View.EntityEditor;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Infrastructure.UserInterface;
    using System.Windows.Controls;
    using System.Windows;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Composition;
    using MiriRa;

    /// <summary>
    /// Defines the view model for the view element property editor
    /// </summary>
    public interface IViewElementPropertyEditorViewModel : IPropertyEditorViewModel<IViewElementDefinition>
    {

    }
}
