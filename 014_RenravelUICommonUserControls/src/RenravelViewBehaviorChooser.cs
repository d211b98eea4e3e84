/*
 * Lets a user pick a view definition and then one of the process definitions attached to it,
 * exposing each choice as a dependency property for the default template to bind. Setting
 * SelectedViewDefinition runs a change callback. When ShowBehaviorChooser is true, that callback
 * fills the read-only ViewBehaviors list from the definition's process properties; otherwise it
 * clears the list. SelectedViewBehavior and SelectedViewDefinition bind two-way by default, and
 * the host supplies the add and go-to commands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.View;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewBehaviorChooser : Control
    {
        public static readonly DependencyProperty AddBehaviorCommandProperty =
            DependencyProperty.Register("AddBehaviorCommand", typeof(System.Windows.Input.ICommand), typeof(RenravelViewBehaviorChooser), new PropertyMetadata(null));

        public static readonly DependencyProperty GoToBehaviorCommandProperty =
            DependencyProperty.Register("GoToBehaviorCommand", typeof(DelegateCommand<IProcessDefinition>),
                typeof (RenravelViewBehaviorChooser),
                new PropertyMetadata(null));

        /// <summary>
        /// Two-way by default, so a behavior picked in the template flows back to the bound source
        /// without setting a binding mode in XAML.
        /// </summary>
        public static readonly DependencyProperty SelectedViewBehaviorProperty = 
            DependencyProperty.Register
            (
                nameof(SelectedViewBehavior),
                typeof(IProcessDefinition),               
                typeof(RenravelViewBehaviorChooser),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)                                                            
            );

        /// <summary>
        /// The callback below is the only place ViewBehaviors is computed, so toggling
        /// ShowBehaviorChooser alone does not refresh the list; the change shows on the next
        /// SelectedViewDefinition change.
        /// </summary>
        public static readonly DependencyProperty SelectedViewDefinitionProperty =
            DependencyProperty.Register
            (
                nameof(SelectedViewDefinition),
                typeof(IViewDefinition),
                typeof(RenravelViewBehaviorChooser),
                new FrameworkPropertyMetadata
                (
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, args) =>
                    {
                        var chooser = (RenravelViewBehaviorChooser) o;

                        // Both conditions must hold; with the chooser hidden or no definition
                        // selected, the list is cleared to null rather than left over from an
                        // earlier definition.
                        if (chooser.ShowBehaviorChooser && chooser.SelectedViewDefinition != null)
                        {
                            // The direct cast throws InvalidCastException if the definition does
                            // not implement IPropertiesProviderModelDefinition. Select is
                            // deferred, so the stored value is a query re-run over
                            // ProcessProperties on each enumeration; three process properties
                            // yield three definitions, duplicates included.
                            chooser.ViewBehaviors = ((IPropertiesProviderModelDefinition) chooser.SelectedViewDefinition).ProcessProperties.Select(property => property.ProcessDefinition);
                        }
                        else
                        {
                            chooser.ViewBehaviors = null;
                        }
                    }
                )
            );

        public static readonly DependencyProperty ShowBehaviorChooserProperty =
            DependencyProperty.Register("ShowBehaviorChooser", typeof (bool), typeof (RenravelViewBehaviorChooser),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowNullItemProperty = DependencyProperty.Register("ShowNullItem",
            typeof (bool), typeof (RenravelViewBehaviorChooser), new PropertyMetadata(true));

        /// <summary>
        /// Taken from the same cached key that the private setter uses, so the property is
        /// registered once and only this class can write it.
        /// </summary>
        public static readonly DependencyProperty ViewBehaviorsProperty = RegisterReadOnlyViewBehaviorsProperty().DependencyProperty;

        public static readonly DependencyProperty ViewDefinitionsProperty =                          
            DependencyProperty.Register("ViewDefinitions", typeof(IEnumerable<IViewDefinition>), typeof(RenravelViewBehaviorChooser), new PropertyMetadata(null));

        static RenravelViewBehaviorChooser()
        {
            // Points the default style key at this type so the theme's style for this control
            // supplies its template instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelViewBehaviorChooser), new FrameworkPropertyMetadata(typeof(RenravelViewBehaviorChooser)));
        }

        public DelegateCommand<IProcessDefinition> GoToBehaviorCommand
        {
            get { return (DelegateCommand<IProcessDefinition>) GetValue(GoToBehaviorCommandProperty); }
            set { SetValue(GoToBehaviorCommandProperty, value); }
        }

        public System.Windows.Input.ICommand AddBehaviorCommand
        {
            get { return (System.Windows.Input.ICommand) GetValue(AddBehaviorCommandProperty); }
            set { SetValue(AddBehaviorCommandProperty, value); }
        }

        public bool ShowNullItem
        {
            get { return (bool)GetValue(ShowNullItemProperty); }
            set { SetValue(ShowNullItemProperty, value); }
        }

        public bool ShowBehaviorChooser
        {
            get { return (bool)GetValue(ShowBehaviorChooserProperty); }
            set { SetValue(ShowBehaviorChooserProperty, value); }
        }

        public IEnumerable<IProcessDefinition> ViewBehaviors
        {
            get { return (IEnumerable<IProcessDefinition>) GetValue(ViewBehaviorsProperty); }
            // Writing a read-only dependency property needs its key, so the setter fetches it from
            // the cached registration.
            private set { SetValue(RegisterReadOnlyViewBehaviorsProperty(), value); }
        }

        public IProcessDefinition SelectedViewBehavior
        {
            get { return (IProcessDefinition) GetValue(SelectedViewBehaviorProperty); }
            set { SetValue(SelectedViewBehaviorProperty, value); }
        }

        public IViewDefinition SelectedViewDefinition
        {
            get { return (IViewDefinition) GetValue(SelectedViewDefinitionProperty); }
            set { SetValue(SelectedViewDefinitionProperty, value); }
        }

        public IEnumerable<IViewDefinition> ViewDefinitions
        {
            get { return (IEnumerable<IViewDefinition>) GetValue(ViewDefinitionsProperty); }
            set { SetValue(ViewDefinitionsProperty, value); }
        }

        /// <summary>
        /// Registers on the first call and returns the stored key on every later call; registering
        /// the same name on the same owner twice would fail.
        /// </summary>
        private static DependencyPropertyKey RegisterReadOnlyViewBehaviorsProperty()
        {
            return _viewBehaviorsReadOnlyPropertyKey ??
                   (_viewBehaviorsReadOnlyPropertyKey =
                       DependencyProperty.RegisterReadOnly(nameof(ViewBehaviors),
                           typeof (IEnumerator<IProcessDefinition>),
                           typeof (RenravelViewBehaviorChooser), new PropertyMetadata(null)));
        }

        /// <summary>
        /// Has no initializer, so the key stored while ViewBehaviorsProperty was initialized is not
        /// reset by a later field initializer.
        /// </summary>
        private static DependencyPropertyKey _viewBehaviorsReadOnlyPropertyKey;
    }
}
