/*
 * Connects the entity-editor property list view to its view model and supplies two one-way value
 * converters for its XAML bindings. The view keeps no view-model field of its own. It reads and
 * writes the view model through DataContext, so whatever sets the DataContext also sets the view
 * model. Each converter turns a type definition into a bool and returns false for any other input.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Interaction logic for PropertyListEditorView
    /// </summary>
	public partial class PropertyListEditorView : ViewUserControlBase, IPropertyListEditorView
	{
		//------------------------------------------------------------------------------------------------------------------
		public IPropertyListEditorViewModelBase ViewModel
		{
			// A DataContext that is null or not an IPropertyListEditorViewModelBase reads back as
			// null.
			get => DataContext as IPropertyListEditorViewModelBase;
			set
			{
				// When the same instance is assigned again, DataContext is left untouched.
				if (Equals(ViewModel, value))
					return;

				DataContext = value;
			}
		}
		//------------------------------------------------------------------------------------------------------------------
		public PropertyListEditorView()
		{
			// Loads the XAML-defined layout; it has to run before any named element of the view is
			// used.
			InitializeComponent();
		}
		//------------------------------------------------------------------------------------------------------------------
	}
 
	public class IsListTypeConverter : IValueConverter
	{
		//------------------------------------------------------------------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null and any value that is not an ITypeDefinition give false rather than an
			// exception.
			if (value is ITypeDefinition typeDefinition)
				return typeDefinition.IsList();
			else
				return false;
		}
		//------------------------------------------------------------------------------------------------------------------
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The converter only works in the source-to-target direction, so a binding that tries
			// to write back gets NotSupportedException.
			throw new NotSupportedException();
		}
		//------------------------------------------------------------------------------------------------------------------
	}

	public class IsNonViewElementBuiltInTypeConverter : IValueConverter
	{
		//------------------------------------------------------------------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // The test is made on the inner type definition. A built-in inner type that is not a
            // view element gives true. A built-in view element with no ModelDefinition also gives
            // true. A built-in view element that has a ModelDefinition gives false, and so does
            // any type that is not built in.
            if (value is ITypeDefinition typeDefinition)
                return typeDefinition.InnerTypeDefinition.IsBuiltIn() && (!typeDefinition.InnerTypeDefinition.IsViewElement() || typeDefinition.InnerTypeDefinition.ModelDefinition == null);
            else
                return false;
        }
		//------------------------------------------------------------------------------------------------------------------
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The converter only works in the source-to-target direction, so a binding that tries
			// to write back gets NotSupportedException.
			throw new NotSupportedException();
		}
		//------------------------------------------------------------------------------------------------------------------
	}
}
