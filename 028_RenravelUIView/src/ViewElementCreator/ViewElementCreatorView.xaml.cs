/*
 * Code-behind for the creator view that exposes its data context as a typed view model and raises
 * a change notification when it is replaced.
 */
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;

using System;
using System.Windows.Controls;

namespace Renravel.UI.View.ViewElementCreator
{
    public partial class ViewElementCreatorView : ViewUserControlBase, IViewElementCreatorView
    {
        public ViewElementCreatorView()
        {
            InitializeComponent();
        }

        public new IViewElementCreatorViewModel ViewModel
        {
            get 
            {
                // The cast throws if the data context holds an object that does not implement
                // IViewElementCreatorViewModel.
                return (IViewElementCreatorViewModel)base.DataContext; 
            }
            set
            {
                if (Object.Equals(ViewModel, value))
                {
                    return;
                }

                base.DataContext = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }
    }
}
