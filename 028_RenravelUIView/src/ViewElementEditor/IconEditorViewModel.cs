/*
 * Lets the user choose a default and a hover icon in a dialog-style editor. When an
 * OptionsEditorViewModel is assigned, its current icons are cloned into local properties. The
 * browse commands replace those local copies with thumbnails built from image files the user
 * picks. OK is enabled only when both icons are present. PerformCommitChanges writes both icons
 * back to the options view model, so earlier edits stay local until then.
 */
using System.Windows.Media.Imaging;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure;
using Renravel.Common.Utility;
using Microsoft.Win32;
using Prism.Commands;

namespace Renravel.UI.View.ViewElementEditor
{

	public class IconEditorViewModel : DataEditorViewModel, IIconEditorViewModel
	{
		private BitmapImage _defaultIcon;
		private BitmapImage _hoverIcon;
		private IOptionsEditorViewModel _optionsEditorViewModel;
		private DelegateCommand _browseDefaultIconCommand;
		private DelegateCommand _browseHoverIconCommand;

		public DelegateCommand BrowseDefaultIconCommand
		{
			get { return _browseDefaultIconCommand; }
			private set
			{
				if (Equals (_browseDefaultIconCommand, value))
				{
					return;
				}
				OnPropertyChanging ("BrowseDefaultIconCommand");
				_browseDefaultIconCommand = value;
				OnPropertyChanged ("BrowseDefaultIconCommand");
			}
		}

		public DelegateCommand BrowseHoverIconCommand
		{
			get { return _browseHoverIconCommand; }
			private set
			{
				if (Equals (_browseHoverIconCommand, value))
				{
					return;
				}
				OnPropertyChanging ("BrowseHoverIconCommand");
				_browseHoverIconCommand = value;
				OnPropertyChanged ("BrowseHoverIconCommand");
			}
		}

		public BitmapImage DefaultIcon
		{
			get { return _defaultIcon; }
			private set
			{
				if (Equals (_defaultIcon, value))
				{
					return;
				}
				OnPropertyChanging ("DefaultIcon");
				_defaultIcon = value;
				OnPropertyChanged ("DefaultIcon");
				// CanExecuteOkCommand depends on both icons, so every change to an icon asks the
				// OK command to re-evaluate.
				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}

		public BitmapImage HoverIcon
		{
			get { return _hoverIcon; }
			private set
			{
				if (Equals (_hoverIcon, value))
				{
					return;
				}
				OnPropertyChanging ("HoverIcon");
				_hoverIcon = value;
				OnPropertyChanged ("HoverIcon");
				OkButtonCommand.RaiseCanExecuteChanged ();
			}
		}

		public IOptionsEditorViewModel OptionsEditorViewModel
		{
			get { return _optionsEditorViewModel; }
			set
			{
				if (Equals (_optionsEditorViewModel, value))
				{
					return;
				}
				OnPropertyChanging ("OptionsEditorViewModel");
				_optionsEditorViewModel = value;
				OnPropertyChanged ("OptionsEditorViewModel");
				// The new value is dereferenced at once, so it must not be null. An icon that is
				// null on the options side leaves the matching local icon as it was.
				if (OptionsEditorViewModel.DefaultIcon != null)
				{
					// Cloning gives the editor its own BitmapImage instance rather than the one
					// held by the options view model.
					DefaultIcon = OptionsEditorViewModel.DefaultIcon.Clone ();
				}
				if (OptionsEditorViewModel.HoverIcon != null)
				{
					HoverIcon = OptionsEditorViewModel.HoverIcon.Clone ();
				}
			}
		}

		public IconEditorViewModel (IIconEditorView view) : base (view)
		{
		}

		protected override bool CanExecuteOkCommand ()
		{
			return DefaultIcon != null && HoverIcon != null;
		}

		protected override void PerformCommitChanges ()
		{
			// The edited images are handed over only here, on commit.
			OptionsEditorViewModel.DefaultIcon = DefaultIcon;
			OptionsEditorViewModel.HoverIcon = HoverIcon;
		}

		protected override void ConfigureCommands ()
		{
			base.ConfigureCommands ();
			BrowseDefaultIconCommand = new DelegateCommand (BrowseDefaultIcon);
			BrowseHoverIconCommand = new DelegateCommand (BrowseHoverIcon);
		}

		private BitmapImage BrowseIcon ()
		{
			// Only .jpg, .jpeg, .png and .gif files are offered in the dialog.
			var dialog = new OpenFileDialog
			{
				Filter = @"Image Files|*.jpg;*.jpeg;*.png;*.gif"
			};
		
			// ShowDialog returns a nullable bool, and comparing with true treats both cancel and
			// null as no selection.
			if (dialog.ShowDialog () == true)
			{
				var fileName = dialog.FileName;				
				if (FileSystemAccessService.Current.FileExists (fileName))
				{
					// The image is built through BitmapUtil.CreateThumbnail with the value 100,
					// rather than loading the file directly.
					return BitmapUtil.CreateThumbnail (fileName, 100);
				}
			}

			// Null means the dialog was cancelled or the chosen file was not found.
			return null;
		}

		private void BrowseDefaultIcon ()
		{
			var icon = BrowseIcon ();
			// A null result keeps the current icon, so cancelling the dialog never clears an icon
			// that was already chosen.
			if (icon != null)
			{
				DefaultIcon = icon;
			}
		}

		private void BrowseHoverIcon ()
		{
			var icon = BrowseIcon ();
			if (icon != null)
			{
				HoverIcon = icon;
			}
		}
	}
}
