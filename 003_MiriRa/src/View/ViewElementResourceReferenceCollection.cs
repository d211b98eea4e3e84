using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.View
{
    /// <summary>
    /// The script resources a view element (or all elements of a view) references; a reference is held once.
    /// </summary>
    public class ViewElementResourceReferenceCollection : ObservableCollection<ViewElementResourceReference>, ICloneable
    {
        /// <summary>The script references (every reference held is a script).</summary>
        public IEnumerable<ViewElementResourceReference> Scripts => this.ToList();

        public void AddScriptResource(string name, string groupName, bool isComponent, string relativePath, LibraryDco libraryDco)
        {
            Add(new ViewElementResourceReference(name, groupName, isComponent, relativePath, libraryDco));
        }

        protected override void InsertItem(int index, ViewElementResourceReference item)
        {
            if (item == null || Contains(item))
                return;
            base.InsertItem(index, item);
        }

        public object Clone()
        {
            var clone = new ViewElementResourceReferenceCollection();
            foreach (var reference in this)
                clone.Add((ViewElementResourceReference)reference.Clone());
            return clone;
        }
    }
}
