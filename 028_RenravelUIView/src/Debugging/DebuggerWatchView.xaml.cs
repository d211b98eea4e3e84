/*
 * Code-behind for the watch view, which keeps its view model in DataContext. The ViewModel
 * property reads and writes DataContext directly and raises a change for ViewModel only when the
 * new value differs.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;
    using System.Windows;
    using Renravel.Infrastructure.Composition;
    using Prism.Regions;

    #endregion

    public partial class DebuggerWatchView : ViewUserControlBase, IDebuggerWatchView
    {
        public IDebuggerWatchViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Casts directly, so a DataContext of another type throws InvalidCastException,
                // while a null DataContext gives null.
                return (IDebuggerWatchViewModel)this.DataContext;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;
                this.OnPropertyChanged(nameof(this.ViewModel));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DebuggerWatchView()
        {
            this.InitializeComponent();
        }
    }
}
