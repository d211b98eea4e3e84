/*
 * Builds the property editor UI for a view element from its view model. The display fields from
 * the view model's value provider are collected into a DisplayFieldGroupList and sorted. They are
 * then added to FieldSet recursively. Groups with children become nested, headed items. Leaf
 * fields become rows with a label and an editor from ViewFieldEditorFactory. Each editor the
 * factory makes is kept so that Dispose can release it. The ViewModel must be set before
 * InitializeView, because building the fields reads it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Renravel.Infrastructure.Composition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// Interaction logic for ViewElementPropertiesEditorView.xaml
    /// </summary>
    public partial class ViewElementPropertiesEditorView : IViewElementPropertiesEditorView
    {
        private readonly List<ViewFieldEditorBase> m_ViewFieldEditorList;

        public IViewElementPropertiesEditorViewModel ViewModel
        {
            get
            {
                // The view model lives in DataContext, so bindings and this property share one
                // reference.
                return (IViewElementPropertiesEditorViewModel) DataContext;
            }
            set
            {
                if(Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                // OnViewModelChanged runs only when a different view model is assigned.
                OnViewModelChanged(ViewModel);
            }
        }

        public ViewElementPropertiesEditorView()
        {
            InitializeComponent();
            m_ViewFieldEditorList = new List<ViewFieldEditorBase>();
        }

        public override void InitializeView()
        {
            InitializeDisplayViewFields();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Every editor the factory made is disposed, including editors that were never shown.
            foreach (var editor in m_ViewFieldEditorList)
            {
                editor.Dispose();
            }
        }

        private void InitializeDisplayViewFields()
        {
            // With no value provider, no fields are added, but the read-only state is still
            // applied.
            if (ViewModel.ViewElementFieldValueProvider != null)
            {
                var displayFieldsHierarchalList = new DisplayFieldGroupList();
                foreach (var viewElementDisplayField in ViewModel.ViewElementFieldValueProvider.DisplayFieldDetails)
                {
                    displayFieldsHierarchalList.Add(viewElementDisplayField);
                }

                // The top-level sort key is the leaf field's Label. For a group, where no display
                // field comes back, the key falls back to DisplayName.
                var sorted = displayFieldsHierarchalList.OrderBy(field => field.ToViewElementDisplayField()?.Label ?? field.DisplayName,
                                                                     new NaturalStringComparer());

                AddViewPropertiesToGroup(FieldSet, sorted);
            }

            // Read-only is set once on the whole field set, not on each editor.
            FieldSet.IsReadOnly = ViewModel.IsReadOnly;
        }

        private void AddViewPropertiesToGroup(ItemsControl revitGroup, IOrderedEnumerable<DisplayFieldGroup> viewFields)
        {
            foreach (var group in viewFields)
            {
                // A group with children becomes a nested item, and its children are added into it
                // by the same method. They are sorted by DisplayName only, not by Label.
                if (group.Children.Count > 0)
                {
                    var textBlock = new RenravelTextBlock() { Text = group.GroupName };
                    var viewPropGroup = new RenravelNestedFieldSetItem() { Header = textBlock };
                    // The header text follows the Foreground of its nested item, so it changes
                    // color together with the item.
                    BindingOperations.SetBinding(textBlock, ForegroundProperty, new Binding()
                    {
                        Source = viewPropGroup,
                        Path = new PropertyPath("Foreground")
                    });

                    revitGroup.Items.Add(viewPropGroup);

                    AddViewPropertiesToGroup(viewPropGroup, group.Children.OrderBy(field => field.DisplayName, new NaturalStringComparer()));
                }
                else
                {
                    var field = group.ToViewElementDisplayField();
                    var fieldPanel = CreateViewEditorField(field);

                    // The panel is null when the factory gives no editor or the editor is not
                    // displayed. Nothing is added in that case.
                    if (fieldPanel != null)
                    {
                        revitGroup.Items.Add(fieldPanel);
                    }
                }
            }
        }

        private DockPanel CreateViewEditorField(ViewElementDisplayField fieldInfo)
        {
            DockPanel fieldPanel = null;
            // The editor is chosen by the field's EditorType. A null result means that type has no
            // editor.
            ViewFieldEditorBase viewFieldEditor = ViewFieldEditorFactory.Create(fieldInfo.EditorType);
            if (viewFieldEditor != null)
            {
                // Save the editor
                m_ViewFieldEditorList.Add(viewFieldEditor);

                // A hidden editor is still created and kept for disposal, but it gets no row.
                if (viewFieldEditor.IsDisplayed)
                {
                    fieldPanel = new DockPanel()
                    {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        LastChildFill = true
                    };

                    var displayFieldLabel = new RenravelTextBlock()
                    {
                        Margin = new Thickness(0, 6, 0, 0),
                        Foreground = Application.Current.Resources["TextSecondaryForeground"] as Brush,
                        Text = fieldInfo.Label
                    };

                    // The label is docked left. Because LastChildFill is true, any child the
                    // editor adds afterward fills the rest of the row.
                    DockPanel.SetDock(displayFieldLabel, Dock.Left);

                    fieldPanel.Children.Add(displayFieldLabel);

                    // The editor builds its own controls into the row, using the view model, the
                    // field and the operating context.
                    viewFieldEditor.Create(ViewModel, fieldPanel, fieldInfo, ViewModel.OperatingContext);
                }
            }
            return fieldPanel;
        }
    }
}
