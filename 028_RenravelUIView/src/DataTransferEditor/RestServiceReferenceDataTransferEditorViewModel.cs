using System.Windows;
using Renravel.Infrastructure.Navigation;
using MiriRa;
using MiriRa.DataTransfer;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.DataTransferEditor
{
   /// <summary>Describes a view model for an <see cref="IDataTransferEditorView" />.</summary>
   public class RestServiceReferenceDataTransferEditorViewModel : DataTransferEditorViewModel, IRestServiceReferenceDataTransferEditorViewModel
   {
      /// <summary>
      /// Gets a value indicating whether the editor has a target namespace to configure.
      /// </summary>
      /// <value>
      /// <c>true</c> if the editor has a target namespace; otherwise, <c>false</c>.
      /// </value>
      public override bool IsTargetNamespaceAvailable
      {
         // REST variants have no target namespace to configure, unlike the gRPC and SOAP variants.
         get { return false; }
      }

      /// <summary>
      /// Initializes a new instance of the
      /// <see cref="RestServiceReferenceDataTransferEditorViewModel"/> class.
      /// </summary>
      /// <param name="view">
      /// The <see cref="IDataTransferEditorView"/> this view model is attached to.
      /// </param>
      public RestServiceReferenceDataTransferEditorViewModel(IDataTransferEditorView view) : base(view)
      {
      }
   }
}
