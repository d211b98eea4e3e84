namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows.Controls;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Interaction logic for CreateNodeEditorView.xaml
    /// </summary>
    public partial class CreateNodeEditorView : ViewUserControlBase, ICreateNodeEditorView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateNodeEditorView" /> class.
        /// </summary>
        public CreateNodeEditorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public ICreateNodeEditorViewModel ViewModel
        {
            // The view model lives in DataContext, so bindings in the XAML resolve against it and
            // this getter reflects any DataContext set elsewhere.
            get => (ICreateNodeEditorViewModel)this.DataContext;
            set
            {
                // Skipping an unchanged value avoids resetting DataContext, which would make WPF
                // re-evaluate every binding in the view.
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                this.OnPropertyChanged(() => this.ViewModel);
            }
        }
    }
}
