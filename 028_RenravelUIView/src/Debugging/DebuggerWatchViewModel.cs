/*
 * Drives the debugger watch list. ConfigureCommands builds the refresh command, and
 * InitializeModel runs it once the inspection collection and the inspector helper exist, provided
 * a debugger is attached. A refresh asks the current debug session for its variables. When they
 * arrive, the paths of expanded items are gathered from the old tree, new items are built from the
 * variables sorted by name with those paths passed to the helper, and the visible collection is
 * replaced through the dispatcher. Debugger state changes only make the command re-check whether a
 * refresh can run.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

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

    #endregion

    public class DebuggerWatchViewModel : DataEditorViewModel, IDebuggerWatchViewModel
    {
        /// <summary>
        /// Created in InitializeModel from the current debugger service and the project's build
        /// context. It turns each received variable into an inspector item.
        /// </summary>
        private ObjectInspectorHelper objectInspectorHelper;

        private DelegateCommand refreshVariablesCommand;

        private ObservableCollection<ObjectInspectorItem> inspectionItems;

        public DebuggerWatchViewModel(IDebuggerWatchView view)
            : base(view)
        {
        }

        public DelegateCommand RefreshVariablesCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.refreshVariablesCommand;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (object.Equals(this.refreshVariablesCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(RefreshVariablesCommand));

                this.refreshVariablesCommand = value;
                this.OnPropertyChanged(nameof(RefreshVariablesCommand));
            }
        }

        public ObservableCollection<ObjectInspectorItem> InspectionItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.inspectionItems;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.OnPropertyChanging(nameof(InspectionItems));
                if (object.Equals(this.InspectionItems, value))
                {
                    return;
                }

                this.inspectionItems = value;
                this.OnPropertyChanged(nameof(InspectionItems));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InitializeModel(NavigationContext navigationContext)
        {
            this.InspectionItems = new ObservableCollection<ObjectInspectorItem>();

            // Must be set before the refresh below, because OnVariablesReceived uses it to build
            // items.
            this.objectInspectorHelper = new ObjectInspectorHelper(DebuggerControlService.Current, ProjectDefinition.Current.BuildContext);

            // RefreshVariablesCommand is created in ConfigureCommands and must exist by this
            // point. The refresh runs only while a debugger is attached.
            if (this.RefreshVariablesCommand.CanExecute())
            {
                this.RefreshVariablesCommand.Execute();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            this.RefreshVariablesCommand = new DelegateCommand(
                                                               this.RefreshVariables,
                                                               this.CanRefreshVariables);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformCommitChanges()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectExpandedPaths(IEnumerable<ObjectInspectorItem> items, HashSet<string> expandedPaths)
        {
            // Walks only variable items, and descends only into expanded ones, so an expanded item
            // under a collapsed parent is not recorded. For example, an expanded A holding an
            // expanded B and a collapsed C yields the paths of A and B.
            foreach (var item in items.OfType<VariableObjectPropertyInspectorItem>())
            {
                if (!item.IsExpanded)
                {
                    continue;
                }

                expandedPaths.Add(item.Variable.VariablePath);
                this.CollectExpandedPaths(item.Children, expandedPaths);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanRefreshVariables()
        {
            return DebuggerControlService.Current.IsDebuggerAttached;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshVariables()
        {
            // Results come back through the OnVariablesReceived callback rather than as a return
            // value.
            DebuggerControlService.CurrentSession.GetAvailableVariables(this.OnVariablesReceived, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Action<IDebuggerControlService> RegisterDebuggerChangeHandler()
        {
            return DebuggerControlService.Current.RegisterChangeHandler(this.OnDebuggerStateChanged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDebuggerStateChanged(IDebuggerControlService service)
        {
            // Lets bound controls re-query CanRefreshVariables, which reads whether the debugger
            // is attached.
            this.RefreshVariablesCommand.RaiseCanExecuteChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVariablesReceived(IEnumerable<global::Debugging.Variable> variables)
        {
            var expandedPaths = new HashSet<string>();
            // Read before the collection is replaced, so the helper receives the old tree's
            // expansion state when building the new items.
            this.CollectExpandedPaths(this.InspectionItems, expandedPaths);

            var items = new List<ObjectInspectorItem>();
            // Variables are sorted by Name, and any for which the helper returns null are dropped.
            foreach (var variable in variables.OrderBy(variable => variable.Name))
            {
                var inspectionItem = this.objectInspectorHelper.CreateObjectInspectorItem(null, variable, expandedPaths);
                if (inspectionItem != null)
                {
                    items.Add(inspectionItem);
                }
            }

            // All items are built first. InspectionItems is then cleared and refilled inside a
            // single dispatcher action, so every change to it goes through the dispatcher.
            this.Dispatcher.ExecAction(
                () =>
                    {
                        this.InspectionItems.Clear();
                        foreach (ObjectInspectorItem item in items)
                        {
                            this.InspectionItems.Add(item);
                        }
                    });
        }
    }
}
