/*
 * Describes a category icon component whose identity comes from its library, name and hover flag
 * rather than from a stored id.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class CategoryIconDco : EditableComponentDco
    {
        private bool isHover;

        /// <summary>
        /// Combines the library id, the name and IsHover as "True" or "False", so the hover and
        /// normal icons of one name get distinct ids.
        /// </summary>
        public override Identifier Id => new CompoundIdentifier(this.Library.Id, Identifier.Parse(this.Name),
            Identifier.Parse(Convert.ToString(this.IsHover)));

        public bool IsHover
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.isHover; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.isHover = value; }
        }

        /// <summary>
        /// Passes default ModelType and null id and namespace extension, since Id is computed
        /// instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CategoryIconDco(string name, ProjectDco projectDco, LibraryDco libraryDco, bool isHover) : base(
            ComponentType.CategoryIcon, default, null, name, null, projectDco, libraryDco)
        {
            this.IsHover = isHover;
        }
    }
}
