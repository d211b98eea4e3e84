using System.Threading.Tasks;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Defines methods and properties required on the view model to support
    /// label editing, which in turn relies on the <see cref="EditableLabel"/> class.
    /// </summary>
    /// <remarks>
    /// This interface has several methods that are invoked by the infrastructure that you
    /// might want to override.  The result of a label edit will indirectly impact the value
    /// of <see cref="GetLabelText()"/> and <see cref="GetEditLabelText()"/> by invoking
    /// the SetValue() method on the model that this <see cref="EditableLabel"/> is bound to
    /// when the edit is committed.  In the implementation of SetValue, your code must fully
    /// update your model, and after SetValue() returns, when either GetLabelText() or
    /// GetEditLabelText() is called, the labels that are displayed must display values that are
    /// consistent with the value set in the underlying model.  This is because after the label
    /// edit control is committed, it is turned into a presentation control that displays the
    /// label text - it has to show the value that was set into the model.  As but one example,
    /// if you are representing a text file as a view model and the name of the text file
    /// is X.TXT and you implement a label edit to allow naming it "Y.TXT", after the
    /// value in the label gets set into your model, the GetEditLabelText method should return
    /// "Y" and the GetLabelText method should return "Y.TXT".  You may have to normalize
    /// the GetEditLabelText method call or do other things like change the character casing to do this, because
    /// when you first edit the text, it might have appeared to be "x", but after setting it back,
    /// it needs to display as "y"...and this all happens with all the normal change notification events
    /// firing - so the displayed label will be fully updated.
    /// </remarks>
    public interface IEditableLabelHostViewModel : IEditableContentControlViewModel
    {
        /// <summary>
        /// Determines whether this model represents a new entry that was created so that the
        /// user could enter text for it, but who's text has not been set.  Because empty strings
        /// are not valid for many types of things you might want to use label editing for (such as
        /// file names, folder names, portfolio names, etc.), but you still need a place
        /// for users to add new things and enter text (such as ways to add new folders, ways to
        /// add new files, ways to add new portfolios), you can implement this interface such that
        /// it returns true for this property as long as SetValue() has not been called on the model.
        /// That is, this property would return true if a name had never been entered for something.
        /// Once SetValue gets called once, this would return false, even if still in the same editable
        /// label editing cycle, to allow for a case where you need to allow someone to enter a
        /// "default label" first so that users can view text to understand what their actions are...
        /// then when they start typing, you no longer allow them to commit until they have a valid
        /// entry that makes sense.
        ///
        /// An example of when you might implement this to return true is where you are adding a new
        /// file to something like Visual Studio, the file doesn't exist there yet...but you want to display
        /// "New File" in the label by default until they type something.
        ///
        /// In theory, you can change this value from true to false as long as you also raise change
        /// notification for either the LabelText or EditLabelText properties - but you should only raise
        /// the change notification event for these after the final value has been set into your model.
        /// </summary>
        bool IsTentativeNewEntry { get; }

        /// <summary>
        /// Gets the text to display to the user in the static presantion template.
        /// In cases where you implement things such that no non-empty label is ever committed
        /// to some important model being represented by your view model, this method would typically
        /// return a string indicating the current value of the model (e.g., the file name if the view
        /// model's purpose is to represent a file system item), or some variation on that string.
        /// You should do this consistently such that it always displays the value in the most
        /// current state of your model when the user is not in a candidate new entry state, where
        /// the user is no longer editing the label.
        /// </summary>
        string GetLabelText();

        /// <summary>
        /// Returns the text that the user should be able to edit.  The user's edited string
        /// will be passed to the ValidateLabel method to determine if they are typing something
        /// legal.  If so, the final value will be passed back to the label's view model using
        /// its GetValue() method, and the value of GetEditLabelText and GetLabelText must
        /// return an updated string that is representational of the actual value that was set in
        /// SetValue() - this is important, because the <see cref="EditableLabel"/> switches
        /// back to its presentation template, the string returned by GetLabelText() is the value
        /// that will be used for its display to the user, so it needs to be current and consistent
        /// with the value that was set into SetValue() after the method returns.
        /// </summary>
        string GetEditLabelText();

        /// <summary>
        /// This method will be called once when the label is created for this view model - typically just
        /// after the view model is created so that you have a chance to ensure that the label shows the appropriate
        /// data.  For example, if it is an empty string, you might set the view model's label such that
        /// it will show some sort of meaningful pattern in it.
        /// </summary>
        void InitializeLabel();

        /// <summary>
        /// Determines whether or not editing the label text is legal for this view model.
        /// Typically, you will implement this method so that if the value is invalid, the
        /// method will set an appropriate validation error message, such as "That is not a valid name".
        /// That message will then be shown to the user.  It need not be in RFC form - a normal sentence will do.
        /// Sometimes the user might enter something you would consider valid, but which you internally
        /// interpret in another way.  In such a circumstance, the user probably needs to be informed
        /// of the nature of the transition, so you could set the validation error message to something
        /// like "an implied wildcard will be used - if this is not what you want, enter complete name
        /// here."
        /// </summary>
        /// <returns>
        /// The result of validating the text.
        /// </returns>
        ITextValidationResult ValidateLabel(string text);

        /// <summary>
        /// Provides the ability to display a validation error message.  Typically, this
        /// will make the editing text field redden and then display a message in red such as "That was an invalid entry".
        /// This method is usually called when <see cref="ValidateLabel" /> returns false with a reason for why
        /// the entry was invalid.
        ///
        /// You do not need to do anything special when displaying the error message about passing focus everything into the text box.  If you
        /// are using this method in conjunction with TransientMessageBox, you must use the SetBringForwardFocus() method on
        /// that class in order to have the label text box get focus back after focus has been placed on the ballon by showMessage().
        /// </summary>
        Task OnLabelValidationErrorAsync();
    }
}
