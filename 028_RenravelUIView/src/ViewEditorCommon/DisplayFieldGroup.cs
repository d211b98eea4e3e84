using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// An entry of the view element properties editor: a group (named by one step of the fields'
    /// Grouping path) holding further entries, or a single display field.
    /// </summary>
    public class DisplayFieldGroup
    {
        private readonly ViewElementDisplayField displayField;

        public DisplayFieldGroup(string groupName)
        {
            GroupName = groupName;
        }

        public DisplayFieldGroup(ViewElementDisplayField displayField)
        {
            this.displayField = displayField;
        }

        public string GroupName { get; }

        public string DisplayName => displayField == null ? GroupName : displayField.Label ?? displayField.FieldName;

        public DisplayFieldGroupList Children { get; } = new DisplayFieldGroupList();

        public ViewElementDisplayField ToViewElementDisplayField() => displayField;
    }
}
