namespace Renravel.UI.View.ProcessEditor
{
   using System;
   using Renravel.Infrastructure.Composition;

   /// <summary>
   /// Represents the view for the <see cref="CreateUiParametersNodeEditorViewModel"/> view model.
   /// </summary>
   public partial class CreateUiParametersNodeEditorView : ViewUserControlBase, ICreateUiParametersNodeEditorView
   {
      #region Constructors

      /// <summary>
      /// Constructs a new instance of <see cref="CreateUiParametersNodeEditorView"/>.
      /// </summary>
      public CreateUiParametersNodeEditorView()
      {
         this.InitializeComponent();
      }

      #endregion
      #region Properties

      /// <summary>
      /// Gets or sets the view model bound to this view.
      /// </summary>
      public ICreateUiParametersNodeEditorViewModel ViewModel
      {
         get
         {
            // The view model is kept only as the DataContext, so bindings and this property always
            // refer to the same object.
            return (ICreateUiParametersNodeEditorViewModel)this.DataContext;
         }

         set
         {
            // Skipping equal assignments avoids resetting DataContext and re-raising the change
            // notification.
            if (Object.Equals(this.ViewModel, value))
            {
               return;
            }

            this.DataContext = value;
            this.OnPropertyChanged(nameof(this.ViewModel));
         }
      }

      #endregion
   }
}
