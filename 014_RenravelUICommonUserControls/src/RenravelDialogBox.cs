namespace Renravel.UI.Common.UserControls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using Renravel.Common.Configuration;
using MiriRa.Configuration;

using Prism.Commands;

/// <summary>
/// A dialog box control based on the <see cref="ContentControl"/> in the UI controls
/// library of the System.Windows namespace.
/// </summary>
public class RenravelDialogBox : ContentControl
{
    /// <summary>
    /// Duration in milliseconds of both the backdrop blur and the dialog fade-in.
    /// </summary>
    private static readonly int AnimationTime = 300;
    /// <summary>
    /// Final blur radius applied to the main window's root grid behind the dialog.
    /// </summary>
    private static readonly int BlurRadius = 10;

    #region Public Dependency Properties

    /// <summary>
    /// Identifies the <see cref="IsExpanded" /> read-only dependency property.
    /// </summary>
    public static DependencyProperty IsExpandedProperty
        => IsExpandedPropertyKey.DependencyProperty;

    /// <summary>
    /// Gets or sets the command that maximizes or restores the <see cref="RenravelDialogBox"/>.
    /// </summary>
    public ICommand ResizeButtonCommand { get; set; }

    /// <summary>
    /// Identifies the <see cref="CloseButtonCommand" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty CloseButtonCommandProperty =
        DependencyProperty.Register(
            "CloseButtonCommand",
            typeof(DelegateCommand),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="AddButtonCommand" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty AddButtonCommandProperty =
        DependencyProperty.Register(
            "AddButtonCommand",
            typeof(DelegateCommand),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="CancelButtonCommand" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty CancelButtonCommandProperty =
        DependencyProperty.Register(
            "CancelButtonCommand",
            typeof(DelegateCommand),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="OkButtonCommand" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty OkButtonCommandProperty =
        DependencyProperty.Register(
            "OkButtonCommand",
            typeof(DelegateCommand),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ImageSource" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(
            "ImageSource",
            typeof(ImageSource),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="AddButtonText" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty AddButtonTextProperty =
        DependencyProperty.Register(
            "AddButtonText",
            typeof(string),
            typeof(RenravelDialogBox),
            new PropertyMetadata("Add"));

    /// <summary>
    /// Identifies the <see cref="ShowResizeButton" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowResizeButtonProperty =
        DependencyProperty.Register(
            "ShowResizeButton",
            typeof(bool),
            typeof(RenravelDialogBox),
            new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsExpanded" /> read-only dependency property.
    /// </summary>
    public static readonly DependencyPropertyKey IsExpandedPropertyKey =
        DependencyProperty.RegisterReadOnly(
            "IsExpanded",
            typeof(bool),
            typeof(RenravelDialogBox),
            new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="FooterTemplate" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty FooterTemplateProperty =
        DependencyProperty.Register(
            "FooterTemplate",
            typeof(DataTemplate),
            typeof(RenravelDialogBox),
            new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="OkButtonText" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty OkButtonTextProperty =
        DependencyProperty.Register(
            "OkButtonText",
            typeof(string),
            typeof(RenravelDialogBox),
            new PropertyMetadata("OK"));

    /// <summary>
    /// Identifies the <see cref="DialogTitle" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty DialogTitleProperty =
        DependencyProperty.Register(
            "DialogTitle",
            typeof(string),
            typeof(RenravelDialogBox),
            null);

    /// <summary>
    /// Identifies the <see cref="ShowCancelButton" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowCancelButtonProperty =
        DependencyProperty.Register(
            "ShowCancelButton",
            typeof(bool),
            typeof(RenravelDialogBox),
            new PropertyMetadata(true));

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the <see cref="DelegateCommand"/>  that is called when the close button is clicked.
    /// </summary>
    public DelegateCommand CloseButtonCommand
    {
        get => (DelegateCommand)GetValue(CloseButtonCommandProperty);

        set => SetValue(CloseButtonCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="DelegateCommand"/>  that is called when the add button is clicked.
    /// </summary>
    public DelegateCommand AddButtonCommand
    {
        get => (DelegateCommand)GetValue(AddButtonCommandProperty);

        set => SetValue(AddButtonCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="DelegateCommand"/>  that is called when the cancel button is clicked.
    /// </summary>
    public DelegateCommand CancelButtonCommand
    {
        get => (DelegateCommand)GetValue(CancelButtonCommandProperty);

        set => SetValue(CancelButtonCommandProperty, value);

    }

    /// <summary>
    /// Gets or sets the <see cref="DelegateCommand"/>  that is called when the ok button is clicked.
    /// </summary>
    public DelegateCommand OkButtonCommand
    {
        get => (DelegateCommand)GetValue(OkButtonCommandProperty);

        set => SetValue(OkButtonCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the image source that is displayed in the <see cref="RenravelDialogBox"/>.
    /// </summary>
    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);

        set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    /// Gets or sets the text for the "Add" button.
    /// </summary>
    public string AddButtonText
    {
        get => (string)GetValue(AddButtonTextProperty);

        set => SetValue(AddButtonTextProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the resize button.
    /// </summary>
    public bool ShowResizeButton
    {
        get => (bool)GetValue(ShowResizeButtonProperty);

        set => SetValue(ShowResizeButtonProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="RenravelDialogBox"/> is expanded, which is
    /// true when it matches the window dimensions.
    /// </summary>
    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);

        set => SetValue(IsExpandedPropertyKey, value);
    }

    /// <summary>
    /// Gets or sets the footer template.
    /// </summary>
    public DataTemplate FooterTemplate
    {
        get => (DataTemplate)GetValue(FooterTemplateProperty);

        set => SetValue(FooterTemplateProperty, value);
    }

    /// <summary>
    /// Gets or sets the ok button text.
    /// </summary>
    public string OkButtonText
    {
        get => (string)GetValue(OkButtonTextProperty);

        set => SetValue(OkButtonTextProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="RenravelDialogBox"/> title.
    /// </summary>
    public string DialogTitle
    {
        get => (string)GetValue(DialogTitleProperty);
        
        set => SetValue(DialogTitleProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the cancel button is showing.
    /// </summary>
    public bool ShowCancelButton
    {
        get => (bool)GetValue(ShowCancelButtonProperty);

        set => SetValue(ShowCancelButtonProperty, value);
    }

    #endregion

    #region Private Fields

    private double originalHeight;
    private double originalWidth;

    #endregion

    /// <summary>
    /// Prepares context for construction.
    /// </summary>
    static RenravelDialogBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelDialogBox), new FrameworkPropertyMetadata(typeof(RenravelDialogBox)));
    }

    /// <summary>
    /// Construct the instance of the <see cref="RenravelDialogBox"/>.
    /// </summary>
    public RenravelDialogBox()
    {
        this.IsExpanded = false;

        // The size limits come from the main window's root panel when it is a laid-out Panel;
        // otherwise they are taken again when the dialog loads.
        UpdateSizeLimits();

        // The command is a plain property, not a dependency property, so templates bind to the
        // instance created here; a replacement assigned later raises no change notice.
        this.ResizeButtonCommand = new DelegateCommand(ExecuteResizeButtonCommand, CanExecuteResizeButtonCommand);

        Loaded += RenravelDialogBox_Loaded;
    }

    /// <summary>
    /// Caps the dialog size at the main window's root panel size when that size is known.
    /// </summary>
    private void UpdateSizeLimits()
    {
        if (Application.Current?.MainWindow?.Content is Panel mainPanel
            && mainPanel.ActualWidth > 0 && mainPanel.ActualHeight > 0)
        {
            this.MaxHeight = mainPanel.ActualHeight;
            this.MaxWidth = mainPanel.ActualWidth;
        }
    }

    /// <summary>
    /// Check if <see cref="ResizeButtonCommand"/> can be executed.
    /// </summary>
    /// <returns>True if the button can be clicked, false otherwise.</returns>
    protected virtual bool CanExecuteResizeButtonCommand()
        => true;

    /// <summary>
    /// Resize <see cref="RenravelDialogBox"/> to be maximized or minimized.
    /// </summary>
    protected virtual void ExecuteResizeButtonCommand()
    {
        // The first toggle stores the current size and grows to the captured maximum; the next
        // toggle restores the stored size. The stored size is only valid after an expand, since it
        // is written there.
        if (!this.IsExpanded)
        {
            if (double.IsInfinity(this.MaxWidth) || double.IsInfinity(this.MaxHeight))
            {
                return;
            }

            // Save original dimensions.
            this.originalWidth = this.Width;
            // Width and Height may be NaN when left to auto-size; restoring NaN puts the dialog
            // back to auto-size.
            this.originalHeight = this.Height;

            // Expand to window size.
            this.Width = this.MaxWidth;
            this.Height = this.MaxHeight;

            // IsExpanded has a public setter that writes through the read-only key, so outside
            // code can flip it without resizing and break the pairing with the stored size.
            this.IsExpanded = true;
        }
        else
        {
            // Restore the original dimensions.
            this.Width = this.originalWidth;
            this.Height = this.originalHeight;

            this.IsExpanded = false;
        }
    }

    /// <summary>
    /// Handle the <see cref="FrameworkElement.Loaded"/> event which occurs when the <see cref="RenravelDialogBox"/> is loaded.
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">Event arguments.</param>
    private void RenravelDialogBox_Loaded(object sender, EventArgs e)
    {
        UpdateSizeLimits();

        // Cancel doubles as Close when only Cancel is bound, so the close button runs the same
        // command. This runs before the overlay checks, so it happens even when the backdrop is
        // skipped.
        var cancelBinding = GetBindingExpression(CancelButtonCommandProperty);
        var closeBinding = GetBindingExpression(CloseButtonCommandProperty);

        if (cancelBinding != null && closeBinding == null)
        {
            this.SetBinding(CloseButtonCommandProperty, cancelBinding.ParentBinding);
        }

        // When the overlay setting is on, the blur and fade are skipped entirely and the dialog
        // keeps its styled background.
        if (IsPerformanceOverlayEnabled())
        {
            return;
        }

        // The blur needs a Grid as the main window's root; any other root, or no main window,
        // skips the backdrop.
        if (Application.Current.MainWindow == null
            || Application.Current.MainWindow.Content is not Grid mainWindowGrid)
        {
            return;
        }

        // Get the window representing the dialog.
        var dialog = Window.GetWindow((DependencyObject)sender);

        // Ensure that the element is a modal window.
        if (dialog == null)
        {
            return;
        }

        // Only a plain Window is dressed; derived window types are left as they are, so the
        // backdrop is not applied to them.
        if (dialog.GetType() != typeof(Window))
        {
            return;
        }

        // Create an overlay effect for the modal dialog.
        dialog.Background = (Brush)new BrushConverter().ConvertFromString("#66000000");
        
        // Create blurring effect for the grid.
        mainWindowGrid.Effect = new BlurEffect { Radius = 0.0 };

        // Opacity starts at zero so the fade below runs from transparent. If the animation never
        // starts, the dialog would stay invisible.
        dialog.Opacity = 0.0;

        // Set the animation on the effect.
        mainWindowGrid.Effect.BeginAnimation(
            BlurEffect.RadiusProperty,
            CreateDoubleAnimation(0, BlurRadius));

        // Blur and fade share the same duration, so with AnimationTime 300 and BlurRadius 10 the
        // blur reaches radius 10 as the dialog reaches full opacity, both at 300 ms.
        dialog.BeginAnimation(OpacityProperty, CreateDoubleAnimation(0, 1));
    }

    /// <summary>
    /// Create a <see cref="DoubleAnimation"/> to be used as part of an animation block
    /// is constructed.
    /// </summary>
    /// <param name="from">From value.</param>
    /// <param name="to">To value.</param>
    /// <returns>A <see cref="DoubleAnimation"/> to use in an animation sequence.</returns>
    private DoubleAnimation CreateDoubleAnimation(int from, int to)
        => new DoubleAnimation
        {
            From = from,
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(AnimationTime)),
            AutoReverse = false,
        };

    /// <summary>
    /// Checks if the performance overlay setting is enabled, in which case the animated overlay is skipped.
    /// </summary>
    /// <returns>Returns true if the performance overlay setting is enabled, false otherwise.</returns>
    private bool IsPerformanceOverlayEnabled()
    {
        // Defaults to enabled, so with no settings at all the animated backdrop is skipped.
        bool overlayEnabled = true;

        IUserSettings userSettings = UserSettings.Current;
        // Loaded user settings take priority; application settings are read only when user
        // settings are missing or not loaded yet.
        if (userSettings is not null && userSettings.IsLoaded)
        {
            overlayEnabled = userSettings.GetPerformanceOverlayEnabled();
        }
        else
        {
            ISettings settings = Settings.Current;
            if (settings is not null)
            {
                overlayEnabled = settings.PerformanceOverlayEnabled;
            }
        }

        return overlayEnabled;
    }
}
