/*
 * Builds a set of labelled editors for the static UI parameters of the view model's selected UI
 * action. InitializeView calls CreateDisplayFieldControls, which disposes the previous editors,
 * sorts the parameter definitions and asks UiActionFieldEditorFactory for an editor for each
 * EditorType. Each editor is kept in _uiActionFieldEditors so that a rebuild or Dispose can
 * release it. Each editor places its own control into a DockPanel beside a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Renravel.Infrastructure.Composition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class UiActionNodeEditorView : ViewUserControlBase, IUiActionNodeEditorView
    {
        /// <summary>
        /// Holds every editor created for the current fields; its entries are disposed when the
        /// fields are rebuilt or the view is disposed.
        /// </summary>
        private readonly List<UiActionFieldEditorBase> _uiActionFieldEditors;

        public UiActionNodeEditorView()
        {
            InitializeComponent();

            _uiActionFieldEditors = new List<UiActionFieldEditorBase>();
        }

        public IUiActionNodeEditorViewModel ViewModel
        {
            // The view model lives in DataContext, so bindings in the markup see the same object.
            get => (IUiActionNodeEditorViewModel)DataContext;
            set
            {
                // Setting the same view model again skips both the reassignment and the change
                // notification.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext   = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public override void InitializeView()
        {
            CreateDisplayFieldControls();
        }

        public override void Dispose()
        {
            base.Dispose();

            foreach (UiActionFieldEditorBase fieldEditor in _uiActionFieldEditors)
            {
                fieldEditor.Dispose();
            }
        }

        #region Display Field Controls

        private void CreateDisplayFieldControls()
        {
            // Clearing first means a repeat call replaces the field set instead of appending to
            // it. It also leaves the set empty if the early return below is taken.
            ClearParametersControls();

            if (ViewModel.SelectedUiAction?.StaticUiParameterListInput == null ||
                ViewModel.SelectedUiAction.StaticUiParameterListInput.StaticUiParameters.Count <= 0)
            {
                return;
            }

            var uiActionui = new List<ViewElementUiActionStaticUiParameterInputDefinition>();
            foreach (var staticUiParameter in ViewModel.SelectedUiAction.StaticUiParameterListInput.StaticUiParameters)
            {
                uiActionui.Add(staticUiParameter);
            }

            // Parameters with no Name sort by their Label. Keys are compared naturally, so
            // "Field2" comes before "Field10".
            var arrangedDisplayFieldDefinitions = uiActionui.OrderBy(field => field.Name ?? field.Label, new NaturalStringComparer());
            AddSortedFieldEditors(StaticUiParametersFieldSet, arrangedDisplayFieldDefinitions);
        }

        private void ClearParametersControls()
        {
            StaticUiParametersFieldSet.Items.Clear();

            foreach (UiActionFieldEditorBase fieldEditor in _uiActionFieldEditors)
            {
                fieldEditor.Dispose();
            }

            _uiActionFieldEditors.Clear();
        }

        private void AddSortedFieldEditors(ItemsControl container, IOrderedEnumerable<ViewElementUiActionStaticUiParameterInputDefinition> orderedFields)
        {
            IOrderedEnumerable<ViewElementUiActionStaticUiParameterInputDefinition> reOrderedFields;

            // This second OrderBy makes Label the sort key. Because LINQ ordering is stable,
            // fields with equal labels keep the Name order they arrived in.
            reOrderedFields = orderedFields.OrderBy(field => field.Label);

            foreach (ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField in reOrderedFields)
            {
                DockPanel fieldEditor = CreateDisplayFieldEditor(uiActionDisplayField);
                // A null panel means the factory returned no editor for that EditorType, so the
                // field is left out.
                if (fieldEditor != null)
                {
                    container.Items.Add(fieldEditor);
                }
            }
        }

        private DockPanel CreateDisplayFieldEditor(ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField)
        {
            DockPanel displayFieldControl = null;

            UiActionFieldEditorBase fieldEditor = UiActionFieldEditorFactory.Create(uiActionDisplayField.EditorType);
            if (fieldEditor != null)
            {
                // Registering the editor before it builds its control ensures it is disposed on
                // the next rebuild or on Dispose.
                _uiActionFieldEditors.Add(fieldEditor);

                displayFieldControl = new DockPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    LastChildFill = true
                };

                // If the resource is missing or is not a Brush, the as cast leaves Foreground
                // null.
                RenravelTextBlock label = new RenravelTextBlock
                {
                    Margin = new Thickness(0, 6, 0, 0),
                    Foreground = Application.Current.Resources["TextSecondaryForeground"] as System.Windows.Media.Brush,
                    Text = uiActionDisplayField.Label
                };
                // The label is docked left and LastChildFill is true, so the control the editor
                // adds last takes the remaining width.
                DockPanel.SetDock(label, Dock.Left);
                displayFieldControl.Children.Add(label);


                fieldEditor.Create(ViewModel, displayFieldControl, uiActionDisplayField, ViewModel.OperatingContext);
            }

            return displayFieldControl;
        }

        #endregion
    }
}
