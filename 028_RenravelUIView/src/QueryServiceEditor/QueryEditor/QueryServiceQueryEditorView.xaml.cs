namespace Renravel.UI.View.QueryServiceEditor.QueryEditor
{
    using Infrastructure.Composition;

    /// <summary>Interaction logic for <see cref="QueryServiceQueryEditorView" />.</summary>
    public partial class QueryServiceQueryEditorView : ViewUserControlBase, IQueryServiceQueryEditorView
    {
        /// <summary>Gets the view model.</summary>
        /// <value>The view model.</value>
        public IQueryServiceQueryEditorViewModel ViewModel
        {
            get { return (IQueryServiceQueryEditorViewModel)DataContext; }
            set
            {
                // Setting the same view model again is ignored, so OnViewModelChanged only runs
                // when the data context really changes.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                // The getter reads DataContext back, so the new view model is what gets passed on.
                OnViewModelChanged(ViewModel);
            }
        }

        /// <summary>Initializes a new instance of the <see cref="QueryServiceQueryEditorView" /> class.</summary>
        public QueryServiceQueryEditorView()
        {
            InitializeComponent();
        }
    }
}
