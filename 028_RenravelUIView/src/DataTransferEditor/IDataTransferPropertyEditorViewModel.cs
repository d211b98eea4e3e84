namespace Renravel.UI.View.DataTransferEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Infrastructure.Composition;
    using MiriRa;
    using MiriRa.Analysis;
    using MiriRa.BoundedContext;
    using MiriRa.Configuration;
    using MiriRa.DataTransfer;
    using MiriRa.Entity;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;
    using Renravel.UI.View.EntityEditor;

    /// <summary>
    /// The members of <see cref="DataTransferPropertyEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IDataTransferPropertyEditorViewModel : IPropertyEditorViewModel<IDataTransferDefinition>
    {

    }
}
