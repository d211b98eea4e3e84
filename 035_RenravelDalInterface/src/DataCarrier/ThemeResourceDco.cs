/*
 * Describes one resource file of a theme, such as an image or a stylesheet, within a library and a
 * project. Its identifier is not stored but rebuilt on every read from the library, the theme, the
 * resource type and the name.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    using System;

    using Common;
    using Common.Configuration;
    using Common.Identifiers;
    using Common.Utility;

    using Project;

    public class ThemeResourceDco : EditableComponentDco
    {
        #region Fields

        private string extension;

        private ThemeResourceType themeResourceType;

        private string themeName;

        #endregion

        #region Public Properties

        public override Identifier Id
        {
            // For theme "Dark", type Image and name "logo", the parts are the library id, "dark",
            // "Image" and "logo". Convert.ToString gives the enum member's name, and lower-casing
            // makes theme names that differ only in case give the same id.
            get { return new CompoundIdentifier(this.Library.Id, Identifier.Parse(this.ThemeName.ToLower()), Identifier.Parse(Convert.ToString(this.ThemeResourceType)), Identifier.Parse(this.Name)); }
        }

        public ThemeResourceType ThemeResourceType
        {
            get { return this.themeResourceType; }
            private set { this.themeResourceType = value; }
        }

        public string Extension
        {
            get
            {
                // When no extension is set, it falls back by type: "png" for Image and "css" for
                // every other type.
                return this.extension ?? (this.ThemeResourceType == ThemeResourceType.Image ? "png" : "css");
            }

            private set
            {
                this.extension = value;
            }
        }

        public string ThemeName
        {
            get { return this.themeName; }
            private set { this.themeName = value; }
        }

        #endregion

        #region Constructors and Destructors

        public ThemeResourceDco(LibraryDco library, ProjectDco project, string themeName, ThemeResourceType themeResourceType, string name)
            : this(library, project, themeName, themeResourceType, name, null)
        {
        }

        /// <summary>
        /// The base receives a null id, which the Id override above replaces. The guards run only
        /// after the base constructor has already taken the library and the project.
        /// </summary>
        public ThemeResourceDco(LibraryDco library, ProjectDco project, string themeName, ThemeResourceType themeResourceType, string name, string extension)
            : base(ComponentType.Theme, ModelType.None, null, name, null, project, library)
        {
            Guard.NullArgument(library, "library");
            Guard.NullArgument(project, "project");
            Guard.EmptyArgument(themeName, "themeName");
            Guard.NullArgument(name, "name");

            this.ThemeName = themeName;
            this.ThemeResourceType = themeResourceType;
            this.Extension = extension;
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return $"ThemeResourceType: {this.ThemeResourceType}, Name: {this.Name}, ThemeName: {this.ThemeName}, Id: {this.Id}";
        }

        #endregion
    }
}
