/*
 * 14: An equal value returns early, so assigning the same view model again raises no change
 * notification.
 */
namespace Renravel.UI.View.ViewElementEditor
{
   using System.Windows;
   using Renravel.Infrastructure.Composition;

   public partial class DisplayFieldEditorView : ViewUserControlBase, IDisplayFieldEditorView
   {
      /// <summary>
      /// 140: New nodes start at the origin with a 250 by 50 size.
      /// </summary>
      public IDisplayFieldEditorViewModel ViewModel
      {
         // 155: Performs the same lookup or creation, then overwrites IsList and IsRelationship
         // even on an existing node, so the latest caller's flags win. For example, a node first
         // reached through a list property has IsList true, but it becomes false if it is later
         // reached through a single-valued property.
         get => (IDisplayFieldEditorViewModel)this.DataContext;
         // 177: Scans every definition visible in this node's operating context and keeps the
         // simple properties whose inner type id equals this definition's id.
         set
         {
            // 188: The property's owner is looked up by id, and owners that are not found add no
            // node.
            if(object.Equals(this.ViewModel, value))
            {
               // 198: Several matching properties of one owner return the same shared node, and
               // Distinct collapses them before the list is sorted by definition name.
               return;
            }

            // 220: Duplicates from several properties of the same type are removed, and the nodes
            // are ordered by definition name, as for inbound connections.
            this.DataContext = value;
            this.OnPropertyChanged(nameof(ViewModel));
         }
      }
      public DisplayFieldEditorView() {

            InitializeComponent();
        }
   }
}
