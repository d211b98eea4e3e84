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
    /// The members of <see cref="QueryServicePropertyEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IQueryServicePropertyEditorViewModel : IPropertyEditorViewModel<IQueryServiceDefinition>
    {

    }
}
