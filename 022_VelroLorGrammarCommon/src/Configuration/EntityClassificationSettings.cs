using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the entity classification settings
    /// </summary>
    public class EntityClassificationSettings : IEntityClassificationSettings
    {
        /// <summary>
        /// Gets or sets the UI entities
        /// </summary>
        public List<string> UiEntities { get; set; }

        /// <summary>
        /// Gets or sets the event entities
        /// </summary>
        public List<string> EventEntities { get; set; }

        /// <summary>
        /// Gets or sets the readonly entities
        /// </summary>
        public List<string> ReadOnlyEntities { get; set; }
    }
}
