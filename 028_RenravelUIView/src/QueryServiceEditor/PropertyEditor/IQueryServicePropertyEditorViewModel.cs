namespace Renravel.UI.View.QueryServiceEditor.PropertyEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EntityEditor;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the query service property editor
    /// </summary>
    public interface IQueryServicePropertyEditorViewModel : IPropertyEditorViewModel<IQueryServiceDefinition>
    {

    }
}
