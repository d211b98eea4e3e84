/*
 * Code-behind for the exception view: it binds its view model through DataContext and copies the
 * view model's stack trace to the clipboard when the user presses Ctrl+C anywhere inside the
 * control.
 */
using System.Windows;
using System.Windows.Input;


using Renravel.Infrastructure.Composition;


namespace Renravel.UI.View.ExceptionPresenter 
{
   using Prism.Regions;
   
   using Renravel.Common;


   /// <summary>
   /// A control surface for presenting exceptions.
   /// </summary>
   public partial class ExceptionView : ViewUserControlBase, IExceptionView
   {
      #region Persisted

      public new IExceptionViewModel ViewModel
      {
         get { return (IExceptionViewModel)DataContext; }
         set
         {
            // Assigning the current instance again is ignored, so no redundant property-changed
            // notification is raised.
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
      public ExceptionView()
      {
         InitializeComponent();

         // PreviewKeyDown tunnels from the root down, so this handler sees Ctrl+C even when a
         // child control has focus.
         this.PreviewKeyDown += OnPreviewKeyDown;
      }

      private void OnPreviewKeyDown(object o, KeyEventArgs s)
      {
         if (s.Key != Key.C)
            return;

         // Only plain Ctrl matches: with Ctrl+Shift+C the Modifiers value differs, so nothing is
         // copied.
         if (s.KeyboardDevice.Modifiers != ModifierKeys.Control)
            return;

         // The event is not marked handled, so the key press still reaches the focused child
         // afterwards.
         Clipboard.SetDataObject(ViewModel.StackTrace);
      }
   }
}
