namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Common.Attribute;
    using MiriRa.Process;

    using Prism.Commands;

    /// <summary>
    /// Defines the state that the validation editor can be in 
    /// </summary>
    public enum ValidationEditorState
    {
        /// <summary>
        /// Adding a condition
        /// </summary>
        [FriendlyName("Add Condition")]
        AddCondition,

        /// <summary>
        /// Adding a validation
        /// </summary>
        [FriendlyName("Add Validation")]
        AddValidation,

        /// <summary>
        /// Editing a condition
        /// </summary>
        [FriendlyName("Update Condition")]
        EditCondition,

        /// <summary>
        /// Editing a validation
        /// </summary>
        [FriendlyName("Update Validation")]
        EditValidation,

        /// <summary>
        /// Default behavior
        /// </summary>
        [FriendlyName("OK")]
        Default
    }
}
