using System.Collections.Generic;
using System.Linq;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// The display fields of a view element arranged by their Grouping path: each step of the path is
    /// a nested <see cref="DisplayFieldGroup"/>, the field itself the innermost entry.
    /// </summary>
    public class DisplayFieldGroupList : List<DisplayFieldGroup>
    {
        public void Add(ViewElementDisplayField displayField)
        {
            var entries = this;
            foreach (var groupName in displayField.Grouping ?? new string[0])
            {
                var group = entries.FirstOrDefault(entry => entry.ToViewElementDisplayField() == null && entry.GroupName == groupName);
                if (group == null)
                {
                    group = new DisplayFieldGroup(groupName);
                    entries.Add(group);
                }

                entries = group.Children;
            }

            entries.Add(new DisplayFieldGroup(displayField));
        }
    }
}
