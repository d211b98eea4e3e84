using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Renravel.Build;
using Renravel.Common.Identifiers;
using MiriRa.Data;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Project;
using Renravel.UI.Common.UserControls;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using Ellipse = System.Windows.Shapes.Ellipse;
using MiriRa.Enumeration;

namespace Renravel.DataManagement.Common.View.DataEditor
{
    /// <summary>
    /// A class that implements dependency properties to facilitate the binding of a UserControls.DataGrid to a collection of EntityDefinitionProperty. 
    /// It takes this collection and dynamically creates and binds DataGridTemplateColumns for the UserControls.DataGrid.
    /// </summary>
    /// <remarks>
    /// Note: When working with dynamic column data grids, you need to bind the wrapped Items (i.e., EntityView.ValuesCollection), 
    /// instead of binding the typed Items (i.e., EntityView), because binding the typed Items would not allow for accessing values though indexers.
    /// Also, do not specify EntityView as the Items type when instantiating the DataGrid in XAML. 
    /// You may work around this by explicitly binding each column to a specific property using Property.FullPath().
    /// </remarks>
    public class DataEditorDataGridDynamicColumns
    {
        /// <summary>
        /// Gets or sets the object that indicates which style to use for check boxes in data grid cells. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty CheckBoxColumnStyleProperty = DependencyProperty.RegisterAttached("CheckBoxColumnStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for images used in data grid column headers. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderListImageStyleProperty = DependencyProperty.RegisterAttached("ColumnHeaderListImageStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for images used in data grid column headers. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderRelationshipImageStyleProperty = DependencyProperty.RegisterAttached("ColumnHeaderRelationshipImageStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for ellipses used in data grid column headers. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderRequiredEllipseStyleProperty = DependencyProperty.RegisterAttached("ColumnHeaderRequiredEllipseStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for stack panels used in data grid column headers. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderStackPanelStyleProperty = DependencyProperty.RegisterAttached("ColumnHeaderStackPanelStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within a date column is in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DateColumnEditingElementStyleProperty = DependencyProperty.RegisterAttached("DateColumnEditingElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within a date column is not in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DateColumnElementStyleProperty = DependencyProperty.RegisterAttached("DateColumnElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within a decimal column is in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DecimalColumnEditingElementStyleProperty = DependencyProperty.RegisterAttached("DecimalColumnEditingElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within a decimal column is not in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DecimalColumnElementStyleProperty = DependencyProperty.RegisterAttached("DecimalColumnElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the entry is marked for deletion in a delete button cell.
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DeleteButtonStyleProperty = DependencyProperty.RegisterAttached("DeleteButtonStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which EntityDefinitionProperties to use to dynamically create the DataGridTemplateColumns for the UserControls.DataGrid's columns. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty DynamicColumnsProperty = DependencyProperty.RegisterAttached(
            "DynamicColumns",
            typeof(IEnumerable<EntityDefinitionProperty>),
            typeof(DataEditorDataGridDynamicColumns),
            new UIPropertyMetadata(null, OnDynamicColumnsChanged));

