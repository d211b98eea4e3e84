namespace MiriRa.Common
{
    using Renravel.Dal.Interface;

    /// <summary>
    /// Represents an edited component in refactoring session.
    /// </summary>
    public class EditedComponent
    {
        /// <summary>
        /// Gets or sets the editable component.
        /// </summary>
        public IEditableComponent EditableComponent { get; set; }

        /// <summary>
        /// Gets or sets the change type.
        /// </summary>
        public ComponentChangeType ChangeType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditedComponent"/> type.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        /// <param name="changeType">The change type.</param>
        public EditedComponent(IEditableComponent editableComponent, ComponentChangeType changeType)
        {
            // Both values are stored as given, with no null check. This pairs a component with the
            // kind of change it had during a refactoring session.
            this.EditableComponent = editableComponent;
            this.ChangeType = changeType;
        }
    }
}
