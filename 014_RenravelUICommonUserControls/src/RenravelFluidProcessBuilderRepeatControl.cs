/*
 * Hosts a repeat node and a panel for adding nodes, both exposed as dependency properties
 * registered once in the static constructor. Assigning the panel fires a change callback that
 * attaches the panel as a logical child of this control. The panel then sits in this control's
 * logical tree and picks up inherited values such as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using MiriRa.Process;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelFluidProcessBuilderRepeatControl : UserControl
    {
        public static readonly DependencyProperty AddNodePanelProperty;
        public static readonly DependencyProperty RepeatNodeProperty;

        public RenravelFluidProcessBuilderRepeatControl()
        {
        }

        static RenravelFluidProcessBuilderRepeatControl()
        {
            AddNodePanelProperty = DependencyProperty.Register("AddNodePanel", typeof (Panel), typeof (RenravelFluidProcessBuilderRepeatControl),
                new FrameworkPropertyMetadata(null, _onAddNodePanelChanged));

            RepeatNodeProperty = DependencyProperty.Register("RepeatNode", typeof (RepeatNode), typeof (RenravelFluidProcessBuilderRepeatControl),
                new PropertyMetadata(null));
        }


        public RepeatNode RepeatNode
        {
            get => (RepeatNode)GetValue(RepeatNodeProperty);
            set => SetValue(RepeatNodeProperty, value);
        }

        public Panel AddNodePanel
        {
            get => (Panel)GetValue(AddNodePanelProperty);
            set => SetValue(AddNodePanelProperty, value);
        }

        /// <summary>
        /// Runs on every change of AddNodePanel; when the new value is null, nothing is attached.
        /// </summary>
        private static void _onAddNodePanelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The cast goes unchecked because the callback is registered only on this type's own
            // property.
            var control = (RenravelFluidProcessBuilderRepeatControl) o;
            //Ensure logical tree is updated, therefore updating the datacontext of the elements (particularly the control in the Panel control
            if (control.AddNodePanel != null)
            {
                control.AddLogicalChild(control.AddNodePanel);
            }
        }
    }
}
