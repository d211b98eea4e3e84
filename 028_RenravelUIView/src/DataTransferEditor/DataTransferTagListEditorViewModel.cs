using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
using Renravel.UI.View.EntityEditor;
using MiriRa.DataTransfer;

namespace Renravel.UI.View.DataTransferEditor
{
   /// <summary>
   /// Defines a view model for an <see cref="IDataTransferTagListEditorView"/>.
   /// </summary>
   public class DataTransferTagListEditorViewModel : TagListEditorViewModel<IDataTransferDefinition>,
      IDataTransferTagListEditorViewModel
   {
      /// <summary>
      /// Initializes a new instance of the
      /// <see cref="DataTransferTagListEditorViewModel"/> class.
      /// </summary>
      /// <param name="view">
      /// The <see cref="ITagListEditorView"/> this view model is bound to.
      /// </param>
      public DataTransferTagListEditorViewModel(ITagListEditorView view)
         : base(view)
      {
      }
   }
}
