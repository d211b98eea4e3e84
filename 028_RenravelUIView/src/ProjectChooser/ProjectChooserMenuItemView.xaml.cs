namespace Renravel.UI.View.ProjectChooser
{
	using MiriRa.Project;
	using JetBrains.Annotations;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;

	/// <summary>
	///     Interaction logic for the project chooser menu item
	/// </summary>
	/// <seealso cref="IProjectChooserMenuItemView" />
	public partial class ProjectChooserMenuItemView : IProjectChooserMenuItemView
	{
		/// <summary>
		/// The active image property
		/// </summary>
		public static readonly DependencyProperty ActiveImageProperty =
			DependencyProperty.Register(
				nameof(ActiveImage),
				typeof(BitmapImage),
				typeof(ProjectChooserMenuItemView),
				new FrameworkPropertyMetadata(default(BitmapImage), (o, s) =>
				{
					// The callback only writes the value back into the same property, so it adds
					// no behaviour; a null new value fails the pattern and is left as set.
					if (s.Property == ActiveImageProperty && s.NewValue is BitmapImage image)
					{
						((ProjectChooserMenuItemView)o).ActiveImage = image;
					}
				}));

		/// <summary>
		/// The command parameter property
		/// </summary>
		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register(
				nameof(CommandParameter),
				typeof(IProjectDefinition),
				typeof(ProjectChooserMenuItemView),
				new FrameworkPropertyMetadata((o, s) =>
				{
					// This metadata gives no default, so until a project is bound the parameter
					// reads null despite the NotNull annotation.
					if (s.Property == CommandParameterProperty && s.NewValue is IProjectDefinition project)
					{
						((ProjectChooserMenuItemView)o).CommandParameter = project;
					}
				}));

		/// <summary>
		/// The command property
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(
				nameof(Command),
				typeof(ICommand),
				typeof(ProjectChooserMenuItemView),
				new FrameworkPropertyMetadata(default(ICommand), (o, s) =>
				{
					// A null command is skipped here, and the click handler below also tolerates
					// null, so an unbound item does nothing when clicked.
					if (s.Property == CommandProperty && s.NewValue is ICommand command)
					{
						((ProjectChooserMenuItemView)o).Command = command;
					}
				}));

		/// <summary>
		/// The default image property
		/// </summary>
		public static readonly DependencyProperty DefaultImageProperty =
			DependencyProperty.Register(
				nameof(DefaultImage),
				typeof(BitmapImage),
				typeof(ProjectChooserMenuItemView),
				new FrameworkPropertyMetadata(default(BitmapImage), (o, s) =>
				{
					if (s.Property == DefaultImageProperty && s.NewValue is BitmapImage image)
					{
						((ProjectChooserMenuItemView)o).DefaultImage = image;
					}
				}));

		/// <summary>
		/// The title property
		/// </summary>
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(
				nameof(Title),
				typeof(string),
				typeof(ProjectChooserMenuItemView),
				new FrameworkPropertyMetadata(default(string), (o, s) =>
				{
					if (s.Property == TitleProperty && s.NewValue is string title)
					{
						((ProjectChooserMenuItemView)o).Title = title;
					}
				}));

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public IProjectChooserMenuItemViewModel ViewModel
		{
			// The hard cast throws InvalidCastException if the DataContext is anything other than
			// an IProjectChooserMenuItemViewModel, including an inherited one.
			get => (IProjectChooserMenuItemViewModel)DataContext;
			set => DataContext = value;
		}

		/// <summary>
		/// Gets or sets the active image.
		/// </summary>
		/// <value>
		/// The active image.
		/// </value>
		public BitmapImage ActiveImage
		{
			get => (BitmapImage)GetValue(ActiveImageProperty);
			set => SetValue(ActiveImageProperty, value);
		}

		/// <summary>
		/// Gets or sets the default image.
		/// </summary>
		/// <value>
		/// The default image.
		/// </value>
		public BitmapImage DefaultImage
		{
			get => (BitmapImage)GetValue(DefaultImageProperty);
			set => SetValue(DefaultImageProperty, value);
		}

		/// <summary>
		/// Gets or sets the command.
		/// </summary>
		/// <value>
		/// The command.
		/// </value>
		[NotNull]
		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the command parameter.
		/// </summary>
		/// <value>
		/// The command parameter.
		/// </value>
		[NotNull]
		public IProjectDefinition CommandParameter
		{
			get => (IProjectDefinition)GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectChooserMenuItemView" /> class.
		/// </summary>
		public ProjectChooserMenuItemView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Wired to MouseLeftButtonUp in the XAML despite its name, so the command runs on release,
		/// not on press.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The command's CanExecute is not consulted; Execute runs whenever a command is bound.
			Command?.Execute(CommandParameter);
		}
	}
}
