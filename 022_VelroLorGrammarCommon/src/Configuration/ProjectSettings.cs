using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the project settings that will be used to generate source code
    /// </summary>
    public class ProjectSettings : IProjectSettings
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
        /// Gets or sets the library name
        /// </summary>
        public string LibraryName { get; set; }

        /// <summary>
        /// Gets or sets the renravel provided fully qualified names which includes the prefix plus version number
        /// </summary>
        public List<string> RenravelProvidedFullyQualifiedNames { get; set; }
    }
}
