/*
 * Code-behind for the event lookup node editor view: it loads its markup and exposes its
 * DataContext, typed as the editor view model, so a view model can be attached and read back.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.Expression;
using Renravel.UI.Common;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ProcessEditor.EventLookup
{
    /// <summary>
    /// Interaction logic for EventLookupNodeEditorView.xaml
    /// </summary>
    public partial class EventLookupNodeEditorView : IEventLookupNodeEditorView
    {
        /// <inheritdoc />
        public IEventLookupNodeEditorViewModel ViewModel
        {
            get
            {
                // A DataContext of another type makes this cast throw, and a null DataContext
                // returns null.
                return (IEventLookupNodeEditorViewModel)DataContext;
            }
            set
            {
                // Assigning the same view model again returns early, so DataContext is not reset
                // and no change is announced.
                if (Equals(ViewModel, value))
                {
                    return;
                }
                DataContext = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public EventLookupNodeEditorView()
        {
            InitializeComponent();
        }
    }
}
