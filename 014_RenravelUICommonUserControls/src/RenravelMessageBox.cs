/*
 * Defines a message-box surface as a ContentControl. Its message, description, detail lines,
 * margins, button captions and three commands (confirm, cancel and discard) are exposed as
 * dependency properties. The class only stores these values for a style or template to bind to.
 * The host assigns the commands that decide what each choice does.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
    /// <summary>
    /// No static constructor overrides DefaultStyleKey here, so the theme style looked up for this
    /// control is ContentControl's. Its appearance depends on a style or template being applied to
    /// it.
    /// </summary>
    public class RenravelMessageBox : ContentControl
    {
        /// <summary>
        /// Thickness is a struct, so the Thickness() default (zero on every side) is copied on each
        /// read, and changing one box's margin never affects another.
        /// </summary>
        public static readonly DependencyProperty ButtonMarginProperty = DependencyProperty.Register("ButtonMargin", typeof(Thickness), typeof(RenravelMessageBox), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(String), typeof(RenravelMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// The three command properties are typed as Prism's non-generic DelegateCommand, so only
        /// that class or null can be stored. Any other ICommand type fails the type check in
        /// SetValue or in a binding. Each defaults to null, leaving the matching button with no
        /// command.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(DelegateCommand), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ConfirmButtonTextProperty = DependencyProperty.Register("ConfirmButtonText", typeof(String), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ConfirmCommandProperty = DependencyProperty.Register("ConfirmCommand", typeof(DelegateCommand), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(String), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty DetailContentTemplateProperty = DependencyProperty.Register("DetailContentTemplate", typeof(DataTemplate), typeof(RenravelMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// Details defaults to null rather than an empty collection, so callers must assign a
        /// collection before adding lines. A non-null default here would be a single collection
        /// shared by every instance.
        /// </summary>
        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(ObservableCollection<String>), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty DiscardButtonTextProperty = DependencyProperty.Register("DiscardButtonText", typeof(String), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty DiscardCommandProperty = DependencyProperty.Register("DiscardCommand", typeof(DelegateCommand), typeof(RenravelMessageBox), new PropertyMetadata(null));

        /// <summary>
        /// The footer and detail templates are DataTemplates, not elements, so one template can be
        /// shared by many boxes.
        /// </summary>
        public static readonly DependencyProperty FooterTemplateProperty = DependencyProperty.Register("FooterTemplate", typeof(DataTemplate), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IconMarginProperty = DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(RenravelMessageBox), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty MessageMarginProperty = DependencyProperty.Register("MessageMargin", typeof(Thickness), typeof(RenravelMessageBox), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(String), typeof(RenravelMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(Boolean), typeof(RenravelMessageBox), new PropertyMetadata(false));

        /// <summary>
        /// XAML bindings and styles go to the dependency properties directly, bypassing these
        /// wrappers, so logic added to a setter would not run for them.
        /// </summary>
        public DelegateCommand ConfirmCommand
        {
            get { return (DelegateCommand)GetValue(ConfirmCommandProperty); }
            set { SetValue(ConfirmCommandProperty, value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return (DelegateCommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public DelegateCommand DiscardCommand
        {
            get { return (DelegateCommand)GetValue(DiscardCommandProperty); }
            set { SetValue(DiscardCommandProperty, value); }
        }

        public Thickness MessageMargin
        {
            get { return (Thickness)GetValue(MessageMarginProperty); }
            set { SetValue(MessageMarginProperty, value); }
        }

        public Thickness ButtonMargin
        {
            get { return (Thickness)GetValue(ButtonMarginProperty); }
            set { SetValue(ButtonMarginProperty, value); }
        }

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }

        public String Message
        {
            get { return (String)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public String Description
        {
            get { return (String)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public DataTemplate FooterTemplate
        {
            get { return (DataTemplate)GetValue(FooterTemplateProperty); }
            set { SetValue(FooterTemplateProperty, value); }
        }

        public DataTemplate DetailContentTemplate
        {
            get { return (DataTemplate)GetValue(DetailContentTemplateProperty); }
            set { SetValue(DetailContentTemplateProperty, value); }
        }

        public String CancelButtonText
        {
            get { return (String)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        public String ConfirmButtonText
        {
            get { return (String)GetValue(ConfirmButtonTextProperty); }
            set { SetValue(ConfirmButtonTextProperty, value); }
        }

        public String DiscardButtonText
        {
            get { return (String)GetValue(DiscardButtonTextProperty); }
            set { SetValue(DiscardButtonTextProperty, value); }
        }

        /// <summary>
        /// Assigning a new collection notifies bindings through the property system. Adding to the
        /// same collection notifies only through ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<String> Details
        {
            get { return (ObservableCollection<String>)GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }

        public Boolean IsError
        {
            get { return (Boolean)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }
    }
}
