/*
 * Backs the debugger panel with two Prism commands that step over or continue the session held by
 * DebuggerControlService. Both commands are created once in the constructor, each bound to a
 * private execute method.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;
using MiriRa.Debugging;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls.DebuggerControlPanel
{
    public class DebuggerControlPanelViewModel : UserControlViewModelBase
    {
        private DelegateCommand _debuggerNextCommand;
        private DelegateCommand _debuggerContinueCommand;

        public DelegateCommand DebuggerNextCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _debuggerNextCommand;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Reassigning the same command instance is ignored, so OnPropertyChanged is raised
                // only for a new command. The continue command follows the same rule.
                if (Equals(objA: _debuggerNextCommand, objB: value))
                {
                    return;
                }

                _debuggerNextCommand = value;
                OnPropertyChanged(propertyName: nameof(DebuggerNextCommand));
            }
        }

        public DelegateCommand DebuggerContinueCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _debuggerContinueCommand;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(objA: _debuggerContinueCommand, objB: value))
                {
                    return;
                }

                _debuggerContinueCommand = value;
                OnPropertyChanged(propertyName: nameof(DebuggerContinueCommand));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DebuggerControlPanelViewModel()
        {
            // Both are created with only an execute delegate, so Prism's DelegateCommand reports
            // them as always executable.
            DebuggerNextCommand = new DelegateCommand(executeMethod: DebuggerNextCommandExecuteMethod);
            DebuggerContinueCommand = new DelegateCommand(executeMethod: DebuggerContinueCommandExecuteMethod);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DebuggerContinueCommandExecuteMethod()
        {
            // CurrentSession is read when the command runs, not at construction, so the command
            // acts on whichever session is current when it is invoked.
            DebuggerControlService.CurrentSession.Continue();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DebuggerNextCommandExecuteMethod()
        {
            // Next maps to StepOver on that current session.
            DebuggerControlService.CurrentSession.StepOver();
        }
    }
}
