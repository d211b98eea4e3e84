/*
 * Serves as the base for builders that the diagramming library calls to create nodes; each
 * subclass supplies CreateNode, which receives the diagram model and the bounds to fill. Size,
 * offset and z-order live in nullable fields that get their defaults on first read and can be
 * replaced through setters. NodeText and IsDeprecatedShape are dependency properties, so they can
 * be bound or set in XAML.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System.Windows;
    using MiriRa.Process;
    using Mindscape.WpfDiagramming.Foundation;

    public abstract class NodeBuilderBase : DependencyObject, IDiagramNodeBuilder
    {
        public static readonly DependencyProperty NodeTextProperty;
        public static readonly DependencyProperty IsDeprecatedShapeProperty;

        public abstract void CreateNode(Mindscape.WpfDiagramming.Foundation.IDiagramModel diagram, Rect bounds);

        /// <summary>
        /// DefaultSize is rebuilt from DesiredSize on every read, so a subclass that overrides only
        /// DesiredSize changes both.
        /// </summary>
        public virtual Size DefaultSize => new Size(DesiredSize.Width, DesiredSize.Height);

        /// <summary>
        /// Contains the size a piece of node should be.
        /// </summary>
        public virtual Size DesiredSize
        {
            // The first read stores NodeSizes.DefaultRectangularShapeSize in the field, and later
            // reads return that stored size unless a setter has replaced it.
            get => _desiredSize ?? (_desiredSize = NodeSizes.DefaultRectangularShapeSize).Value;
            set => _desiredSize = value;
        }

        public virtual Point PositionOffset
        {
            // Defaults to a zero Point and is cached the same way.
            get => _positionOffset ?? (_positionOffset = new Point()).Value;
            set => _positionOffset = value;
        }

        public double DefaultZorder
        {
            // Starts at 0 when unset; unlike the size and the offset, it is not virtual.
            get => _defaultZorder ?? (_defaultZorder = 0).Value;
            set => _defaultZorder = value;
        }

        /// <summary>
        /// Gets or sets the node text.
        /// </summary>
        /// <value>
        /// The node text.
        /// </value>
        public string NodeText
        {
            get => (string)GetValue(NodeTextProperty);

            set => SetValue(NodeTextProperty, value);
        }

        public bool IsDeprecatedShape
        {
            get => (bool)GetValue(IsDeprecatedShapeProperty);
            set => SetValue(IsDeprecatedShapeProperty, value);
        }

        protected NodeBuilderBase()
        {
        }

        static NodeBuilderBase()
        {
            // NodeText defaults to null and IsDeprecatedShape to false.
            NodeTextProperty = DependencyProperty.Register(nameof(NodeText), typeof(string), typeof(NodeBuilderBase), new PropertyMetadata(null));
            IsDeprecatedShapeProperty =
                DependencyProperty.Register(
                    nameof(IsDeprecatedShape),
                    typeof(bool),
                    typeof(NodeBuilderBase),
                    new PropertyMetadata(false));
        }

        private double? _defaultZorder;
        private Size? _desiredSize;
        private Point? _positionOffset;
    }
}
