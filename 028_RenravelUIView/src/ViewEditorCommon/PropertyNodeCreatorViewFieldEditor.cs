using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Prism.Commands;
using Mindscape.WpfDiagramming.Foundation;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    ///     Used to create view field editing via a <see cref="RenravelViewElementPropertyChooser"/>
    /// </summary>
    [UsedImplicitly]
    public class PropertyNodeCreatorViewFieldEditor : ViewFieldEditorBase
    {
        private DelegateCommand addCommand;
        private IViewElementDefinition selectedViewElementDefinition;

        /// <summary>
        ///     Gets or sets the selected view element definition
        /// </summary>
        public IViewElementDefinition SelectedViewElementDefinition
        {
            get => selectedViewElementDefinition;
            set
            {
                selectedViewElementDefinition = value;
                // The null-conditional covers assignments made before the first Create call, when
                // no command exists yet.
                addCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the existing child node
        /// </summary>
        public PropertyViewElementDiagramNode ExistingChildNode { get; set; }

        /// <summary>
        ///     Creates a view field editor for the supplied view element display field
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="container"></param>
        /// <param name="viewElementDisplayField"></param>
        /// <param name="operatingContext">Optional: the operating context (e.g. Application, CompositionCache). If null will use the default if required.</param>
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            // Hard cast: this editor assumes the value provider is a diagram node and throws
            // InvalidCastException for any other provider, not just a null result.
            var viewElementEditorHost = (ViewElementDiagramNode) viewModel.ViewElementFieldValueProvider;

            var property = GetPropertyToEdit(viewElementEditorHost, viewElementDisplayField);
            //  Binding to this propery in gets triggered and selects the only compatible node, so we always
            //  just remove this value when we created the thing and don't want to now select anything
            SelectedViewElementDefinition = null;

            var view = new RenravelViewElementPropertyChooser
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    AvailableViewElements = GetCompatibleViewElementDefinitions(viewElementEditorHost.ViewElement, property, operatingContext),
                    NavigateToNodeCommand = new DelegateCommand(() =>
                    {
                        viewModel.ViewEditorViewModel.SelectNode(ExistingChildNode);
                    })
                };

            // The command is rebuilt on every Create call; the setter of
            // SelectedViewElementDefinition raises CanExecuteChanged only on the latest instance.
            addCommand = new DelegateCommand(() =>
            {
                AddChildNode(viewModel, viewElementDisplayField);
            },() => SelectedViewElementDefinition != null);

            view.AddCommand = addCommand;

            // Must be assigned before the bindings below are set, so the chooser's first read of
            // ExistingChildNode already sees this node. Null when no display field binding
            // resolves to a property, or no outbound node is owned by that property.
            ExistingChildNode = viewElementEditorHost.OutboundConnectedNodes.OfType<PropertyViewElementDiagramNode>().FirstOrDefault(node => property != null && node.OwnerPropertyName == property.Name);

            //  Need to do this here as the existing child node is still not set when the 
            //  RenravelViewElementPropertyChooser is bound and initialized
            BindingOperations.SetBinding(view, RenravelViewElementPropertyChooser.SelectedViewElementProperty,
                new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("SelectedViewElementDefinition"),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay

                });

            //  Need to do this here as the existing child node is still not set when the 
            //  RenravelViewElementPropertyChooser is bound and initialized
            BindingOperations.SetBinding(view, RenravelViewElementPropertyChooser.ExistingChildNodeProperty,
                new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("ExistingChildNode"),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay
                });

            container.Children.Add(view);

            return view;
        }

        private static SimpleEntityDefinitionProperty GetPropertyToEdit(ViewElementDiagramNode viewElementEditorHost, ViewElementDisplayField viewElementDisplayField)
        {
            var displayFieldValueBinding = viewElementDisplayField.FieldDetailValueBindings.FirstOrDefault();

            // ReSharper disable once PossibleNullReferenceException
            if (viewElementEditorHost != null && displayFieldValueBinding != null)
            {
                // Only the first field detail binding is used. A matching property that is not a
                // SimpleEntityDefinitionProperty gives null, which leaves the chooser empty and
                // stops AddChildNode.
                return viewElementEditorHost.ViewElement.Properties.FirstOrDefault(property => property.Name == displayFieldValueBinding.PropertyPath) as SimpleEntityDefinitionProperty;
            }

            return null;
        }

        private static IEnumerable<IViewElementDefinition> GetCompatibleViewElementDefinitions(IViewElementDefinition hostElement, SimpleEntityDefinitionProperty viewElementName, IOperatingContext operatingContext)
        {
            // An empty sequence rather than null, so the chooser always gets a list, even when no
            // property was resolved.
            var compatibleElements = Enumerable.Empty<IViewElementDefinition>();
            if (viewElementName != null)
            {
                var propertyDefinition = viewElementName;
                // Candidates must be compatible with the host, not system elements, and derive
                // from the element definition whose id equals the property's data type id. They
                // are sorted by name for display.
                compatibleElements = ViewElementCompatibilityService.Current.FindCompatibleViewElements(hostElement, propertyDefinition, operatingContext)
                    .Where(definition => !definition.IsSystemElement && definition.IsA(ViewElementDefinitionService.Current.FindById(propertyDefinition.DataType.Id))).OrderBy(definition => definition.Name);
            }

            return compatibleElements;
        }

        private void AddChildNode(IViewElementPropertiesEditorViewModel viewModel, ViewElementDisplayField viewElementDisplayField)
        {
            if (SelectedViewElementDefinition != null)
            {
                var diagramViewModel = viewModel.ViewElementFieldValueProvider as ViewElementDiagramNode;
                var viewElementDiagramNode = diagramViewModel;
                var property = GetPropertyToEdit(viewElementDiagramNode, viewElementDisplayField);
                // Nodes are only created for properties whose data type carries the Enumeration
                // classification flag; for any other property the add command does nothing.
                if (property != null && property.DataType.Classification.HasFlag(TypeDefinitionClassification.Enum))
                {
                    // design effort is small so we are allowed to create nodes through the container
                    var viewElementNodeBuilder = ServiceFactory.Current.Create<IViewElementNodeBuilder>();

                    // Order matters: the new node's own property children are added before the
                    // node is attached to its owner, so the owner receives the whole subtree at
                    // once.
                    var newNode = viewElementNodeBuilder.CreateNodeForProperty(diagramViewModel.DiagramModel, viewElementDiagramNode,
                        SelectedViewElementDefinition, property);

                    //  Add child modes created by the target element definition
                    viewElementNodeBuilder.AddNodesForProperties(diagramViewModel.DiagramModel, newNode);

                    //  Add our new child node and all its children to the list of if child node definitions in our owner view element
                    viewElementNodeBuilder.AddChildToNode(diagramViewModel.DiagramModel, viewElementDiagramNode, newNode);


                    // Selecting the new node moves the editor to it; the preview is then refreshed
                    // to show the added element.
                    viewModel.ViewEditorViewModel.SelectNode(newNode);
                    viewModel.ViewEditorViewModel.RefreshPreviewCommand.Execute();
                }

            }
        }
    }
}
