/*
 * Abstract base that records what an editable component is: its type, model type, id, name,
 * namespace extension, project and library.
 */
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal.Interface.DataCarrier
{
    /// <summary>
    /// Every property has a private setter and is assigned only in the constructor, so after
    /// construction a component's descriptors never change. Derived classes can still supply their
    /// own identity by overriding the virtual Id, as CategoryIconDco does. ToString formats all of
    /// these values and reads the Name of Library for that.
    /// </summary>
    public abstract class EditableComponentDco
    {
        private Identifier id;
        private ModelType modelType;
        private ComponentType componentType;
        private ProjectDco project;
        private LibraryDco library;
        private string name;
        private string extension;

        /// <summary>
        /// Virtual so derived classes can compute identity from other fields; the stored id is then
        /// ignored by readers of Id.
        /// </summary>
        public virtual Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.id; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.id = value; }
        }

        public ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.modelType; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.modelType = value; }
        }

        public ComponentType ComponentType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.componentType; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.componentType = value; }
        }

        public ProjectDco Project
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.project; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.project = value; }
        }

        public LibraryDco Library
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.library; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.library = value; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.name; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.name = value; }
        }

        public string NamespaceExtension
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.extension; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { this.extension = value; }
        }

        /// <summary>
        /// Stores each argument unchecked, so null ids, names or extensions are kept as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected EditableComponentDco(ComponentType componentType, ModelType modelType, Identifier id, string name,
            string componentNamespaceExtension, ProjectDco projectDco, LibraryDco libraryDco)
        {
            this.ComponentType = componentType;
            this.ModelType = modelType;
            this.Id = id;
            this.Name = name;
            this.NamespaceExtension = componentNamespaceExtension;
            this.Project = projectDco;
            this.Library = libraryDco;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Reads Library.Name, so it depends on a library having been supplied.
            return
                $"ComponentType: {this.ComponentType}, ModelType: {this.ModelType}, Name: {this.Name}, Library: {this.Library.Name}, NamespaceExtension: {this.NamespaceExtension}, Id: {this.Id}";
        }
    }
}
