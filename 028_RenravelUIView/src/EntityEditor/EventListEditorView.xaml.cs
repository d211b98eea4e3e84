/*
 * Code-behind for the event list editor view, where the DataContext holds the view model and
 * OnViewModelChanged is told of every new one.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    public partial class EventListEditorView : ViewUserControlBase, IEventListEditorView
    {
        public EventListEditorView()
        {
            this.InitializeComponent();
        }

        public IEventListEditorViewModel ViewModel
        {
            // This explicit cast throws when DataContext holds an object of another type.
            get => (IEventListEditorViewModel) this.DataContext;

            set
            {
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                this.OnViewModelChanged(ViewModel);
            }
        }
    }
}
