/*
 * Code-behind for a debugger control panel view. It exposes a watch command as a dependency
 * property for bindings and creates its own DebuggerControlPanelViewModel before the XAML content
 * is built.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.DebuggerControlPanel
{
    public partial class DebuggerControlPanel : ViewUserControlBase, IDebuggerControlPanelView
    {
        /// <summary>
        /// Defaults to null and is registered on this control, so XAML and bindings can supply the
        /// command.
        /// </summary>
        public static readonly DependencyProperty DebuggerWatchCommandProperty =
            DependencyProperty.Register("DebuggerWatchCommand", typeof(Prism.Commands.DelegateCommand), typeof(DebuggerControlPanel), new PropertyMetadata(defaultValue: null));
        
        public Prism.Commands.DelegateCommand DebuggerWatchCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (Prism.Commands.DelegateCommand)GetValue(dp: DebuggerWatchCommandProperty);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Equal commands return early, so OnPropertyChanged fires only on a real change.
                // Bindings and XAML write the property with SetValue directly and skip this
                // setter.
                if (Equals(objA: DebuggerWatchCommand, objB: value))
                {
                    return;
                }

                SetValue(dp: DebuggerWatchCommandProperty, value: value);
                OnPropertyChanged(propertyName: nameof(DebuggerWatchCommand));
            }
        }

        private DebuggerControlPanelViewModel _debuggerControlPanelViewModel;

        public DebuggerControlPanelViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _debuggerControlPanelViewModel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The view model uses the same early return, so only a different instance reaches
                // OnPropertyChanged.
                if (Equals(objA: _debuggerControlPanelViewModel, objB: value))
                {
                    return;
                }

                _debuggerControlPanelViewModel = value;
                OnPropertyChanged(propertyName: nameof(ViewModel));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DebuggerControlPanel()
        {
            // Assigned before InitializeComponent, so ViewModel is already non-null while the XAML
            // content is created.
            ViewModel = new DebuggerControlPanelViewModel();

            InitializeComponent();
        }
    }
}
