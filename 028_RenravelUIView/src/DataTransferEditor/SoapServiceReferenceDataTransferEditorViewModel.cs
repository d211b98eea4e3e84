using System.Windows;
using Renravel.Infrastructure.Navigation;
using MiriRa;
using MiriRa.DataTransfer;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.DataTransferEditor
{
   /// <summary>Describes a view model for an <see cref="IDataTransferEditorView" />.</summary>
   public class SoapServiceReferenceDataTransferEditorViewModel : DataTransferEditorViewModel, ISoapServiceReferenceDataTransferEditorViewModel
   {
      /// <summary>
      /// Gets a value indicating whether the editor has a target namespace to configure.
      /// </summary>
      /// <value>
      /// <c>true</c> if the editor has a target namespace; otherwise, <c>false</c>.
      /// </value>
      public override bool IsTargetNamespaceAvailable
      {
         // SOAP variants expose a target namespace setting, as gRPC variants do.
         get { return true; }
      }

      /// <summary>
      /// Initializes a new instance of the
      /// <see cref="SoapServiceReferenceDataTransferEditorViewModel"/> class.
      /// </summary>
      /// <param name="view">
      /// The <see cref="IDataTransferEditorView"/> this view model is attached to.
      /// </param>
      public SoapServiceReferenceDataTransferEditorViewModel(IDataTransferEditorView view) : base(view)
      {
      }
   }
}
