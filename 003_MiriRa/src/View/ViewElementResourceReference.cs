using System;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.View
{
    /// <summary>
    /// A script file a view element needs: a common script (a folder copied into the web content, named by
    /// its group) or a component script (a file under the library's relative path, merged into the project
    /// script). Two references are equal when they name the same script of the same library.
    /// </summary>
    public class ViewElementResourceReference : IEquatable<ViewElementResourceReference>, ICloneable
    {
        private readonly LibraryDco libraryDco;

        public ViewElementResourceReference(string name, string groupName, bool isComponent, string relativePath, LibraryDco libraryDco)
        {
            Name = name;
            GroupName = groupName;
            IsComponent = isComponent;
            RelativePath = relativePath;
            this.libraryDco = libraryDco;
        }

        public string Name { get; }

        public string GroupName { get; }

        public bool IsComponent { get; }

        public string RelativePath { get; }

        /// <summary>The library holding the script.</summary>
        public ILibraryDefinition LibraryDefinition => libraryDco == null ? null : new LazyLibraryDefinition(libraryDco);

        public bool Equals(ViewElementResourceReference other)
        {
            return other != null
                   && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(GroupName ?? string.Empty, other.GroupName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                   && IsComponent == other.IsComponent
                   && string.Equals(RelativePath ?? string.Empty, other.RelativePath ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                   && Equals(libraryDco?.Id, other.libraryDco?.Id);
        }

        public override bool Equals(object obj) => Equals(obj as ViewElementResourceReference);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty) ^ IsComponent.GetHashCode();

        public object Clone() => new ViewElementResourceReference(Name, GroupName, IsComponent, RelativePath, libraryDco);

        public override string ToString() => $"Name: {Name}, Group: {GroupName}, IsComponent: {IsComponent}, RelativePath: {RelativePath}";
    }
}
