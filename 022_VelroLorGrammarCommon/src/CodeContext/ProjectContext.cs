using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    /// <summary>
    /// Represents <see cref="IProjectSettings"/> as part of the context to the generator, allowing for a level of indirection and detaching the source generator from the settings architecture
    /// </summary>
    public class ProjectContext : ICloneable
    {
        /// <summary>
        /// Gets or sets the project's identifier
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the project name
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or set the group name
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the renravel provided qualified names
        /// </summary>
        public List<QualifiedName> RenravelProvidedQualifiedNames { get; set; }

        /// <summary>
        /// Initializes a default ProjectContext
        /// </summary>
        public ProjectContext()
        {
        }

        /// <summary>
        /// Creates an ProjectContext from the ProjectSettings
        /// </summary>
        /// <param name="projectSettings">The project settings to use to create this context</param>
        public ProjectContext(IProjectSettings projectSettings)
        {
            // With null settings, RenravelProvidedQualifiedNames stays null, and Clone keeps it
            // null.
            if (projectSettings != null)
            {
                this.ProjectId = projectSettings.ProjectId;
                this.ProjectName = projectSettings.ProjectName;
                this.GroupName = projectSettings.GroupName;
                // The setting holds fully qualified names, each wrapped in a QualifiedName; a null
                // list in the settings becomes an empty list here.
                this.RenravelProvidedQualifiedNames = projectSettings.RenravelProvidedFullyQualifiedNames
                                                                     ?.Select(renravelProvidedFullyQualifiedName => new QualifiedName(renravelProvidedFullyQualifiedName))
                                                                     .ToList()
                                                    ?? new List<QualifiedName>();
            }
        }

        /// <summary>
        /// Clones the project context
        /// </summary>
        /// <returns>An instance of the cloned project context</returns>
        public object Clone()
        {
            // Clone is not virtual, so a subclass calling it gets back only a ProjectContext.
            var newProjectContext = new ProjectContext();
            Clone(ref newProjectContext, this);

            return newProjectContext;
        }

        /// <summary>
        /// Clones the ProjectContext <paramref name="originalProjectContext"/> to <paramref name="newProjectContext"/>
        /// </summary>
        /// <param name="newProjectContext">The ProjectContext to clone the the original into</param>
        /// <param name="originalProjectContext"><see cref="ProjectContext"/> to use as the base for cloning</param>
        protected void Clone(ref ProjectContext newProjectContext, ProjectContext originalProjectContext)
        {
            // LibraryName from the settings is never copied into this context, so it is not
            // carried through a clone either.
            newProjectContext.ProjectId = originalProjectContext.ProjectId;
            // Each name is cloned as well, so the copy's list and its entries are both separate
            // from the original.
            newProjectContext.RenravelProvidedQualifiedNames = originalProjectContext.RenravelProvidedQualifiedNames?.Select(name => (QualifiedName)name.Clone()).ToList();
            newProjectContext.GroupName = originalProjectContext.GroupName;
            newProjectContext.ProjectName = originalProjectContext.ProjectName;
        }
    }
}
