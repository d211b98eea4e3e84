/*
 * Code-behind for the category icon editor: the hidden ViewModel property reads and writes the
 * control's DataContext, so the bound view model and the data-binding source are always the same
 * object.
 */
namespace Renravel.UI.View.EntityEditor
{
   using Renravel.Common;
   using Renravel.Infrastructure.Composition;

   using Prism.Regions;

   /// <summary>
   /// A control surface for editing category icons.
   /// </summary>
   public partial class CategoryIconEditorView : ViewUserControlBase, ICategoryIconEditorView
   {
      #region Persisted

      public new ICategoryIconEditorViewModel ViewModel
      {
         // Casts DataContext, so a DataContext of another type throws InvalidCastException here.
         get { return (ICategoryIconEditorViewModel)DataContext; }
         set
         {
            // Static Equals treats two nulls as equal and skips the change notification when the
            // same instance is assigned again.
            if (Equals(ViewModel, value))
               return;

            DataContext = value;
            OnPropertyChanged(() => ViewModel);
         }
      }
      #endregion

      /// <summary>
      /// The constructor.
      /// </summary>
      public CategoryIconEditorView()
      {
         InitializeComponent();
      }
   }
}
