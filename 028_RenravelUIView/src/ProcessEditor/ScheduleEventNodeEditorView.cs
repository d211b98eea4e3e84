namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The view for the <see cref="ScheduleEventNodeEditorView"/>.
    /// </summary>
    public partial class ScheduleEventNodeEditorView
        : ViewUserControlBase
        , IScheduleEventNodeEditorView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleEventNodeEditorView"/> class.
        /// </summary>
        public ScheduleEventNodeEditorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the ScheduleEventNodeEditorViewModel.
        /// NOTE: DataContext gets inherited from RegionAdapter.
        /// </summary>
        public IScheduleEventNodeEditorViewModel ViewModel
        {
            get
            {
                return (IScheduleEventNodeEditorViewModel)this.DataContext;
            }

            set
            {
                // Reassigning the same view model does nothing, so the combo box is not reset.
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                // The combo box is pointed at the view model explicitly, in addition to the
                // DataContext it would inherit.
                this.ScheduleEventEditorProcessComboBox.DataContext = this.ViewModel;
            }
        }
    }
}
