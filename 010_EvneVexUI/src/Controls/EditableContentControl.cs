using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a control whose contents can be interactively edited.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="EditableContentControl"/> is designed for use when a <see cref="DataTemplate"/> applied via
    /// <see cref="ContentControl.ContentTemplate"/> provides read-only presentation of the control's <see cref="ContentControl.Content"/>, 
    /// and a second template -provided via <see cref="EditingTemplate"/>- provides a means to edit the <see cref="ContentControl.Content"/>.
    /// If <see cref="EditingTemplate"/> is null, edit mode is not possible. If <see cref="IsEditingEnabled"/> is <see langword="false"/>, 
    /// then <see cref="IsInEditMode"/> cannot be <see langword="true"/>. Using a binding on <see cref="IsInEditMode"/> 
    /// it is possible to dynamically enable/disable edit mode.
    /// </para>
    /// <para>
    /// When edit mode is entered (<see cref="IsInEditMode"/> becomes <see langword="true"/>), the control aggregates the cached 
    /// (i.e., buffered) values of all <see cref="Binding"/>s within its visual tree into a <see cref="BindingGroup"/>. When
    /// edit mode ends, the binding group either updates or cancels the edits (depending on whether edit mode is ending
    /// due to escape vs. enter vs. focus loss) and then discards the cache.
    /// </para>
    /// <para>
    /// If <see cref="IsInEditMode"/> is two-way binding target, it is up to the binding source to prevent the transition
    /// into edit mode using custom code (i.e., <see cref="IsInEditMode"/> cannot be be <see langword="true"/> if <see cref="EditingTemplate"/>
    /// is null or <see cref="IsEditingEnabled"/> is <see langword="false"/>, so the user doesn't have control over it at that point).
    /// </para>
    /// </remarks>
    [TemplatePart(Name = "root", Type = typeof(ContentPresenter))]
	public class EditableContentControl : ContentControl
    {
        /// <summary>
        /// Identifies the <see cref="EditableContentControl.IsInEditMode"/> dependency property.
        /// </summary>
        /// <value>
        /// Identifies the <see cref="EditableContentControl.IsInEditMode"/> dependency property.
        /// </value>
        public static readonly DependencyProperty IsInEditModeProperty;
        /// <summary>
        /// Identifies the <see cref="EditableContentControl.EditingTemplate"/> dependency property.
        /// </summary>
        /// <value>
        /// Identifies the <see cref="EditableContentControl.EditingTemplate"/> dependency property.
        /// </value>
        public static readonly DependencyProperty EditingTemplateProperty;
        /// <summary>
        /// Identifies the <see cref="EditableContentControl.IsEditingEnabled"/> dependency property.
        /// </summary>
        /// <value>
        /// Identifies the <see cref="EditableContentControl.IsEditingEnabled"/> dependency property.
        /// </value>
        public static readonly DependencyProperty IsEditingEnabledProperty;
        /// <summary>
        /// Identifies the <see cref="EditableContentControl.IsEditOnDoubleClickEnabled"/> dependency property.
        /// </summary>
        /// <value>
        /// Identifies the <see cref="EditableContentControl.IsEditOnDoubleClickEnabled"/> dependency property.
        /// </value>
        public static readonly DependencyProperty IsEditOnDoubleClickEnabledProperty;

        /// <summary>
        /// Initializes the <see cref="EditableContentControl"/> class.
        /// </summary>
        static EditableContentControl()
        {
            // IsInEditModeProperty
            {
                // IsInEditMode binds two-way by default so a view model can both drive and observe
                // edit mode; coercion keeps it false whenever IsEditingEnabled is false.
                IsInEditModeProperty = DependencyProperty.Register(
                    nameof(IsInEditMode),
                    typeof(bool),
                    typeof(EditableContentControl),
                    new FrameworkPropertyMetadata(
                        false,
                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        EditableContentControl.OnIsInEditModeChanged,
                        EditableContentControl.CoerceIsInEditMode));
            }

            // EditingTemplateProperty
            {
                EditingTemplateProperty = DependencyProperty.Register(
                    nameof(EditingTemplate),
                    typeof(DataTemplate),
                    typeof(EditableContentControl),
                    new FrameworkPropertyMetadata(
                        EditableContentControl.OnEditingTemplateChanged));
            }

            // IsEditingEnabledProperty
            {
                IsEditingEnabledProperty = DependencyProperty.Register(
                    nameof(IsEditingEnabled),
                    typeof(bool),
                    typeof(EditableContentControl),
                    new FrameworkPropertyMetadata(
                        true,
                        OnIsEditingEnabledChanged));
            }

            // IsEditOnDoubleClickEnabledProperty
            {
                IsEditOnDoubleClickEnabledProperty = DependencyProperty.Register(
                    nameof(IsEditOnDoubleClickEnabled),
                    typeof(bool),
                    typeof(EditableContentControl),
                    new FrameworkPropertyMetadata(
                        true));
            }

            // The default style supplies the template that must contain the ContentPresenter named
            // "root"; without it every edit attempt stays pending and commits find no binding
            // group.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EditableContentControl),
                new FrameworkPropertyMetadata(typeof(EditableContentControl)));

            // The host itself never takes focus, so keyboard focus lands inside the presented
            // template and IsKeyboardFocusWithin tracks the editor.
            UIElement.FocusableProperty.OverrideMetadata(
                typeof(EditableContentControl),
                new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditableContentControl"/> class.
        /// </summary>
        public EditableContentControl()
		    : base()
		{
            // Loaded and DataContextChanged both re-read the view model, because the data context
            // can arrive before or after the control joins the tree.
            Loaded
                += (sender, e) =>
                {
                    this.AttemptToInitializeViewModel();
                };

            DataContextChanged
               += (sender, e) =>
               {
                   this.AttemptToInitializeViewModel();
               };
        }

        /// <summary>
        /// Gets or sets a value indicating whether the currently presented content is "in edit mode".
        /// </summary>
        /// <value>
        /// <see langword="true"/> when the control currently displays its <see cref="EditingTemplate"/>; otherwise <see langword="false"/>.
        /// The default value is <see langword="false"/>.
        /// </value>
        public bool IsInEditMode
        {
            get
            {
                return (bool)this.GetValue(IsInEditModeProperty);
            }

            set
            {
                this.SetValue(IsInEditModeProperty, value);
            }
        }

        private static void OnIsInEditModeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((EditableContentControl)(object)target).OnIsInEditModeChanged(e);
        }

        /// <summary>
        /// Returning UnsetValue when editing is disabled makes the property fall back to its
        /// previous effective value, so a request to enter edit mode is silently dropped rather
        /// than raising.
        /// </summary>
        private static object CoerceIsInEditMode(DependencyObject target, object baseValue)
        {
            var editableHost = (EditableContentControl)target;

            // Trigger an update of 'IsEditingEnabled' if something is bound to it. This is necessary because
            // changes to navigation/selection state that affect editability do not automatically trigger anything to respond 
            // to the state change, so none of the bindings that might get coerced would have been re-evaluated 
            // not re-evaluated otherwise.
            var bindingExpression = BindingOperations.GetBindingExpression(target, EditableContentControl.IsEditingEnabledProperty);
            // Refreshing the IsEditingEnabled binding first means the check below sees the current
            // editability, not a value cached before selection or navigation changed.
            bindingExpression?.UpdateTarget();

            if (editableHost.IsEditingEnabled == false)
            {
                return DependencyProperty.UnsetValue;
            }

            return baseValue;
        }
		
        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> used to display the editing UI.
        /// </summary>
        /// <value>
        /// The <see cref="DataTemplate"/> used to display the editing UI. The default value is <see langword="null"/>.
        /// </value>
        public DataTemplate EditingTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(EditableContentControl.EditingTemplateProperty);
            }

            set
            {
                this.SetValue(EditableContentControl.EditingTemplateProperty, value);
            }
        }

        private static void OnEditingTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((EditableContentControl)(object)target).OnEditingTemplateChanged(e);
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="IsInEditMode"/> is allowed to become <see langword="true"/>.
        /// </summary>
        /// <value>
        /// <para>
        /// <see langword="true"/> to allow <see cref="IsInEditMode"/> to become <see langword="true"/>; 
        /// otherwise, <see langword="false"/>. The default value is <see langword="true"/>.
        /// </para>
        /// <para>
        /// If <see cref="IsEditingEnabled"/> is set to <see langword="false"/>, then <see cref="IsInEditMode"/> cannot become <see langword="true"/>.
        /// </para>
        /// </value>
        public bool IsEditingEnabled
        {
            get
            {
                return (bool)this.GetValue(EditableContentControl.IsEditingEnabledProperty);
            }

            set
            {
                this.SetValue(EditableContentControl.IsEditingEnabledProperty, value);
            }
        }

        /// <summary>
        /// Left empty: coercion of IsInEditMode reads IsEditingEnabled on demand, so nothing needs
        /// to react when it changes.
        /// </summary>
        private static void OnIsEditingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="IsInEditMode"/> will automatically become <see langword="true"/> 
        /// when the mouse is double-clicked and the control is not already in edit mode.
        /// </summary>
        /// <value>
        /// <para>
        /// <see langword="true"/> to allow <see cref="IsInEditMode"/> to become <see langword="true"/> 
        /// and allow the <see cref="EditingTemplate"/> to appear as simultaneous with the first mouse click
        /// that is part of a double-click; otherwise, <see langword="false"/>. The default value is <see langword="true"/>.
        /// </para>
        /// <para>
        /// If <see cref="IsEditingEnabled"/> is set to <see langword="false"/>, then this property has no effect.
        /// </para>
        /// </value>
        public bool IsEditOnDoubleClickEnabled
        {
            get
            {
                return (bool)this.GetValue(EditableContentControl.IsEditOnDoubleClickEnabledProperty);
            }

            set
            {
                this.SetValue(EditableContentControl.IsEditOnDoubleClickEnabledProperty, value);
            }
        }
		
		/// <summary>
        /// Called before the <see cref="UIElement.PreviewKeyDown"/> occurs
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only Escape and Return are consumed, and only in edit mode and when no inner element
            // already handled the key, so an editor that handles Enter itself keeps it.
            base.OnPreviewKeyDown(e);

            if (this.IsInEditMode == false)
            {
                return;
            }

            if(e.Handled == true)
            {
                return;
            }

            if(e.Key == Key.Escape)
            {
                this.CancelCurrentEdit();
            }
            else if(e.Key == Key.Return)
            {
                this.AttemptToCommitCurrentEdit();
            }
            else
            {
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called before the <see cref="Control.PreviewMouseDoubleClick"/> routed event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (IsEditOnDoubleClickEnabled == false ||
                this.IsInEditMode == true ||
                e.Handled == true)
            {
                return;
            }

            // SetCurrentValue keeps any binding on IsInEditMode alive; the value is re-read
            // afterwards because coercion may have refused the change, in which case the click
            // stays unhandled.
            this.SetCurrentValue(EditableContentControl.IsInEditModeProperty, true);

            if (this.IsInEditMode == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called after keyboard focus changes to an element within the control.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if(this.IsInEditMode == false)
            {
                return;
            }

            if(this.IsKeyboardFocusWithin == true)
            {
                return;
            }

            // While a commit is running the view model suspends validation; a focus change caused
            // by that commit must not start a second, re-entrant commit.
            if(this.ViewModel?.SuspendValidation == true)
            {
                return;
            }

            this.AttemptToCommitCurrentEdit();
        }

        private ContentPresenter GetContentPresenter()
        {
            return this.GetTemplateChild("root") as ContentPresenter;
        }

        private void OnEditingTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (DataTemplate)e.OldValue;
            var newValue = (DataTemplate)e.NewValue;

            // Swapping templates only matters while editing; outside edit mode the read-only
            // ContentTemplate is in use and the editing template is picked up on the next edit.
            if (Object.Equals(oldValue, newValue) || this.IsInEditMode == false)
            {
                return;
            }

            var bindingRoot = this.GetContentPresenter();

            if (bindingRoot == null)
            {
                return;
            }

            // A pending edit was requested before the presenter or template existed, so it now
            // gets the full begin-edit sequence instead of just a template swap.
            if (this.EditPending)       
            {
                this.ApplyEditingTemplateAndBeginEdit(bindingRoot);
            }
            else
            {
                bindingRoot.ContentTemplate = this.EditingTemplate;
            }
        }

        private void OnIsInEditModeChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (bool) e.OldValue;
            var newValue = (bool) e.NewValue;

            if (oldValue == newValue)
            {
                // No meaningful change. 
                return;
            }

            // Leaving edit mode from outside, for example through a binding, cancels rather than
            // commits; EndEdit clears EditInProgress first so its own reset of IsInEditMode does
            // not land here twice.
            if (newValue)
            {
                this.AttemptBeginEdit();
            }
            else if(this.EditInProgress == true)
            {
                this.CancelCurrentEdit();
            }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            // Edit mode may already be true before the template exists; the edit is started here
            // once "root" can be found.
            if (this.IsInEditMode == true)
            {
                this.AttemptBeginEdit();
            }
        }

        private bool EditInProgress
        {
            get;
            set;
        }

        private bool EditPending
        {
            get;
            set;
        }

        private IEditableContentControlViewModel ViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// EditInProgress is set even when the edit has to wait, so a cancel before the template
        /// arrives still resets state; EditPending records that the template has yet to be applied.
        /// </summary>
        private void AttemptBeginEdit()
        {
            var bindingRoot = this.GetContentPresenter();

            this.EditInProgress = true;

            if (bindingRoot == null || this.EditingTemplate == null)
            {
                this.EditPending = true;
                return;
            }

            this.ApplyEditingTemplateAndBeginEdit(bindingRoot);
        }

        private void ApplyEditingTemplateAndBeginEdit(ContentPresenter bindingRoot)
        {
            if (bindingRoot.BindingGroup != null)
            {
                bindingRoot.BindingGroup.BeginEdit();
            }

            bindingRoot.ContentTemplate = this.EditingTemplate;

            // The template is applied at once so the editing elements exist before focus is moved
            // into them; focusing the presenter and then moving to the first child lands on the
            // first editable element.
            bindingRoot.ApplyTemplate();

            bindingRoot.Focus();

            bindingRoot.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

            // Selecting all text lets typing replace the whole existing value.
            if (Keyboard.FocusedElement is TextBox textbox)
            {
                textbox.SelectAll();
            }

            this.EditPending = false;
        }

        private void AttemptToCommitCurrentEdit()
        {
            var bindingRoot = this.GetTemplateChild("root") as FrameworkElement;
            var bindingGroup = bindingRoot?.BindingGroup;

            if (bindingGroup == null)
            {
                return;
            }

            // Validation errors leave the control in edit mode; nothing is committed or cancelled
            // until the input validates and the view model approves.
            if (bindingGroup.IsDirty)
            {
                // Update the cache (some view model objects rely on the cache for validation logic).
                bindingGroup.UpdateSources();
            }
            else
            {
                // The dirty check (above) does not consider the possibility that the value was manually set to its existing value, 
                // which nonetheless results in a failed validation (i.e., either ValidationRules evaluating to false or 
                // a NotifyOnValidationError-enabled Binding constructing an error). To handle this possibility, we iterate
                // every binding with a BindingGroup assigned, and explicitly update their target, reevaluating their validity.
                // This ensures the error query below is meaningful. 
                foreach (BindingExpressionBase expression in bindingGroup.BindingExpressions)
                {
                    expression.UpdateTarget();
                }
            }
            
            // Mouse input, Enter, or keyboard focus loss.
            if (!bindingGroup.HasValidationError)
            {
                // Give the view model a chance to decide whether the edit is committed or cancelled.
                var commitApproved = this.ViewModel?.ShouldCommit() ?? true;
                // A false answer from ShouldCommit ends the edit as a cancel, discarding the
                // binding group's changes.
                this.EndEdit(commitApproved);
            }
        }		
        
        private void CancelCurrentEdit()
        {
            this.EndEdit(commitChanges: false);
        }

        private void EndEdit(bool commitChanges)
        {
            if (this.EditInProgress == false)
            {
                return;
            }

            // Despite its name, this flag is set only on the cancel path and decides whether the
            // view model hears AfterCancelEdit or AfterEndEdit.
            var hitEditingModeCommitFailureBranch = false;

            // Turn off EditInProgress *here*, so that when IsInEditMode changes, we are guaranteed that the value is false.
            this.EditInProgress = false;

            var bindingRoot = (FrameworkElement) this.GetTemplateChild("root");

            if (bindingRoot != null)
            {
                if (bindingRoot.BindingGroup != null)
                {
                    if (commitChanges)
                    {
                        try
                        {
                            // Prevent SourceUpdated processing on a PropertyChanged event caused by the 
                            // commit that would result in another attempt to commit edits, which could 
                            // result in a re-entrancy loop with validation and error handling.
                            if (this.ViewModel != null)
                            {
                                this.ViewModel.SuspendValidation = true;
                            }

                            // When the binding group refuses the commit, edit mode is kept and
                            // EditInProgress restored so the user can correct the value; the
                            // finally block still lifts the suspension.
                            if (bindingRoot.BindingGroup.CommitEdit() == false)
                            {
                                this.EditInProgress = true;
                                return;
                            }
                        }
                        finally
                        {
                            if (this.ViewModel != null)
                            {
                                this.ViewModel.SuspendValidation = false;
                            }
                        }
                    }
                    else
                    {
                        bindingRoot.BindingGroup.CancelEdit();
                        hitEditingModeCommitFailureBranch = true;
                    }
                }

                // Clearing rather than assigning the template lets the presenter fall back to the
                // inherited read-only ContentTemplate.
                bindingRoot.ClearValue(ContentPresenter.ContentTemplateProperty);
            }

            this.SetCurrentValue(EditableContentControl.IsInEditModeProperty, false);

            if (hitEditingModeCommitFailureBranch)
            {
                this.ViewModel?.AfterCancelEdit();
            }
            else
            {
                this.ViewModel?.AfterEndEdit();
            }
        }

        private void AttemptToInitializeViewModel()
        {
            if (this.DataContext != null &&
                this.DataContext != BindingOperations.DisconnectedSource)
            {
                // Any non-null, connected data context must implement
                // IEditableContentControlViewModel; other types fail fast here instead of later on
                // a null view model.
                this.ViewModel = (this.DataContext as IEditableContentControlViewModel) ?? throw new InvalidOperationException($"{nameof(EditableContentControl)} must have a {nameof(DataContext)} that implements {nameof(IEditableContentControlViewModel)}.");
            }
            else
            {
                // DisconnectedSource appears while a recycled or removed container is detached;
                // treating it like null avoids throwing during teardown.
                this.ViewModel = null;
            }
        }
    }
}
