using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor.ReferenceDetailEditor
{
    /// <summary>
    ///     Implements the <see cref="IExternalReferenceDetailEditorView" />.
    /// </summary>
    /// <seealso cref="IExternalReferenceDetailEditorView" />
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class ExternalReferenceDetailEditorView : ViewUserControlBase, IExternalReferenceDetailEditorView
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ExternalReferenceDetailEditorView" /> class.
        /// </summary>
        public ExternalReferenceDetailEditorView()
        {
            InitializeComponent();
        }

        #region Presenter

        /// <summary>
        ///     Gets or sets the view model.
        /// </summary>
        /// <value>
        ///     The view model.
        /// </value>
        public IExternalReferenceDetailEditorViewModel ViewModel
        {
            // DataContext is the backing store; a DataContext of another type makes this cast
            // throw InvalidCastException.
            get => (IExternalReferenceDetailEditorViewModel)DataContext;
            set
            {
                // The (object) cast makes this call object.Equals, so identity or the view model's
                // own Equals decides. Assigning the same instance returns early without touching
                // DataContext or raising ViewModel change notification.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                // Setting DataContext first means bindings already see the new view model when the
                // notification is raised.
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #endregion Presenter
    }
}
