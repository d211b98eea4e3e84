/*
 * A headered content control that holds the settings for five action buttons (insert, delete,
 * edit, up, down), plus where the button bar sits and how its buttons are styled. Every setting is
 * a dependency property with a plain CLR wrapper, so its value can come from XAML, a style or a
 * binding and reach the control's template. Each button gets the same four properties: a tooltip
 * string, content, a content template and a command. Apart from ButtonLocation, none of them has a
 * default, so each reads null until set. The class has no logic of its own, and its look comes
 * entirely from its default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvneVex.UI.Controls
{
	public class ButtonPanel : HeaderedContentControl
	{
		/// <summary>
		/// Points DefaultStyleKey at this type, so WPF looks up a style keyed by ButtonPanel in the
		/// theme resources. Without this, the control would render with the plain
		/// HeaderedContentControl style.
		/// </summary>
		static ButtonPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonPanel), new FrameworkPropertyMetadata(typeof(ButtonPanel)));
		}

		/// <summary>
		/// Falls back to TopRightVertical when no local value, style setter or binding supplies a
		/// location.
		/// </summary>
		public static readonly DependencyProperty ButtonLocationProperty = DependencyProperty.Register(nameof(ButtonLocation), typeof(ButtonBarLocation), typeof(ButtonPanel), new FrameworkPropertyMetadata(ButtonBarLocation.TopRightVertical));

		public ButtonBarLocation ButtonLocation {
			get => (ButtonBarLocation)GetValue(ButtonLocationProperty);
			set => SetValue(ButtonLocationProperty, value);
		}

		/// <summary>
		/// Registered without metadata, so it reads null until a style is assigned.
		/// </summary>
		public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register(nameof(ButtonStyle), typeof(Style), typeof(ButtonPanel));

		public Style ButtonStyle {
			get => (Style)GetValue(ButtonStyleProperty);
			set => SetValue(ButtonStyleProperty, value);
		}

		/// <summary>
		/// Starts the insert button group of tooltip, content, template and command. The Delete,
		/// Edit, Up and Down groups below repeat the same four-property pattern, so a new button
		/// needs all four registered under matching names.
		/// </summary>
		public static readonly DependencyProperty InsertButtonToolTipProperty = DependencyProperty.Register(nameof(InsertButtonToolTip), typeof(string), typeof(ButtonPanel));

		public string InsertButtonToolTip {
			get => (string)GetValue(InsertButtonToolTipProperty);
			set => SetValue(InsertButtonToolTipProperty, value);
		}

		/// <summary>
		/// Typed as object, so text, an image or a whole element can be supplied as the button's
		/// content.
		/// </summary>
		public static readonly DependencyProperty InsertButtonContentProperty = DependencyProperty.Register(nameof(InsertButtonContent), typeof(object), typeof(ButtonPanel));

		public object InsertButtonContent {
			get => GetValue(InsertButtonContentProperty);
			set => SetValue(InsertButtonContentProperty, value);
		}

		/// <summary>
		/// Registered as DataTemplate, so although the wrapper takes object, SetValue rejects any
		/// value that is not a DataTemplate or null.
		/// </summary>
		public static readonly DependencyProperty InsertButtonContentTemplateProperty = DependencyProperty.Register(nameof(InsertButtonContentTemplate), typeof(DataTemplate), typeof(ButtonPanel));

		public object InsertButtonContentTemplate {
			get => GetValue(InsertButtonContentTemplateProperty);
			set => SetValue(InsertButtonContentTemplateProperty, value);
		}

		/// <summary>
		/// Holds the ICommand for the insert action, which this class never executes itself and
		/// leaves to whatever in the template binds to it.
		/// </summary>
		public static readonly DependencyProperty InsertCommandProperty = DependencyProperty.Register(nameof(InsertCommand), typeof(ICommand), typeof(ButtonPanel));

		public ICommand InsertCommand {
			get => (ICommand)GetValue(InsertCommandProperty);
			set => SetValue(InsertCommandProperty, value);
		}

		/// <summary>
		/// Delete button group, shaped exactly like the insert group above.
		/// </summary>
		public static readonly DependencyProperty DeleteButtonToolTipProperty = DependencyProperty.Register(nameof(DeleteButtonToolTip), typeof(string), typeof(ButtonPanel));

		public string DeleteButtonToolTip {
			get => (string)GetValue(DeleteButtonToolTipProperty);
			set => SetValue(DeleteButtonToolTipProperty, value);
		}

		public static readonly DependencyProperty DeleteButtonContentProperty = DependencyProperty.Register(nameof(DeleteButtonContent), typeof(object), typeof(ButtonPanel));

		public object DeleteButtonContent {
			get => GetValue(DeleteButtonContentProperty);
			set => SetValue(DeleteButtonContentProperty, value);
		}

		public static readonly DependencyProperty DeleteButtonContentTemplateProperty = DependencyProperty.Register(nameof(DeleteButtonContentTemplate), typeof(DataTemplate), typeof(ButtonPanel));

		public object DeleteButtonContentTemplate {
			get => GetValue(DeleteButtonContentTemplateProperty);
			set => SetValue(DeleteButtonContentTemplateProperty, value);
		}

		public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(ButtonPanel));

		public ICommand DeleteCommand {
			get => (ICommand)GetValue(DeleteCommandProperty);
			set => SetValue(DeleteCommandProperty, value);
		}

		/// <summary>
		/// Edit button group, following the same four-property pattern.
		/// </summary>
		public static readonly DependencyProperty EditButtonToolTipProperty = DependencyProperty.Register(nameof(EditButtonToolTip), typeof(string), typeof(ButtonPanel));

		public string EditButtonToolTip {
			get => (string)GetValue(EditButtonToolTipProperty);
			set => SetValue(EditButtonToolTipProperty, value);
		}

		public static readonly DependencyProperty EditButtonContentProperty = DependencyProperty.Register(nameof(EditButtonContent), typeof(object), typeof(ButtonPanel));

		public object EditButtonContent {
			get => GetValue(EditButtonContentProperty);
			set => SetValue(EditButtonContentProperty, value);
		}

		public static readonly DependencyProperty EditButtonContentTemplateProperty = DependencyProperty.Register(nameof(EditButtonContentTemplate), typeof(DataTemplate), typeof(ButtonPanel));

		public object EditButtonContentTemplate {
			get => GetValue(EditButtonContentTemplateProperty);
			set => SetValue(EditButtonContentTemplateProperty, value);
		}

		public static readonly DependencyProperty EditCommandProperty = DependencyProperty.Register(nameof(EditCommand), typeof(ICommand), typeof(ButtonPanel));

		public ICommand EditCommand {
			get => (ICommand)GetValue(EditCommandProperty);
			set => SetValue(EditCommandProperty, value);
		}

		/// <summary>
		/// Up button group; together with the Down group below, these complete the five buttons.
		/// </summary>
		public static readonly DependencyProperty UpButtonToolTipProperty = DependencyProperty.Register(nameof(UpButtonToolTip), typeof(string), typeof(ButtonPanel));

		public string UpButtonToolTip {
			get => (string)GetValue(UpButtonToolTipProperty);
			set => SetValue(UpButtonToolTipProperty, value);
		}

		public static readonly DependencyProperty UpButtonContentProperty = DependencyProperty.Register(nameof(UpButtonContent), typeof(object), typeof(ButtonPanel));

		public object UpButtonContent {
			get => GetValue(UpButtonContentProperty);
			set => SetValue(UpButtonContentProperty, value);
		}

		public static readonly DependencyProperty UpButtonContentTemplateProperty = DependencyProperty.Register(nameof(UpButtonContentTemplate), typeof(DataTemplate), typeof(ButtonPanel));

		public object UpButtonContentTemplate {
			get => GetValue(UpButtonContentTemplateProperty);
			set => SetValue(UpButtonContentTemplateProperty, value);
		}

		public static readonly DependencyProperty UpCommandProperty = DependencyProperty.Register(nameof(UpCommand), typeof(ICommand), typeof(ButtonPanel));

		public ICommand UpCommand {
			get => (ICommand)GetValue(UpCommandProperty);
			set => SetValue(UpCommandProperty, value);
		}

		public static readonly DependencyProperty DownButtonToolTipProperty = DependencyProperty.Register(nameof(DownButtonToolTip), typeof(string), typeof(ButtonPanel));

		public string DownButtonToolTip {
			get => (string)GetValue(DownButtonToolTipProperty);
			set => SetValue(DownButtonToolTipProperty, value);
		}

		public static readonly DependencyProperty DownButtonContentProperty = DependencyProperty.Register(nameof(DownButtonContent), typeof(object), typeof(ButtonPanel));

		public object DownButtonContent {
			get => GetValue(DownButtonContentProperty);
			set => SetValue(DownButtonContentProperty, value);
		}

		public static readonly DependencyProperty DownButtonContentTemplateProperty = DependencyProperty.Register(nameof(DownButtonContentTemplate), typeof(DataTemplate), typeof(ButtonPanel));

		public object DownButtonContentTemplate {
			get => GetValue(DownButtonContentTemplateProperty);
			set => SetValue(DownButtonContentTemplateProperty, value);
		}

		public static readonly DependencyProperty DownCommandProperty = DependencyProperty.Register(nameof(DownCommand), typeof(ICommand), typeof(ButtonPanel));

		public ICommand DownCommand {
			get => (ICommand)GetValue(DownCommandProperty);
			set => SetValue(DownCommandProperty, value);
		}
	}
}
