using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// Interaction logic for TextToggleButton.xaml
    /// </summary>
    public partial class TextToggleButton
        : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Dependency property for the false option text.
        /// </summary>
        public static readonly DependencyProperty FalseOptionTextProperty = DependencyProperty.Register(
            "FalseOptionText",
            typeof(string),
            typeof(TextToggleButton), null);

        /// <summary>
        /// Dependency property for the IsOptionSelected.
        /// </summary>
        public static readonly DependencyProperty IsOptionSelectedProperty = DependencyProperty.Register(
            "IsOptionSelected",
            typeof(bool),
            typeof(TextToggleButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Dependency property for the prefix text.
        /// </summary>
        public static readonly DependencyProperty PrefixTextProperty = DependencyProperty.Register(
            "PrefixText",
            typeof(string),
            typeof(TextToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the suffix text.
        /// </summary>
        public static readonly DependencyProperty SuffixTextProperty = DependencyProperty.Register(
            "SuffixText",
            typeof(string),
            typeof(TextToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the toggle button style.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty = DependencyProperty.Register(
            "ToggleButtonStyle",
            typeof(Style),
            typeof(TextToggleButton), new UIPropertyMetadata(null));

        /// <summary>
        /// Dependency property for the TrueOptionText.
        /// </summary>
        public static readonly DependencyProperty TrueOptionTextProperty = DependencyProperty.Register(
            "TrueOptionText",
            typeof(string),
            typeof(TextToggleButton), null);

        /// <summary>
        /// Dependency property for the prefix margin.
        /// </summary>
        public static readonly DependencyProperty PrefixMarginProperty = DependencyProperty.Register(
            "PrefixMargin",
            typeof(Thickness),
            typeof(TextToggleButton), null);
        #endregion Dependency Properties

        #region Public properties

        /// <summary>
        /// Gets or sets the prefix text.
        /// </summary>
        public string PrefixText
        {
            // Sits before the switch. When this is null the prefix TextBlock stays in the panel
            // but shows nothing.
            get => (string)GetValue(PrefixTextProperty);
            set => SetValue(PrefixTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the suffix text.
        /// </summary>
        public string SuffixText
        {
            // Shown after the switch, in the same horizontal row.
            get => (string)GetValue(SuffixTextProperty);
            set => SetValue(SuffixTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the true option text.
        /// </summary>
        public string TrueOptionText
        {
            // Shown on the button only while IsOptionSelected is true, through the DataTrigger in
            // the XAML.
            get => (string)GetValue(TrueOptionTextProperty);
            set => SetValue(TrueOptionTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the IsOptionSelected.
        /// </summary>
        public bool IsOptionSelected
        {
            // Bindings and the two-way ToggleButton in the XAML call SetValue directly and skip
            // this wrapper, so any logic added here will not run for bound changes. Binds two-way
            // by default, so a plain binding on this property also writes the user's clicks back
            // to the source.
            get => (bool)GetValue(IsOptionSelectedProperty);
            set => SetValue(IsOptionSelectedProperty, value);
        }

        /// <summary>
        /// Gets or sets the false option text.
        /// </summary>
        public string FalseOptionText
        {
            // Shown on the button while IsOptionSelected is false. When this is null the button
            // shows no text.
            get => (string)GetValue(FalseOptionTextProperty);
            set => SetValue(FalseOptionTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the toggle button style.
        /// </summary>
        public Style ToggleButtonStyle
        {
            // While this is null, the ToggleButton keeps its default style.
            get => (Style)GetValue(ToggleButtonStyleProperty);
            set => SetValue(ToggleButtonStyleProperty, value);
        }

        /// <summary>
        /// Gets or sets the prefix margin.
        /// </summary>
        public Thickness PrefixMargin
        {
            // Registered without metadata, so the default is a zero Thickness and the prefix has
            // no margin unless this is set.
            get => (Thickness)GetValue(PrefixMarginProperty);
            set => SetValue(PrefixMarginProperty, value);
        }
        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TextToggleButton" /> class.
        /// </summary>
        public TextToggleButton()
        {
            // Builds the named elements and their ElementName bindings to this control. The XAML
            // parts do not exist until this runs.
            InitializeComponent();
        }
        #endregion Constructor
    } // End class
} // End namespace 
