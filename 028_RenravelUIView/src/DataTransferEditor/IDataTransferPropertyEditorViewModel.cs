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
    /// Defines the view model for the data transfer property editor
    /// </summary>
    public interface IDataTransferPropertyEditorViewModel : IPropertyEditorViewModel<IDataTransferDefinition>
    {

    }
}
