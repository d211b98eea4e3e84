/*
 * Code-behind for a WPF user control that stores its typed view model in DataContext. The
 * ViewModel setter does nothing when the new value equals the current one. Otherwise it assigns
 * DataContext and raises a change notification for ViewModel.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditor
{
    /// <summary>
    /// Interaction logic for ViewPropertiesEditorView.xaml
    /// </summary>
    public partial class ViewPropertiesEditorView : ViewUserControlBase, IViewPropertiesEditorView
    {
        public new IViewPropertiesEditorViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reading goes through the DataContext cast, so a DataContext of another type
                // throws here.
                return (IViewPropertiesEditorViewModel)base.DataContext;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if(Equals(ViewModel, value))
                    return;

                base.DataContext = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewPropertiesEditorView()
        {
            InitializeComponent();
        }
    }
}
