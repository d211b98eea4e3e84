/*
 * A WPF control that holds only state and has no logic of its own. It has five dependency
 * properties: a list of candidate view elements, a selected element, an existing child node and
 * two commands. Its static constructor points the default style key at its own type, so its
 * visuals come from the theme style keyed by that type. The selected element and the existing
 * child node bind two-way by default, so a style or view can push a choice back to its source
 * without stating a mode. The element list and both commands bind one-way by default and start as
 * null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class RenravelViewElementPropertyChooser : Control
    {
        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register(nameof(AddCommand), typeof(ICommand), typeof(RenravelViewElementPropertyChooser), new PropertyMetadata(null));

        public static readonly DependencyProperty AvailableViewElementsProperty = DependencyProperty.Register(nameof(AvailableViewElements), typeof(IEnumerable<IViewElementDefinition>), typeof(RenravelViewElementPropertyChooser), new PropertyMetadata(null));

        /// <summary>
        /// Two-way by default, so a value set from inside the control's template flows back to the
        /// bound source without Mode=TwoWay on the binding.
        /// </summary>
        public static readonly DependencyProperty ExistingChildNodeProperty = DependencyProperty.Register(nameof(ExistingChildNode), typeof(PropertyViewElementDiagramNode), typeof(RenravelViewElementPropertyChooser),
                                                                                                          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedViewElementProperty = DependencyProperty.Register(nameof(SelectedViewElement), typeof(IViewElementDefinition), typeof(RenravelViewElementPropertyChooser),
                                                                                                            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty NavigateToNodeCommandProperty = DependencyProperty.Register(nameof(NavigateToNodeCommand), typeof(ICommand), typeof(RenravelViewElementPropertyChooser), new PropertyMetadata(null));

        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue, and bindings and styles go straight
        /// to the dependency property, so any logic added here would be skipped.
        /// </summary>
        public ICommand NavigateToNodeCommand
        {
            get
            {
                return (ICommand)GetValue(NavigateToNodeCommandProperty);
            }
            set
            {
                SetValue(NavigateToNodeCommandProperty, value);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return (ICommand)GetValue(AddCommandProperty);
            }
            set
            {
                SetValue(AddCommandProperty, value);
            }
        }

        public PropertyViewElementDiagramNode ExistingChildNode
        {
            get
            {
                return (PropertyViewElementDiagramNode)GetValue(ExistingChildNodeProperty);
            }
            set
            {
                SetValue(ExistingChildNodeProperty, value);
            }
        }

        public IViewElementDefinition SelectedViewElement
        {
            get
            {
                return (IViewElementDefinition)GetValue(SelectedViewElementProperty);
            }
            set
            {
                SetValue(SelectedViewElementProperty, value);
            }
        }

        public IEnumerable<IViewElementDefinition> AvailableViewElements
        {
            get
            {
                return (IEnumerable<IViewElementDefinition>)GetValue(AvailableViewElementsProperty);
            }
            set
            {
                SetValue(AvailableViewElementsProperty, value);
            }
        }

        /// <summary>
        /// Without this override WPF would look up the default style keyed by Control rather than
        /// by this type, and the control would get no template of its own.
        /// </summary>
        static RenravelViewElementPropertyChooser()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelViewElementPropertyChooser), new FrameworkPropertyMetadata(typeof(RenravelViewElementPropertyChooser)));
        }
    }
}
