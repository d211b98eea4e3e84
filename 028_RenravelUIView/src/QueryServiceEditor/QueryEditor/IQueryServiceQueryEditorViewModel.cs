/*
 * Declares the query editor component of the query service editor, an
 * IModelEditorComponentViewModel over IQueryServiceDefinition, holding the query text and a
 * command to update query properties.
 */
namespace Renravel.UI.View.QueryServiceEditor.QueryEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common.Extension;
    using Infrastructure.Composition;
    using Infrastructure.Navigation;
    using Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Renravel.Infrastructure.Composition;

    using Renravel.UI.Common.UserControls;
    /// <summary>
    /// Defines the view model for the query service query editor
    /// </summary>
    public interface IQueryServiceQueryEditorViewModel : IModelEditorComponentViewModel<IQueryServiceDefinition>
    {
        /// <summary>
        /// The command takes no parameter, and both members are settable, so even the command
        /// instance can be swapped.
        /// </summary>
        DelegateCommand UpdateQueryPropertiesCommand { get; set; }
        string Query { get; set; }
    }
}
