/*
 * Pairs the resource file editor view with a view model that creates or opens a theme image
 * resource. When ResourceId is null at initialization, the user picks an image file. If a resource
 * with that name already exists in the theme, a confirmation decides whether it is replaced;
 * otherwise a new resource is built from the file. In both cases the resource is checked out if
 * the service already knows its id, then it is saved and PostSaveProcessingAction runs. When an
 * identifier is set, the stored resource is loaded and checked out.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.View;
using Renravel.Dal.Interface.DataCarrier;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Prism.Regions;
using Renravel.Common.Utility;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ResourceEditor
{
	/// <summary>
	/// Interaction logic for ResourceFileEditorView.xaml
	/// </summary>
	public partial class ResourceFileEditorView : ViewUserControlBase, IResourceFileEditorView
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ResourceFileEditorView()
		{
			InitializeComponent();
		}

		public IResourceFileEditorViewModel ViewModel
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return (IResourceFileEditorViewModel)DataContext; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (Object.Equals(ViewModel, value))
					return;
				DataContext = value;
				// The view is handed over after DataContext is set, so the model sees this view
				// already bound; assigning null here would throw.
				value.View = this;
			}
		}
	}

	public class ResourceFileEditorViewModel : EditorViewModelBase, IResourceFileEditorViewModel, IAcceptsParameters<ResourceFileEditorNavigationParameters>
	{
		#region Fields

		/// <summary>
		/// The path chosen in the file dialog. It stays null when an existing resource is edited,
		/// so PerformSave then writes no file data.
		/// </summary>
		private string imageFileName;
		private ThemeResource resource;
		/// <summary>
		/// An optional callback run after the create or replace save; a null value is skipped by
		/// ?.Invoke.
		/// </summary>
		private Action postSaveProcessingAction;
		private string themeName;
		private ILibraryDefinition libraryDefinition;
		private Identifier resourceId;

		#endregion // Field

		#region Constructor

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ResourceFileEditorViewModel(IResourceFileEditorView view) : base(view)
		{
		}

		#endregion

		#region Properties

		public override IEditableComponent EditableComponent
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return Resource; }
		}

		public Action PostSaveProcessingAction
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return postSaveProcessingAction; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (Object.Equals(postSaveProcessingAction, value))
					return;
				OnPropertyChanging("PostSaveProcessingAction");
				postSaveProcessingAction = value;
				OnPropertyChanged("PostSaveProcessingAction");
			}
		}

		public string ThemeName
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return themeName; } [MethodImpl(MethodImplOptions.NoInlining)] set
			{
				if (String.Equals(themeName, value, StringComparison.Ordinal))
					return;
				OnPropertyChanging("ThemeName");
				themeName = value;
				OnPropertyChanged("ThemeName");
			}
		}

		public ILibraryDefinition LibraryDefinition
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return libraryDefinition; } [MethodImpl(MethodImplOptions.NoInlining)] set
			{
				if (Object.Equals(libraryDefinition, value))
					return;
				OnPropertyChanging("LibraryDefinition");
				libraryDefinition = value;
				OnPropertyChanged("LibraryDefinition");
			}
		}

		public Identifier ResourceId
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return resourceId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (resourceId == value)
					return;
				OnPropertyChanging("ResourceId");
				resourceId = value;
				OnPropertyChanged("ResourceId");
			}
		}

		public ThemeResource Resource
		{
			[MethodImpl(MethodImplOptions.NoInlining)] get { return resource; } [MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (Object.Equals(resource, value))
				{
					return;
				}
				// Notifications are raised for EditableComponent too, because that property just
				// returns Resource.
				OnPropertyChanging("EditableComponent");
				OnPropertyChanging("Resource");
				resource = value;
				OnPropertyChanged("EditableComponent");
				OnPropertyChanged("Resource");

				// Runs after the notifications, so it sees the new resource.
				UpdateVersionControlStatus(true);
			}
		}

		#endregion Properties

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void InitializeModel(NavigationContext navigationContext)
		{
			base.InitializeModel(navigationContext);
			if (ResourceId == null) //New Resource
			{
				// The create path continues only when this yields a non-empty name; a cancelled
				// dialog or a path the file service reports as missing gives null.
				imageFileName = RetrieveImageFromDiskToCreate();
				if (!imageFileName.IsEmpty())
				{
					// Names are compared as file names without extension against the theme's
					// resource names, so picking C:\img\logo.png clashes with an existing resource
					// named logo.
					if (!IsUniqueForLibrary(imageFileName, ThemeName))
					{
						// The replace work runs inside the callback, and initialization stops
						// after the dialog whatever the answer is.
						ConfirmationDialogService.Current.Show(ConfirmationType.OkCancel, "A resource with the same name already exists.",
							"Do you want to replace the existing resource with the new one?", result =>
							{
								if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
								{
									using (WaitCursor.StartWait())
									{
										string resourceName = Path.GetFileNameWithoutExtension(imageFileName);
										// The clashing resource is found by the same
										// extension-less name and becomes Resource, so the save
										// writes the new file's data against it.
										ThemeResource existingRes = ThemeResourceService.Current.RetrieveThemeResources(ThemeName)
											.FirstOrDefault(resource => resource.Name == resourceName);
										if (existingRes != null)
										{
											Resource = existingRes;
											// Check-out is attempted only when the service can
											// find the resource by id; otherwise the resource is
											// saved without one.
											if (ThemeResourceService.Current.FindById(Resource.Id) != null)
											{
												CheckOut();
											}
											SaveComponent();

											PostSaveProcessingAction?.Invoke();
										}
									}
								}
							});
						return; //quit init
					}
					using (WaitCursor.StartWait())
					{
						ThemeResourceDco resourceDco = ThemeResourceService.Current.CreateThemeResourceDco(ProjectDefinition.Current, LibraryDefinition, ThemeName, imageFileName);
						Resource = new ThemeResource(resourceDco, ProjectDefinition.Current);
						// This is the same check as on the replace path: check out only when the
						// service already holds a resource with this id.
						if (ThemeResourceService.Current.FindById(Resource.Id) != null)
						{
							CheckOut();
						}
						// Saving happens here during initialization, because the save command of
						// this model is disabled.
						SaveComponent();

						PostSaveProcessingAction?.Invoke();
					}
				}
			}
			else // Editing Resource
			{
				using (WaitCursor.StartWait())
				{
					// On this edit path imageFileName stays null, so a later PerformSave writes no
					// file data.
					Resource = ThemeResourceService.Current.FindById(ResourceId);
					CheckOut();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void UpdateModel(IModelDefinition updateFromSource)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			// Closes the editor once the base navigation handling has run.
			ExecuteCloseCommand();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void PerformSave()
		{
			if (imageFileName != null)
			{
				// The file is opened read-only, and the stream is disposed after the service's
				// Save returns.
				using (FileStream fileStream = File.OpenRead(imageFileName))
				{
					ThemeResourceService.Current.Save(Resource, fileStream);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ExecuteSaveCommand()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool CanExecuteSaveCommand()
		{
			// Always false, so the save command cannot be run for this editor.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool TryRefresh()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsUniqueForLibrary(string filename, string selectedThemeName)
		{
			string imageName = Path.GetFileNameWithoutExtension(filename);
			// All returns true for an empty list, so a theme with no resources accepts any name.
			// The string comparison is ordinal and case-sensitive.
			return ThemeResourceService.Current.RetrieveThemeResources(selectedThemeName).All(resource => resource.Name != imageName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string RetrieveImageFromDiskToCreate()
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			// ShowDialog returns a nullable bool. Only an explicit true, meaning the user
			// accepted, counts; cancelling or closing does not.
			bool? result = fileDialog.ShowDialog();
			if (result == true)
			{
				string fileToOpen = fileDialog.FileName;
				// The chosen path is checked again through the file service; a missing file yields
				// null, just as a cancelled dialog does.
				if (FileSystemAccessService.Current.FileExists(fileToOpen))
				{
					return fileToOpen;
				}
			}

			return null;
		}

		#endregion
	}
}