        /// <summary>
        /// Gets or sets the object that indicates which entity definition is used for the data grid.
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty EntityNameProperty = DependencyProperty.RegisterAttached("EntityName", typeof(string), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the UserControls.RenravelComboBox of an enumeration column. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty EnumerationComboBoxStyleProperty = DependencyProperty.RegisterAttached("EnumerationComboBoxStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within an integer column is in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty IntegerColumnEditingElementStyleProperty = DependencyProperty.RegisterAttached("IntegerColumnEditingElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when the StackPanel within an integer column is not in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty IntegerColumnElementStyleProperty = DependencyProperty.RegisterAttached("IntegerColumnElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Determines whether the data grid columns will be read-only. Default value is false. 
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the currency UserControls.RenravelComboBox of a multi-currency column. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty MultiCurrencyComboBoxStyleProperty = DependencyProperty.RegisterAttached("MultiCurrencyComboBoxStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the amount UserControls.RenravelTextBox of a multi-currency column. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty MultiCurrencyTextBoxStyleProperty = DependencyProperty.RegisterAttached("MultiCurrencyTextBoxStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the cell in the new entry row of the data grid. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty NewEntryCellStyleProperty = DependencyProperty.RegisterAttached("NewEntryCellStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the Image in the cell in the new entry row of the data grid. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty NewEntryImageStyleProperty = DependencyProperty.RegisterAttached("NewEntryImageStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the DataValueColumnType of the parent relationship.
        /// Default value is None.
        /// </summary>
        public static readonly DependencyProperty ParentRelationshipTypeProperty = DependencyProperty.RegisterAttached("ParentRelationshipType", typeof(DataValueColumnType), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(DataValueColumnType.None));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for radio buttons in data grid cells. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty RadioButtonStyleProperty = DependencyProperty.RegisterAttached("RadioButtonStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for single or in-group relationship buttons in data grid cells. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty RelationshipButtonStyleProperty = DependencyProperty.RegisterAttached("RelationshipButtonStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the StackPanel within a single currency column when it is in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty SingleCurrencyColumnEditingElementStyleProperty = DependencyProperty.RegisterAttached("SingleCurrencyColumnEditingElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for the StackPanel within a single currency column when it is not in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty SingleCurrencyColumnElementStyleProperty = DependencyProperty.RegisterAttached("SingleCurrencyColumnElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when text columns are in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty TextColumnEditingElementStyleProperty = DependencyProperty.RegisterAttached("TextColumnEditingElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the object that indicates which style to use for when text columns are not in edit mode. 
        /// Default value is null.
        /// </summary>
        public static readonly DependencyProperty TextColumnElementStyleProperty = DependencyProperty.RegisterAttached("TextColumnElementStyle", typeof(Style), typeof(DataEditorDataGridDynamicColumns), new PropertyMetadata(null));

        private static Dictionary<Identifier, string> currencyOptions;
        /// <summary>
        /// The input source is tracked in one static field for every grid using these settings, so
        /// input on one grid affects how the next edit on any grid behaves.
        /// </summary>
        private static TabState currentTabState = TabState.None;

        public static Dictionary<Identifier, string> CurrencyOptions
        {
            get
            {
                // The currency map is loaded once per process from the current project context and
                // cached in a static field. A later project change is not reflected, and an empty
                // result is cached too, so no retry follows.
                if (currencyOptions == null)
                {
                    currencyOptions = new Dictionary<Identifier, string>();

                    var currencyEnumerationEntries = TypeDefinitionService.Current.GetCurrencyDefinitionEnumerationEntries(ProjectDefinition.Current.Context);

                    // When there are no currency entries, the dictionary stays empty but non-null,
                    // which sends currency properties to the single-currency text column.
                    if (currencyEnumerationEntries.IsNotEmpty())
                    {
                        foreach (var enumerationEntry in currencyEnumerationEntries)
                        {
                            var currencyId = enumerationEntry.Id;
                            // The iso code is read from the entry's data values under the
                            // collection's Key. Add throws if two entries share an id.
                            var isoCode = enumerationEntry.DataValues[currencyEnumerationEntries.Key];
                            currencyOptions.Add(currencyId, isoCode);
                        }
                    }
                }

                return currencyOptions;
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="NewEntryCellStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetNewEntryCellStyle(UIElement element)
        {
            return (Style)element.GetValue(NewEntryCellStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="NewEntryCellStyleProperty" /> dependency property.
        /// </summary>
        public static void SetNewEntryCellStyle(UIElement element, Style value)
        {
            element.SetValue(NewEntryCellStyleProperty, value);
        }

        /// <summary>
        /// Sets the value of the <see cref="MultiCurrencyComboBoxStyleProperty" /> dependency property.
        /// </summary>
        public static void SetMultiCurrencyComboBoxStyle(UIElement element, Style value)
        {
            element.SetValue(MultiCurrencyComboBoxStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="MultiCurrencyComboBoxStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetMultiCurrencyComboBoxStyle(UIElement element)
        {
            return (Style)element.GetValue(MultiCurrencyComboBoxStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="MultiCurrencyTextBoxStyleProperty" /> dependency property.
        /// </summary>
        public static void SetMultiCurrencyTextBoxStyle(UIElement element, Style value)
        {
            element.SetValue(MultiCurrencyTextBoxStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="MultiCurrencyTextBoxStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetMultiCurrencyTextBoxStyle(UIElement element)
        {
            return (Style)element.GetValue(MultiCurrencyTextBoxStyleProperty);
        }

        /// <summary>
        /// Gets the value of the <see cref="CheckBoxColumnStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetCheckBoxColumnStyle(UIElement element)
        {
            return (Style)element.GetValue(CheckBoxColumnStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="CheckBoxColumnStyleProperty" /> dependency property.
        /// </summary>
        public static void SetCheckBoxColumnStyle(UIElement element, Style value)
        {
            element.SetValue(CheckBoxColumnStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="RadioButtonStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetRadioButtonStyle(UIElement element)
        {
            return (Style)element.GetValue(RadioButtonStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="RadioButtonStyleProperty" /> dependency property.
        /// </summary>
        public static void SetRadioButtonStyle(UIElement element, Style value)
        {
            element.SetValue(RadioButtonStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="EntityNameProperty" /> dependency property.
        /// </summary>
        public static string GetEntityName(UIElement element)
        {
            return (string)element.GetValue(EntityNameProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="EntityNameProperty" /> dependency property.
        /// </summary>
        public static void SetEntityName(UIElement element, string value)
        {
            element.SetValue(EntityNameProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="NewEntryImageStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetNewEntryImageStyle(UIElement element)
        {
            return (Style)element.GetValue(NewEntryImageStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="NewEntryImageStyleProperty" /> dependency property.
        /// </summary>
        public static void SetNewEntryImageStyle(UIElement element, Style value)
        {
            element.SetValue(NewEntryImageStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="TextColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetTextColumnEditingElementStyle(UIElement element)
        {
            return (Style)element.GetValue(TextColumnEditingElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="TextColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetTextColumnEditingElementStyle(UIElement element, Style value)
        {
            element.SetValue(TextColumnEditingElementStyleProperty, value);
        }

        /// <summary>
        /// Sets the value of the <see cref="TextColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetTextColumnElementStyle(UIElement element, Style value)
        {
            element.SetValue(TextColumnElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="TextColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetTextColumnElementStyle(UIElement element)
        {
            return (Style)element.GetValue(TextColumnElementStyleProperty);
        }

        /// <summary>
        /// Gets the value of the <see cref="DynamicColumnsProperty" /> dependency property.
        /// </summary>
        public static IEnumerable<EntityDefinitionProperty> GetDynamicColumns(DependencyObject element)
        {
            return (IEnumerable<EntityDefinitionProperty>)element.GetValue(DynamicColumnsProperty);
        }

        /// <summary>
        /// Sets the children to the value specified by the <see cref="DynamicColumnsProperty" /> dependency property.
        /// </summary>
        public static void SetDynamicColumns(DependencyObject element, IEnumerable<EntityDefinitionProperty> properties)
        {
            element.SetValue(DynamicColumnsProperty, properties);
        }
        
        /// <summary>
        /// Gets the value of the <see cref="RelationshipButtonStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetRelationshipButtonStyle(UIElement element)
        {
            return (Style)element.GetValue(RelationshipButtonStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="RelationshipButtonStyleProperty" /> dependency property.
        /// </summary>
        public static void SetRelationshipButtonStyle(UIElement element, Style value)
        {
            element.SetValue(RelationshipButtonStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="IsReadOnlyProperty" /> dependency property.
        /// </summary>
        public static bool GetIsReadOnly(UIElement element)
        {
            return (bool)element.GetValue(IsReadOnlyProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="IsReadOnlyProperty" /> dependency property.
        /// </summary>
        public static void SetIsReadOnly(UIElement element, bool value)
        {
            element.SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="IntegerColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetIntegerColumnElementStyle(UIElement element)
        {
            return (Style)element.GetValue(IntegerColumnElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="IntegerColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetIntegerColumnElementStyle(UIElement element, Style value)
        {
            element.SetValue(IntegerColumnElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="IntegerColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetIntegerColumnEditingElementStyle(UIElement element)
        {
            return (Style)element.GetValue(IntegerColumnEditingElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="IntegerColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetIntegerColumnEditingElementStyle(UIElement element, Style value)
        {
            element.SetValue(IntegerColumnEditingElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="DecimalColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetDecimalColumnElementStyle(UIElement element)
        {
            return (Style)element.GetValue(DecimalColumnElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="DecimalColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetDecimalColumnElementStyle(UIElement element, Style value)
        {
            element.SetValue(DecimalColumnElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="DecimalColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetDecimalColumnEditingElementStyle(UIElement element)
        {
            return (Style)element.GetValue(DecimalColumnEditingElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="DecimalColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetDecimalColumnEditingElementStyle(UIElement element, Style value)
        {
            element.SetValue(DecimalColumnEditingElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="SingleCurrencyColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetSingleCurrencyColumnElementStyle(UIElement element)
        {
            return (Style)element.GetValue(SingleCurrencyColumnElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="SingleCurrencyColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetSingleCurrencyColumnElementStyle(UIElement element, Style value)
        {
            element.SetValue(SingleCurrencyColumnElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="SingleCurrencyColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetSingleCurrencyColumnEditingElementStyle(UIElement element)
        {
            return (Style)element.GetValue(SingleCurrencyColumnEditingElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="SingleCurrencyColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetSingleCurrencyColumnEditingElementStyle(UIElement element, Style value)
        {
            element.SetValue(SingleCurrencyColumnEditingElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="DateColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetDateColumnEditingElementStyle(UIElement element)
        {
            return (Style)element.GetValue(DateColumnEditingElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="DateColumnEditingElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetDateColumnEditingElementStyle(UIElement element, Style value)
        {
            element.SetValue(DateColumnEditingElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="DateColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetDateColumnElementStyle(UIElement element)
        {
            return (Style)element.GetValue(DateColumnElementStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="DateColumnElementStyleProperty" /> dependency property.
        /// </summary>
        public static void SetDateColumnElementStyle(UIElement element, Style value)
        {
            element.SetValue(DateColumnElementStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="EnumerationComboBoxStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetEnumerationComboBoxStyle(UIElement element)
        {
            return (Style)element.GetValue(EnumerationComboBoxStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="EnumerationComboBoxStyleProperty" /> dependency property.
        /// </summary>
        public static void SetEnumerationComboBoxStyle(UIElement element, Style value)
        {
            element.SetValue(EnumerationComboBoxStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="ColumnHeaderListImageStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetColumnHeaderListImageStyle(UIElement element)
        {
            return (Style)element.GetValue(ColumnHeaderListImageStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ColumnHeaderListImageStyleProperty" /> dependency property.
        /// </summary>
        public static void SetColumnHeaderListImageStyle(UIElement element, Style value)
        {
            element.SetValue(ColumnHeaderListImageStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="ColumnHeaderRelationshipImageStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetColumnHeaderRelationshipImageStyle(UIElement element)
        {
            return (Style)element.GetValue(ColumnHeaderRelationshipImageStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ColumnHeaderRelationshipImageStyleProperty" /> dependency property.
        /// </summary>
        public static void SetColumnHeaderRelationshipImageStyle(UIElement element, Style value)
        {
            element.SetValue(ColumnHeaderRelationshipImageStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="ColumnHeaderRequiredEllipseStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetColumnHeaderRequiredEllipseStyle(UIElement element)
        {
            return (Style)element.GetValue(ColumnHeaderRequiredEllipseStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ColumnHeaderRequiredEllipseStyleProperty" /> dependency property.
        /// </summary>
        public static void SetColumnHeaderRequiredEllipseStyle(UIElement element, Style value)
        {
            element.SetValue(ColumnHeaderRequiredEllipseStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="ColumnHeaderStackPanelStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetColumnHeaderStackPanelStyle(UIElement element)
        {
            return (Style)element.GetValue(ColumnHeaderStackPanelStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ColumnHeaderStackPanelStyleProperty" /> dependency property.
        /// </summary>
        public static void SetColumnHeaderStackPanelStyle(UIElement element, Style value)
        {
            element.SetValue(ColumnHeaderStackPanelStyleProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="ParentRelationshipTypeProperty" /> dependency property.
        /// </summary>
        public static DataValueColumnType GetParentRelationshipType(UIElement element)
        {
            return (DataValueColumnType)element.GetValue(ParentRelationshipTypeProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ParentRelationshipTypeProperty" /> dependency property.
        /// </summary>
        public static void SetParentRelationshipType(UIElement element, DataValueColumnType value)
        {
            element.SetValue(ParentRelationshipTypeProperty, value);
        }

        /// <summary>
        /// Gets the value of the <see cref="DeleteButtonStyleProperty" /> dependency property.
        /// </summary>
        public static Style GetDeleteButtonStyle(UIElement element)
        {
            return (Style)element.GetValue(DeleteButtonStyleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="DeleteButtonStyleProperty" /> dependency property.
        /// </summary>
        public static void SetDeleteButtonStyle(UIElement element, Style value)
        {
            element.SetValue(DeleteButtonStyleProperty, value);
        }

        /// <summary>
        /// Called when the value of the <see cref="DynamicColumnsProperty" /> dependency property has changed. 
        /// Responsible for dynamically creating and establishing bindings for DataGridTemplateColumns and adding them to the data grid.
        /// </summary>
        private static void OnDynamicColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = (DataGrid)o;
            var entityProperties = e.NewValue as IEnumerable<EntityDefinitionProperty>;

            // Columns are always cleared first, so replacing the collection rebuilds the grid from
            // scratch, and a null or empty collection leaves the grid with no columns at all.
            dataGrid.Columns.Clear();

            if (entityProperties == null || !entityProperties.Any())
            {
                return;
            }

            // Column order is fixed: the selection or new-entry-pointer column first, then one
            // column per property in the order given, then the delete column when it applies.
            dataGrid.Columns.Add(GetRadioButtonOrCheckBoxColumn(dataGrid));

			foreach (var property in entityProperties)
            {
                dataGrid.Columns.Add(GetColumn(property, dataGrid));
            }

            AddNewEntryColumn(dataGrid);
            // These handlers are detached and attached again each time the collection changes,
            // so a grid whose columns are rebuilt several times runs each handler once.
            dataGrid.PreparingCellForEdit -= OnPreparingCellForEdit;
            dataGrid.PreviewKeyDown -= OnPreviewKeyDown;
            dataGrid.PreviewMouseDown -= OnPreviewMouseDown;
            dataGrid.PreparingCellForEdit += OnPreparingCellForEdit;
            dataGrid.PreviewKeyDown += OnPreviewKeyDown;
            dataGrid.PreviewMouseDown += OnPreviewMouseDown;
        }

        /// <summary>
        /// Add the New Entry column for adding new entries to the data grid.
        /// An ImageButton styled with the delete button style is the element of the template.
        /// </summary>
        private static void AddNewEntryColumn(DataGrid dataGrid)
        {
            // No delete column is added to a read-only grid or to a parent-in-group or list picker
            // grid, so in those cases the property columns are the last columns.
            if (!GetIsReadOnly(dataGrid))
            {
                DataValueColumnType relationshipType = GetParentRelationshipType(dataGrid);
                if (relationshipType != DataValueColumnType.ParentInGroup && relationshipType != DataValueColumnType.List)
                {
                    // The delete button template passes isReadOnly false and the column sets the
                    // same template for display and editing, so the button is active in both
                    // modes.
                    DataTemplate template = GetDeleteButtonTemplate(dataGrid, false /* isReadOnly */);
                    var templateColumn = new DataGridTemplateColumn { CellTemplate = template, CellEditingTemplate = template };

                    dataGrid.Columns.Add(templateColumn);
                }
            }
        }

        private static DataTemplate GetDeleteButtonTemplate(DataGrid dataGrid, bool isReadOnly)
        {
            var button = new FrameworkElementFactory(typeof(RenravelImageButton));
            Style style = GetDeleteButtonStyle(dataGrid);
            button.SetValue(FrameworkElement.StyleProperty, style);
            button.SetValue(FrameworkElement.IsEnabledProperty, !isReadOnly);
            // The button gets the row's item through the enclosing DataGridRow, because a cell
            // template's own DataContext is not used for this.
            button.SetValue(DataEditorButtonExtensions.DataEntryViewItemProperty, new Binding { Path = new PropertyPath("Item"), RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1) });

            return new DataTemplate { VisualTree = button };
        }

        /// <summary>
        /// Either gets a column that is a RadioButton column or a CheckBox column depending on the parent relationship type of the data grid.
        /// Otherwise gets the new entry pointer column.
        /// </summary>
        private static DataGridColumn GetRadioButtonOrCheckBoxColumn(DataGrid dataGrid)
        {
            // One binding instance is shared by both templates of the selection column. The
            // binding targets the row item's IsSelected and writes back on every toggle.
            var isSelectedBinding = new Binding
            {
                Path = new PropertyPath("IsSelected"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true
            };

            // Only parent-in-group and list picker grids get a selection column; every other grid
            // gets the new-entry pointer column in that first position.
            switch (GetParentRelationshipType(dataGrid))
            {
                case DataValueColumnType.ParentInGroup:
                    return GetParentInGroupColumn(dataGrid, isSelectedBinding);
                case DataValueColumnType.List:
                    return GetParentColumn(dataGrid, isSelectedBinding);
                default:
                    return GetNewEntryColumn(dataGrid);
            }
        }

		/// <summary>
		/// Gets the <see cref="DataGridTemplateColumn"/> that will be the radio button column for a parent-in-group value.
        /// Note: If IsReadOnly is set to true, the RadioButton has IsEnabled to false in the template definition.
		/// </summary>
        private static DataGridColumn GetParentInGroupColumn(DataGrid dataGrid, Binding isSelectedBinding)
        {
            // Both templates are built with the same read-only flag, so the radio button behaves
            // the same whether or not the cell is in edit mode.
            DataTemplate selectedTemplate = GetRadioButtonTemplate(dataGrid, isSelectedBinding, GetIsReadOnly(dataGrid));
            DataTemplate readOnlyTemplate = GetRadioButtonTemplate(dataGrid, isSelectedBinding, GetIsReadOnly(dataGrid));

            return new DataGridTemplateColumn { CellTemplate = selectedTemplate, CellEditingTemplate = readOnlyTemplate };
        }

        /// <summary> 
        /// Gets a <see cref="DataTemplate"/> for a radio button.
        /// </summary>
        private static DataTemplate GetRadioButtonTemplate(DataGrid dataGrid, Binding isSelectedBinding, bool isReadOnly)
        {
            var radioButton = new FrameworkElementFactory(typeof(RenravelRadioButton));

            radioButton.SetBinding(ToggleButton.IsCheckedProperty, isSelectedBinding);
            // The group name is derived from EntityName, so all rows of one grid share one group
            // and only one row can be checked. Grids with the same EntityName share a group as
            // well, and a null EntityName gives the bare suffix.
            radioButton.SetValue(RadioButton.GroupNameProperty, GetEntityName(dataGrid) + "RadioButtonGroup");
            radioButton.SetValue(FrameworkElement.StyleProperty, GetRadioButtonStyle(dataGrid));

            if (isReadOnly)
            {
                radioButton.SetValue(FrameworkElement.IsEnabledProperty, false);
            }

            return new DataTemplate { VisualTree = radioButton };
        }

		/// <summary>
		/// Gets the <see cref="DataGridTemplateColumn"/> that will be the Check box column for a parent list value.
		/// Note: If IsReadOnly is set to true, the CheckBox has IsEnabled to false in the template definition.
		/// </summary>
		private static DataGridColumn GetParentColumn(DataGrid dataGrid, Binding isSelectedBinding)
        {
            // As with the radio column, both templates use the same read-only flag, and each row's
            // check box toggles its own IsSelected independently.
            DataTemplate selectedTemplate = GetCheckBoxTemplate(dataGrid, isSelectedBinding, GetIsReadOnly(dataGrid));
            DataTemplate readOnlyTemplate = GetCheckBoxTemplate(dataGrid, isSelectedBinding, GetIsReadOnly(dataGrid));

            return new DataGridTemplateColumn { CellTemplate = selectedTemplate, CellEditingTemplate = readOnlyTemplate };
        }

        /// <summary> 
        /// Gets a <see cref="DataTemplate"/> for a check box.
        /// Note: If IsReadOnly is set to true, the CheckBox has IsEnabled to false in the template definition.
        /// </summary>
        private static DataTemplate GetCheckBoxTemplate(DataGrid dataGrid, Binding isSelectedBinding, bool isReadOnly)
        {
            var checkBox = new FrameworkElementFactory(typeof(RenravelCheckBox));

            checkBox.SetBinding(ToggleButton.IsCheckedProperty, isSelectedBinding);
            checkBox.SetValue(FrameworkElement.StyleProperty, GetCheckBoxColumnStyle(dataGrid));

            if (isReadOnly)
            {
                checkBox.SetValue(FrameworkElement.IsEnabledProperty, false);
            }

            return new DataTemplate { VisualTree = checkBox };
        }

        /// <summary> 
        /// Gets the <see cref="DataGridTemplateColumn"/> that will be the "new entry" column
        /// within the new entry row of the data grid. 
        /// </summary>
        private static DataGridTemplateColumn GetNewEntryColumn(DataGrid dataGrid)
        {
            // The New Entry column is the new entry pointer image, styled with the new entry image style.
            var visualTree = new FrameworkElementFactory(typeof(Image));
            Style newEntryImageStyle = GetNewEntryImageStyle(dataGrid);
            visualTree.SetValue(FrameworkElement.StyleProperty, newEntryImageStyle);

            var cellTemplate = new DataTemplate { VisualTree = visualTree };

            // The pointer column has no header, cannot be resized, is styled per cell through
            // NewEntryCellStyle, and has no editing template.
            return new DataGridTemplateColumn
            {
                CellTemplate = cellTemplate,
                CanUserResize = false,
                CellStyle = GetNewEntryCellStyle(dataGrid)

            };
        }

        /// <summary>
        /// Gets a <see cref="DataGridColumn"/> for a property and adds it to the DataGrid passed in.
        /// </summary>
        /// <remarks>
        /// Relationships use a <see cref="DataGridTemplateColumn"/> holding a relationship button.
        /// For all other column data types, the difference between editing and not editing is specifying
        /// an editing element style vs. element style.
        /// </remarks>
        private static DataGridColumn GetColumn(EntityDefinitionProperty property, DataGrid dataGrid)
        {
            Binding propertyBinding = GetPropertyViewBinding(property);
            var columnHeader = GetColumnHeader(property, dataGrid);

            // Every relationship kind, including parent-in-group and list, becomes a button
            // column. Any column type not listed falls back to a plain text column.
            switch (EntityDefinitionService.Current.GetDataValueColumnType(property))
            {
                case DataValueColumnType.Single:
                case DataValueColumnType.InGroup:
                case DataValueColumnType.ParentInGroup:
                case DataValueColumnType.List:
                    return GetRelationshipColumn(dataGrid, columnHeader, property);
                case DataValueColumnType.Enumeration:
                    return GetStackPanelEnumerationColumn(dataGrid, columnHeader, propertyBinding, property);
                case DataValueColumnType.Date:
                    return GetDateColumn(dataGrid, columnHeader, propertyBinding);
                case DataValueColumnType.Currency:
                    return GetCurrencyColumn(dataGrid, columnHeader, propertyBinding, property);
                case DataValueColumnType.Decimal:
                    return GetDataGridDecimalTextColumn(dataGrid, columnHeader, propertyBinding);
                case DataValueColumnType.Integer:
                    return GetDataGridIntegerTextColumn(dataGrid, columnHeader, propertyBinding);
                default:
                    return GetTextColumn(dataGrid, columnHeader, propertyBinding);
            }
        }

        /// <summary>
        /// Gets a <see cref="DataGridTextColumn"/> for a decimal.
        /// </summary>
        private static DataGridTextColumn GetDataGridDecimalTextColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding)
        {
            return new DataGridTextColumn
            {
                Header = columnHeader,
                Binding = propertyBinding,
                ElementStyle = GetDecimalColumnElementStyle(dataGrid),
                EditingElementStyle = GetDecimalColumnEditingElementStyle(dataGrid),
                IsReadOnly = IsReadOnly(dataGrid)
            };
        }

        /// <summary>
        /// Gets a <see cref="DataGridTextColumn"/>.
        /// </summary>
        private static DataGridTextColumn GetTextColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding)
        {
            return new DataGridTextColumn
            {
                Header = columnHeader,
                Binding = propertyBinding,
                ElementStyle = GetTextColumnElementStyle(dataGrid),
                EditingElementStyle = GetTextColumnEditingElementStyle(dataGrid),
                IsReadOnly = IsReadOnly(dataGrid)
            };
        }

        /// <summary>
        /// Gets a <see cref="DataGridTextColumn"/> for an integer.
        /// </summary>
        private static DataGridTextColumn GetDataGridIntegerTextColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding)
        {
            return new DataGridTextColumn
            {
                Header = columnHeader,
                Binding = propertyBinding,
                ElementStyle = GetIntegerColumnElementStyle(dataGrid),
                EditingElementStyle = GetIntegerColumnEditingElementStyle(dataGrid),
                IsReadOnly = IsReadOnly(dataGrid)
            };
        }

        /// <summary>
        /// If there are more than one currency options, gets a <see cref="DataGridTemplateColumn"/> containing a <see cref="TextBox"/> and a <see cref="RenravelComboBox"/>.
        /// Otherwise, there is only one currency option, so defaults to getting a <see cref="DataGridColumn"/> using normal binding.
        /// </summary>
        private static DataGridColumn GetCurrencyColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding, EntityDefinitionProperty property)
        {
            // Only more than one currency gets the amount-plus-picker column. With exactly one or
            // none, the plain text column is used; with exactly one, the header shows that
            // currency's iso code instead.
            if (CurrencyOptions != null && CurrencyOptions.Count() > 1)
            {
                return GetMultiCurrencyTemplateColumn(dataGrid, columnHeader, property);
            }
            else
            {
                return GetSingleCurrencyDataGridTextColumn(dataGrid, columnHeader, propertyBinding);
            }
        }

        /// <summary>
        /// Gets a <see cref="DataGridTextColumn"/> for a single currency.
        /// </summary>
        private static DataGridTextColumn GetSingleCurrencyDataGridTextColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding)
        {
            return new DataGridTextColumn
            {
                Header = columnHeader,
                Binding = propertyBinding,
                ElementStyle = GetSingleCurrencyColumnElementStyle(dataGrid),
                EditingElementStyle = GetSingleCurrencyColumnEditingElementStyle(dataGrid),
                IsReadOnly = IsReadOnly(dataGrid)
            };
        }

        /// <summary>
        /// Gets true or false if the data grid is read-only or not based on certain conditions.
        /// </summary>
        private static bool IsReadOnly(DataGrid dataGrid)
        {
            // A grid shown as a parent-in-group or list picker is read-only for values even when
            // IsReadOnly is false; only the selection column stays usable then.
            return GetIsReadOnly(dataGrid) || GetParentRelationshipType(dataGrid) == DataValueColumnType.ParentInGroup || GetParentRelationshipType(dataGrid) == DataValueColumnType.List;
        }

        /// <summary>
        /// Gets a <see cref="DataGridTextColumn"/> for a date.
        /// </summary>
        private static DataGridTextColumn GetDateColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding)
        {
            return new DataGridTextColumn
            {
                Header = columnHeader,
                Binding = propertyBinding,
                ElementStyle = GetDateColumnElementStyle(dataGrid),
                EditingElementStyle = GetDateColumnEditingElementStyle(dataGrid),
                IsReadOnly = IsReadOnly(dataGrid),
            };
        }

        /// <summary>
        /// Gets a <see cref="DataGridTemplateColumn"/> containing a <see cref="TextBox"/> and <see cref="RenravelComboBox"/> for a multi-currency.
        /// </summary>
        private static DataGridTemplateColumn GetMultiCurrencyTemplateColumn(DataGrid dataGrid, StackPanel columnHeader, EntityDefinitionProperty property)
        {
            // There's two templates for a multi-currency column: nonEditingTemplate and editingTemplate
            // Both are a simple StackPanel of a TextBox and UserControls.RenravelComboBox.
            // The nonEditingTemplate always has IsEnabled=“false” on the UserControls.RenravelComboBox and IsReadOnly=“true” on the TextBox;
            // the editingTemplate only has them when the data grid is read-only.
            DataTemplate nonEditingTemplate = GetMultiCurrencyDataTemplate(property, dataGrid, true);

            bool isReadOnly = IsReadOnly(dataGrid);
            DataTemplate editingTemplate = GetMultiCurrencyDataTemplate(property, dataGrid, isReadOnly);

            var multiCurrencyColumn = new DataGridTemplateColumn { Header = columnHeader, CellTemplate = nonEditingTemplate, CellEditingTemplate = editingTemplate, IsReadOnly = isReadOnly };
            // IsEditModeEnabled is set only on the multi-currency column; the other template
            // columns leave this property unset.
            multiCurrencyColumn.SetValue(DataGridTemplateColumnProperties.IsEditModeEnabledProperty, true);

            return multiCurrencyColumn;
        }

        /// <summary>
        /// Get a <see cref="DataTemplate"/> for the editing element. This consists of two controls: <see cref="TextBox"/> and <see cref="RenravelComboBox"/> for a multi-currency column.
        /// </summary>
        private static DataTemplate GetMultiCurrencyDataTemplate(EntityDefinitionProperty property, DataGrid dataGrid, bool isReadOnly)
        {
            // The template is built as markup and parsed rather than built with
            // FrameworkElementFactory, which lets the resource-held CollectionViewSource with sort
            // descriptions live inside the template.
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("<DataTemplate>");
            stringBuilder.Append("    <StackPanel HorizontalAlignment=\"Right\" Orientation=\"Horizontal\">");
            stringBuilder.Append("        <StackPanel.Resources>");
            // The currency list comes from a ViewModel.CurrencyOptions property found on the
            // nearest ViewUserControlBase ancestor, not from this class's CurrencyOptions, and is
            // sorted by Value so entries appear in iso code order.
            stringBuilder.Append("            <CollectionViewSource x:Key=\"SortedItems\" Source=\"{Binding Path=ViewModel.CurrencyOptions,");
            stringBuilder.Append("                                                                          RelativeSource={RelativeSource FindAncestor,");
            stringBuilder.Append("                                                                          AncestorType={x:Type Composition:ViewUserControlBase}}}\">");
            stringBuilder.Append("                <CollectionViewSource.SortDescriptions>");
            stringBuilder.Append("                    <scm:SortDescription PropertyName=\"Value\"/>");
            stringBuilder.Append("                </CollectionViewSource.SortDescriptions>");
            stringBuilder.Append("            </CollectionViewSource>");
            stringBuilder.Append("        </StackPanel.Resources>");
            // StaticResource references here are resolved when the template is applied in the
            // visual tree, so DataEditorMultiCurrencyTextBoxStyle,
            // DataEditorMultiCurrencyComboBoxStyle and DecimalToStringConverter must be reachable
            // from the grid's resources.
            stringBuilder.Append("        <TextBox Style=\"{StaticResource DataEditorMultiCurrencyTextBoxStyle}\"");
            if (isReadOnly)
            {
                stringBuilder.Append("             IsReadOnly=\"true\"");
            }
            // The property id is spliced straight into the binding path text, so its string form
            // must be valid inside an indexer in XAML markup.
            stringBuilder.Append("                 Text=\"{Binding Path=Values[" + property.Id + "].Value,");
            stringBuilder.Append("                                 UpdateSourceTrigger=PropertyChanged,");
            stringBuilder.Append("                                 NotifyOnSourceUpdated=True,");
            stringBuilder.Append("                                 Converter={StaticResource DecimalToStringConverter}}\" />");
            stringBuilder.Append("        <UserControls:RenravelComboBox Style=\"{StaticResource DataEditorMultiCurrencyComboBoxStyle}\"");
            if (isReadOnly)
            {
                stringBuilder.Append("                                   IsEnabled=\"false\"");
            }
            stringBuilder.Append("                                       ItemsSource=\"{Binding Source={StaticResource SortedItems}}\"");
            // SelectedValue writes the chosen currency id back to the same value entry that holds
            // the amount.
            stringBuilder.Append("                                       SelectedValue=\"{Binding Path=Values[" + property.Id + "].CurrencyId,");
            stringBuilder.Append("                                                                UpdateSourceTrigger=PropertyChanged,");
            stringBuilder.Append("                                                                NotifyOnSourceUpdated=True}\" />");
            stringBuilder.Append("    </StackPanel>");
            stringBuilder.Append(" </DataTemplate>");

            // ASCII encoding of the markup is enough only while every character in it, including
            // the property id text, is ASCII; any other character would be replaced before
            // parsing.
            var byteArray = Encoding.ASCII.GetBytes(stringBuilder.ToString());
            var stream = new System.IO.MemoryStream(byteArray);
            var parserContext = new System.Windows.Markup.ParserContext();

            // Every prefix used in the markup (the default, x, UserControls, scm and Composition)
            // must be registered here, otherwise XamlReader.Load fails on the unknown prefix.
            parserContext.XmlnsDictionary.Add(string.Empty, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            parserContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            parserContext.XmlnsDictionary.Add("UserControls", "clr-namespace:Renravel.UI.Common.UserControls;assembly=Renravel.UI.Common");
            parserContext.XmlnsDictionary.Add("scm", "clr-namespace:System.ComponentModel;assembly=WindowsBase");
            parserContext.XmlnsDictionary.Add("Composition", "clr-namespace:Renravel.Infrastructure.Composition;assembly=Renravel.Infrastructure");

            return (DataTemplate)System.Windows.Markup.XamlReader.Load(stream, parserContext);
        }

        /// <summary>
        /// Gets a <see cref="DataGridTemplateColumn"/> containing a <see cref="RenravelComboBox"/>.
        /// </summary>
        private static DataGridTemplateColumn GetStackPanelEnumerationColumn(DataGrid dataGrid, StackPanel columnHeader, Binding propertyBinding, EntityDefinitionProperty property)
        {
            // The nonEditingTemplate always has IsEnabled=“false” on the RenravelComboBox;
            // the editingTemplate only has it when the data grid is read-only.

            DataTemplate nonEditingTemplate = GetEnumerationDataTemplate(property, dataGrid, propertyBinding, true);

            bool isReadOnly = IsReadOnly(dataGrid);
            DataTemplate editingTemplate = GetEnumerationDataTemplate(property, dataGrid, propertyBinding, isReadOnly);

            return new DataGridTemplateColumn { Header = columnHeader, CellTemplate = nonEditingTemplate, CellEditingTemplate = editingTemplate, IsReadOnly = isReadOnly };
        }

        /// <summary>
        /// Get a <see cref="DataTemplate"/> holding a <see cref="RenravelComboBox"/>.
        /// The <see cref="RenravelComboBox"/> is based on the EntityDefinition of the EntityDefinitionProperty.
        /// </summary>
        private static DataTemplate GetEnumerationDataTemplate(EntityDefinitionProperty property, DataGrid dataGrid, Binding propertyBinding, bool isReadOnly)
        {
            // SelectedValue is the ModelId, Content is the EnumerationEntryName and ItemsSource is the collection of EnumerationEntries

            var comboBox = GetRenravelComboBox(property, dataGrid, propertyBinding, isReadOnly);

            return new DataTemplate { VisualTree = comboBox };
        }

        private static FrameworkElementFactory GetRenravelComboBox(EntityDefinitionProperty property, DataGrid dataGrid, Binding propertyBinding, bool isReadOnly)
        {
            // FindById is dereferenced directly, so a property whose type id is not found throws
            // here. A type that is not an enumeration gives an empty list.
            var enumerationEntityDefinition = TypeDefinitionService.Current.FindById(property.PropertyTypeId).ModelDefinition as IEnumerationEntityDefinition;

            Dictionary<Identifier, string> enumerationEntries = new Dictionary<Identifier, string>();

            if (enumerationEntityDefinition != null && enumerationEntityDefinition.EnumerationEntries.IsNotEmpty())
            {
                foreach (var enumerationEntry in enumerationEntityDefinition.EnumerationEntries)
                {
                    var enumerationEntryId = enumerationEntry.Id;
                    var typeSectionId = enumerationEntityDefinition.EnumerationEntries.Key;
                    // The display text of each entry is read under the entries collection's Key;
                    // duplicate entry ids make Add throw.
                    var enumerationEntryValue = enumerationEntry.DataValues[typeSectionId];
                    enumerationEntries.Add(enumerationEntryId, enumerationEntryValue);
                }
            }
            
            var renravelComboBox = new FrameworkElementFactory(typeof(RenravelComboBox));

            // SetValue with a Binding object on a factory makes each instance bind rather than
            // store the Binding as a value; the binding writes the entry id into the value.
            renravelComboBox.SetValue(Selector.SelectedValueProperty, propertyBinding);
            // ItemsSource holds key/value pairs ordered by display text, so the combo box's
            // SelectedValuePath and DisplayMemberPath, presumably set by its style, must select
            // Key and Value for the binding to the entry id to work.
            renravelComboBox.SetValue(ItemsControl.ItemsSourceProperty, enumerationEntries.OrderBy(keyValuePair => keyValuePair.Value));
            renravelComboBox.SetValue(FrameworkElement.StyleProperty, GetEnumerationComboBoxStyle(dataGrid));
          
            if (isReadOnly)
            {
                renravelComboBox.SetValue(FrameworkElement.IsEnabledProperty, false);
            }

            return renravelComboBox;
        }

        /// <summary>
        /// Gets a <see cref="DataGridTemplateColumn"/> containing a relationship button.
        /// </summary>
        private static DataGridTemplateColumn GetRelationshipColumn(DataGrid dataGrid, StackPanel columnHeader, EntityDefinitionProperty property)
        {
            // Relationship buttons are always enabled, even when the grid is read-only, because
            // false is passed for isReadOnly.
            DataTemplate template = GetRelationshipTemplate(property, dataGrid, false);

            return new DataGridTemplateColumn { Header = columnHeader, CellTemplate = template, CellEditingTemplate = template };
        }

        /// <summary>
        /// Gets a <see cref="RenravelImageButton"/> for a <see cref="DataTemplate"/>.
        /// </summary>
        private static DataTemplate GetRelationshipTemplate(EntityDefinitionProperty property, DataGrid dataGrid, bool isReadOnly)
        {
            var button = new FrameworkElementFactory(typeof(RenravelImageButton));
            Style relationshipButtonStyle = GetRelationshipButtonStyle(dataGrid);

            button.SetValue(FrameworkElement.StyleProperty, relationshipButtonStyle);
            button.SetValue(FrameworkElement.IsEnabledProperty, !isReadOnly);
            // The property id and row item together tell the button's attached behavior which
            // relationship of which row it acts on.
            button.SetValue(DataEditorButtonExtensions.PropertyIdProperty, property.Id);
            button.SetValue(DataEditorButtonExtensions.DataEntryViewItemProperty, new Binding { Path = new PropertyPath("Item"), RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1) });
            
            return new DataTemplate { VisualTree = button };
        }

        /// <summary>
        /// Gets the <see cref="StackPanel"/> for the column header of the data grid column.
        /// This returns a stack panel of preconfigured images, a text block, an ellipse, and a currency value text block.
        /// </summary>
        private static StackPanel GetColumnHeader(EntityDefinitionProperty property, DataGrid dataGrid)
        {
            var stackPanel = new StackPanel()
            {
                Style = GetColumnHeaderStackPanelStyle(dataGrid)
            };

            DataValueColumnType columnHeaders = EntityDefinitionService.Current.GetDataValueColumnType(property);

            // Single and in-group get the relationship icon, in-group and list get the list icon,
            // so in-group shows both icons, relationship icon first.
            if (columnHeaders == DataValueColumnType.Single || columnHeaders == DataValueColumnType.InGroup)
            {
                var childImage = new Image()
                {
                    Style = GetColumnHeaderRelationshipImageStyle(dataGrid)
                };

                stackPanel.Children.Add(childImage);
            }

            if (columnHeaders == DataValueColumnType.InGroup || columnHeaders == DataValueColumnType.List)
            {
                var listImage = new Image()
                {
                    Style = GetColumnHeaderListImageStyle(dataGrid)
                };

                stackPanel.Children.Add(listImage);
            }

            var columnTextBlock = new RenravelTextBlock()
            {
                Text = property.Name
            };

            stackPanel.Children.Add(columnTextBlock);


            // A required-field marker is added to the header for every non-optional property.
            if (!property.IsOptional)
            {
                var requiredEllipse = new Ellipse()
                {
                    Style = GetColumnHeaderRequiredEllipseStyle(dataGrid)
                };

                stackPanel.Children.Add(requiredEllipse);
            }

            // This relies on the same cached CurrencyOptions as column selection, so the iso code
            // suffix shows exactly when the single-currency text column is used.
            if (columnHeaders == DataValueColumnType.Currency && CurrencyOptions.Count() == 1)
            {
                // Count is 1 here, so First always returns the only iso code.
                string isoCode = CurrencyOptions.Values.First();

                var currencyValue = new RenravelTextBlock()
                {
                    Text = " (" + isoCode + ")"
                };

                stackPanel.Children.Add(currencyValue);
            }

            return stackPanel;
        }

        /// <summary>
        /// Gets the binding used to bind the column to the value of the property.
        /// </summary>
        private static Binding GetPropertyViewBinding(EntityDefinitionProperty property)
        {
            // Cells bind through the row's Values indexer keyed by property id, so grid items must
            // expose Values; a typed item without it breaks every column.
            // UpdateSourceTrigger.PropertyChanged pushes each keystroke to the source instead of
            // waiting for the cell to commit, and NotifyOnSourceUpdated raises SourceUpdated so
            // listeners can react to every change.
            var binding = new Binding
            {
                Path = new PropertyPath($"Values[{property.Id}].Value"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true
            };

            // The type definition chooses the formatting: dates get a string format, currency and
            // decimal share the decimal converter, integers get their own converter, and any other
            // type binds the raw value.
            ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(property.PropertyTypeId);

            if (typeDefinition is DateTypeDefinition)
            {
                // The date format is fixed to month/day/year regardless of the user's culture, so
                // display and parsing both follow this pattern.
                binding.StringFormat = "MM/dd/yyyy";
            }
            else if (typeDefinition is CurrencyTypeDefinition || typeDefinition is DecimalTypeDefinition)
            {
                binding.Converter = new DecimalToStringConverter();
            }
            else if (typeDefinition is IntegerTypeDefinition)
            {
                binding.Converter = new IntToStringConverter();
            }

            return binding;
        }

        /// <summary>
        /// When the cell is prepped for editing, if it's a text box, give it a focus and begin the edit.
        /// </summary>
        private static void OnPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Only template columns are handled; text columns use the grid's standard edit
            // behavior. The checks run in order text box, combo box, image button, so a template
            // with a text box never reaches the combo box case.
            if (e.Column is DataGridTemplateColumn)
            {
                var textBox = e.EditingElement.FindChildOfType<TextBox>();
                if (textBox != null)
                {
                    // Focusing the text box before BeginEdit lets typing go straight into the
                    // amount field of the multi-currency cell.
                    textBox.Focus();
                    ((DataGrid)sender).BeginEdit();
                }
                else
                {
                    var comboBox = e.EditingElement.FindChildOfType<RenravelComboBox>();
                    if (comboBox != null)
                    {
                        e.EditingElement.Focus();
                        // The drop-down is opened immediately so a single click or key into an
                        // enumeration cell shows the choices.
                        comboBox.IsDropDownOpen = true;
                        ((DataGrid)sender).BeginEdit();
                    }
                    else
                    {
                        var imageButton = e.EditingElement.FindChildOfType<RenravelImageButton>();
                        if (imageButton != null)
                        {
                            e.EditingElement.Focus();
                            // A synthetic Click is raised only when the last input was a mouse
                            // press. After Tab the button only receives focus, so tabbing through
                            // a row does not open relationships or add entries.
                            if (currentTabState == TabState.Mouse)
                            {
                                // Adding the new entry row doesn't work with Keyboard focus - have to provide true mouse-click.
                                // But Mouse focus breaks the "open relationship row" tab focus. Have to differentiate between the two.
                                imageButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                            }
                        } 
                    }
                }
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Tab resets the state to None, so only a Tab or a mouse press
            // immediately before the edit decides the click behavior. The state is static and
            // shared by all grids.
            currentTabState = e.Key == Key.Tab ? TabState.Keyboard : TabState.None;
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button press anywhere in the grid marks the next edit as mouse-driven.
            currentTabState = TabState.Mouse;
        }
    }
}
