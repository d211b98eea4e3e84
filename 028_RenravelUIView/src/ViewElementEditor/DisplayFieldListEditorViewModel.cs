/*
 * Edits the display fields of a view element definition by showing a sorted copy of the
 * definition's LocalDisplayFieldDetails in Fields. SynchronizeData rebuilds that copy from the
 * definition. The add and edit commands open an IDisplayFieldEditorViewModel in the dialog region
 * and pass it the definition. The delete command removes the field from the definition itself and
 * then calls SynchronizeData, so the list shown is always read back from the model rather than
 * changed directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure;
using MiriRa.View;
using MiriRa.Entity;
using Renravel.UI.Common.UserControls;
using Prism.Commands;


namespace Renravel.UI.View.ViewElementEditor
{
	public class DisplayFieldListEditorViewModel : ModelEditorComponentViewModel<IViewElementDefinition>,
		IDisplayFieldListEditorViewModel
	{
		private DelegateCommand _addDisplayFieldCommand;
		private DelegateCommand<ViewElementDisplayField> _editDisplayFieldCommand;
		private DelegateCommand<ViewElementDisplayField> _deleteDisplayFieldCommand;
		/// <summary>
		/// The list bound by the view; it is a separate collection from the definition's
		/// LocalDisplayFieldDetails, so reordering or clearing it leaves the model untouched.
		/// </summary>
		private ObservableCollection<ViewElementDisplayField> _fields;

		public DelegateCommand AddDisplayFieldCommand
		{
			get { return _addDisplayFieldCommand; }
			set
			{
				if (Equals (_addDisplayFieldCommand, value))
				{
					return;
				}
				OnPropertyChanging ("AddDisplayFieldCommand");
				_addDisplayFieldCommand = value;
				OnPropertyChanged ("AddDisplayFieldCommand");
			}
		}

		public DelegateCommand<ViewElementDisplayField> EditDisplayFieldCommand
		{
			get { return _editDisplayFieldCommand; }
			set
			{
				OnPropertyChanging ("EditDisplayFieldCommand");
				if (Equals (_editDisplayFieldCommand, value))
				{
					return;
				}
				_editDisplayFieldCommand = value;
				OnPropertyChanged ("EditDisplayFieldCommand");
			}
		}

		public DelegateCommand<ViewElementDisplayField> DeleteDisplayFieldCommand
		{
			get { return _deleteDisplayFieldCommand; }
			set
			{
				OnPropertyChanging ("DeleteDisplayFieldCommand");
				if (Equals (_deleteDisplayFieldCommand, value))
				{
					return;
				}
				_deleteDisplayFieldCommand = value;
				OnPropertyChanged ("DeleteDisplayFieldCommand");
			}
		}

		public ObservableCollection<ViewElementDisplayField> Fields
		{
			get { return _fields; }
			set
			{
				OnPropertyChanging ("Fields");
				if (Equals (_fields, value))
				{
					return;
				}
				_fields = value;
				OnPropertyChanged ("Fields");
			}
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public DisplayFieldListEditorViewModel (IDisplayFieldListEditorView view) : base (view)
		{
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override void ConfigureCommands ()
		{
			// The base configuration runs first, and the three display-field commands are added
			// after it.
			base.ConfigureCommands ();

			AddDisplayFieldCommand = new DelegateCommand (AddDisplayField);
			EditDisplayFieldCommand = new DelegateCommand<ViewElementDisplayField> (EditDisplayField);
			DeleteDisplayFieldCommand = new DelegateCommand<ViewElementDisplayField> (DeleteDisplayField);
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override void SynchronizeData ()
		{
			// IsInitializing stays true only for the span of the rebuild below and is reset at the
			// end of this method.
			IsInitializing = true;
			// The definition's own collection is passed to ChangeMonitor, not the sorted copy held
			// in Fields.
			ChangeMonitor.MonitorCollection <ObservableCollection<ViewElementDisplayField>, ViewElementDisplayField>
				(ModelDefinition.LocalDisplayFieldDetails);

			// The existing collection instance is reused when there is one, so anything bound to
			// it keeps the same object and only sees it cleared and refilled.
			if (Fields != null)
			{
				Fields.Clear ();
			}
			else
			{
				Fields = new ObservableCollection<ViewElementDisplayField> ();
			}
			// The fields are ordered by Label only in this copy; for example, labels "Zip" then
			// "Age" in the definition appear as Age, Zip.
			Fields.AddRange (ModelDefinition.LocalDisplayFieldDetails.OrderBy (field => field.Label));
			// When the collection is reused, the Fields setter is never called, so the change
			// notification is raised here explicitly.
			OnPropertyChanged ("Fields");
			IsInitializing = false;
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void EditDisplayField (ViewElementDisplayField field)
		{
			// Both the definition and the chosen field are handed to the dialog's view model, so
			// the editor receives the existing field to work on.
			NavigationService.Current.NavigateTo <IDisplayFieldEditorViewModel> (RegionNames.DialogRegion,
				model =>
				{
					model.ViewElementDefinition = ModelDefinition;
					model.ViewElementField = field;
				});
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void DeleteDisplayField (ViewElementDisplayField o)
		{
			// The argument passes through SourceEditor.SelectedProperty, and only that property is
			// read back afterward; a null argument removes nothing.
			SourceEditor.SelectedProperty = o;

			if (SourceEditor.SelectedProperty != null)
			{
				var model = SourceEditor.SelectedProperty as ViewElementDisplayField;
				// The field is removed from the definition itself, and SynchronizeData then
				// rebuilds Fields so that the list drops the field too.
				ModelDefinition.LocalDisplayFieldDetails.Remove (model);
				SynchronizeData ();
			}
		}

		[SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void AddDisplayField ()
		{
			// Unlike the edit path, only the definition is passed to the dialog, and
			// ViewElementField is left unset.
			NavigationService.Current.NavigateTo<IDisplayFieldEditorViewModel>(RegionNames.DialogRegion,
				model => {
					model.ViewElementDefinition = ModelDefinition;
				});
		}
	}
}
