/*
 * Declares attached properties that describe a button shown inside a text box: its alignment,
 * command and parameter, content and content template, font, control template, visibility and
 * width. The class only stores and returns values. None of the registrations has a change
 * callback, so setting a value does nothing by itself until an element reads the property, for
 * example through a template binding. The static accessor pairs wrap GetValue and SetValue on the
 * target.
 */
using EvneVex.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvneVex.UI.Behaviors
{
    public static class TextBoxButton
    {
        /// <summary>
        /// Defaults to Right, so buttons sit on the right unless a target overrides it;
        /// ButtonsAlignment comes from EvneVex.UI.Controls.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty =
            DependencyProperty.RegisterAttached("Alignment", typeof(ButtonsAlignment),
                typeof(TextBoxButton), new FrameworkPropertyMetadata(ButtonsAlignment.Right));

        public static ButtonsAlignment GetAlignment(DependencyObject target) =>
            (ButtonsAlignment)target.GetValue(AlignmentProperty);

        public static void SetAlignment(DependencyObject target, ButtonsAlignment value) =>
            target.SetValue(AlignmentProperty, value);

        /// <summary>
        /// Registered with no default metadata, so the command is null until set; nothing in this
        /// class invokes it or checks CanExecute.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(TextBoxButton));

        public static ICommand GetCommand(DependencyObject target) =>
            (ICommand)target.GetValue(CommandProperty);

        public static void SetButtonCommand(DependencyObject target, ICommand value) =>
            target.SetValue(CommandProperty, value);

        /// <summary>
        /// Typed as object, so any value is accepted and stored as given.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(TextBoxButton));

        public static object GetCommandParameter(DependencyObject target) =>
            target.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(DependencyObject target, object value) =>
            target.SetValue(CommandParameterProperty, value);

        /// <summary>
        /// Content accepts any object; ContentTemplate below stores a DataTemplate next to it, and
        /// no link between the two is enforced here.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(object), typeof(TextBoxButton));

        public static object GetContent(DependencyObject target) =>
            target.GetValue(ContentProperty);

        public static void SetContent(DependencyObject target, object value) =>
            target.SetValue(ContentProperty, value);

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.RegisterAttached("ContentTemplate", typeof(DataTemplate), typeof(TextBoxButton));

        public static DataTemplate GetContentTemplate(DependencyObject target) =>
            (DataTemplate)target.GetValue(ContentTemplateProperty);

        public static void SetContentTemplate(DependencyObject target, DataTemplate value) =>
            target.SetValue(ContentTemplateProperty, value);

        /// <summary>
        /// The default is built once, when the metadata is created, by converting the family name
        /// Marlett through FontFamilyConverter; every target without its own value shares that one
        /// FontFamily instance.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.RegisterAttached("FontFamily", typeof(FontFamily), typeof(TextBoxButton),
                new FrameworkPropertyMetadata(new FontFamilyConverter().ConvertFromString("Marlett")));

        public static FontFamily GetFontFamily(DependencyObject target) =>
            (FontFamily)target.GetValue(FontFamilyProperty);

        public static void SetFontFamily(DependencyObject target, FontFamily value) =>
            target.SetValue(FontFamilyProperty, value);

        /// <summary>
        /// SystemFonts.MessageFontSize is read once, when the metadata is created, so a later
        /// change to the system message font does not change this default.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.RegisterAttached("FontSize", typeof(double), typeof(TextBoxButton),
                new FrameworkPropertyMetadata(SystemFonts.MessageFontSize));

        public static double GetFontSize(DependencyObject target) =>
            (double)target.GetValue(FontSizeProperty);

        public static void SetFontSize(DependencyObject target, double value) =>
            target.SetValue(FontSizeProperty, value);

        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.RegisterAttached("Template", typeof(ControlTemplate), typeof(TextBoxButton));

        public static ControlTemplate GetTemplate(DependencyObject target) =>
            (ControlTemplate)target.GetValue(TemplateProperty);

        public static void SetTemplate(DependencyObject target, ControlTemplate value) =>
            target.SetValue(TemplateProperty, value);

        /// <summary>
        /// Defaults to Collapsed, so the button is hidden and takes no layout space until a target
        /// sets it to Visible.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.RegisterAttached("Visibility", typeof(Visibility),
                typeof(TextBoxButton), new FrameworkPropertyMetadata(Visibility.Collapsed));

        public static Visibility GetVisibility(DependencyObject target) =>
            (Visibility)target.GetValue(VisibilityProperty);

        public static void SetVisibility(DependencyObject target, Visibility value) =>
            target.SetValue(VisibilityProperty, value);

        /// <summary>
        /// The default width is 22 device-independent units. Inherits makes a value set on a
        /// container flow down to descendants that have no value of their own; for example, setting
        /// 30 on a panel gives 30 to every element beneath it.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(double),
                typeof(TextBoxButton), new FrameworkPropertyMetadata((double)22, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetWidth(DependencyObject target) =>
            (double)target.GetValue(WidthProperty);

        public static void SetWidth(DependencyObject target, double value) =>
            target.SetValue(WidthProperty, value);

    }

}
