using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DataTransferCreator
{
   /// <summary>
   /// Describes a visual representation of <see cref="IDataTransferCreatorView"/>
   /// </summary>
   public partial class DataTransferCreatorView : ViewUserControlBase, IDataTransferCreatorView
   {
      /// <summary>
      /// Gets or sets the view model.
      /// </summary>
      /// <value>The view model.</value>
      public IDataTransferCreatorViewModel ViewModel
      {
         get { return (IDataTransferCreatorViewModel)DataContext; }
         set
         {
            // Skipping equal assignments avoids resetting DataContext and raising a needless
            // change notification.
            if (Equals(ViewModel, value))
            {
               return;
            }

            // The view model is held only as DataContext, so the getter's cast fails if
            // DataContext is set to another type.
            DataContext = value;
            OnPropertyChanged(() => ViewModel);
         }
      }

      /// <summary>
      /// Initializes a new instance of the
      /// <see cref="DataTransferCreatorView"/> class.
      /// </summary>
      public DataTransferCreatorView()
      {
         InitializeComponent();
      }
   }
}
