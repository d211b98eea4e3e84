/*
 * Declares the watch view's bindings: a command that reloads the variables, and the tree of
 * inspector rows the view shows.
 */
namespace Renravel.UI.View.Debugging
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Renravel.Common.Extension;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Debugging;
    using MiriRa.Debugging.Interface;
    using MiriRa.Project;
    using Prism.Commands;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the debugger watch view
    /// </summary>
    public interface IDebuggerWatchViewModel : IDataEditorViewModel
    {
        DelegateCommand RefreshVariablesCommand { get; }
        /// <summary>
        /// Holds only the top rows of the watch tree; deeper rows are reached through each item's
        /// Children.
        /// </summary>
        ObservableCollection<ObjectInspectorItem> InspectionItems { get; }
    }
}
