using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelFluidProcessBuilderControl : UserControl
    {
        public RenravelFluidProcessBuilderControl()
        {
        }

        static RenravelFluidProcessBuilderControl()
        {
            // Both properties default to null; nothing here reacts when they change, so templates
            // and bindings read them directly.
            AddNodePanelProperty = DependencyProperty.Register("AddNodePanel", typeof (Panel), typeof (RenravelFluidProcessBuilderControl),
                new PropertyMetadata(null));

            DiagramConnectionPointProperty = DependencyProperty.Register("DiagramConnectionPoint", typeof (DiagramConnectionPoint), typeof (RenravelFluidProcessBuilderControl),
                new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelFluidProcessBuilderControl),
                new FrameworkPropertyMetadata(typeof(RenravelFluidProcessBuilderControl)));
        }

        public static readonly DependencyProperty AddNodePanelProperty;
        public static readonly DependencyProperty DiagramConnectionPointProperty;
        
        public DiagramConnectionPoint DiagramConnectionPoint
        {
            get => (DiagramConnectionPoint) GetValue(DiagramConnectionPointProperty);
            set => SetValue(DiagramConnectionPointProperty, value);
        }

        public Panel AddNodePanel
        {
            get => (Panel)GetValue(AddNodePanelProperty);
            set => SetValue(AddNodePanelProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //The invisible button in the template swallows clicks, so they are remapped manually to the buttons of the node.
            var invisiblePreventDragFromHover = GetTemplateChild("InvisiblePreventDragFromHoverAreaButton") as Button;
            // The template may omit the hover button, in which case no click remapping is wired
            // up.
            if (invisiblePreventDragFromHover != null)
            {
                invisiblePreventDragFromHover.Click += _onInvisiblePreventDragFromHoverHoverAreaButtonClick;
            }
        }

        private void _onInvisiblePreventDragFromHoverHoverAreaButtonClick(object sender, RoutedEventArgs e)
        {
            // Only works while this control sits inside a diagram node; outside one the click is
            // dropped.
            var parentNode = this.FindParentOfType<DiagramNodeElement>();
            if (parentNode != null)
            {
                // The hover button itself is excluded, otherwise it would always contain the mouse
                // and re-enter this handler's logic.
                foreach (var item in parentNode.FindChildrenOfType<Button>().Where(button => button.Name != "InvisiblePreventDragFromHoverAreaButton"))
                {
                    //We need to:
                    //Get the button bounds
                    var buttonBound = item.RenderTransform.TransformBounds(new Rect(item.RenderSize));
                    //Determine if the mouse x,y is within the bounds of this control
                    var mouse = Mouse.GetPosition(item);
                    //If it is execute the command
                    if (buttonBound.Contains(mouse))
                    {
                        // CanExecute is checked with null while Execute gets CommandParameter, so
                        // a command whose CanExecute depends on its parameter may be judged on the
                        // wrong value.
                        if (item.Command != null && item.Command.CanExecute(null))
                        {
                            item.Command.Execute(item.CommandParameter);
                        }

                        //We should only ever have one match, but other commands are not stopped from being fired during the loop.
                    }
                }
            }
        }
    }
}
