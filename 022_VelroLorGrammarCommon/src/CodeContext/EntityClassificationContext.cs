using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    /// <summary>
    /// Represents <see cref="IEntityClassificationSettings"/> as part of the context to the generator, allowing for a level of indirection and detaching the source generator from the settings architecture
    /// </summary>
    public class EntityClassificationContext : ICloneable
    {
        /// <summary>
        /// Gets or sets the UI entities
        /// </summary>
        public List<QualifiedName> UiEntities { get; set; }

        /// <summary>
        /// Gets or sets the event entities
        /// </summary>
        public List<QualifiedName> EventEntities { get; set; }

        /// <summary>
        /// Gets or sets the readonly entities
        /// </summary>
        public List<QualifiedName> ReadOnlyEntities { get; set; }

        /// <summary>
        /// Initializes a default EntityClassificationContext
        /// </summary>
        public EntityClassificationContext()
        {
        }

        /// <summary>
        /// Creates an EntityClassificationContext from the EntityClassificationSettings
        /// </summary>
        /// <param name="entityClassificationSettings">The entity classification settings to use to create this context</param>
        public EntityClassificationContext(IEntityClassificationSettings entityClassificationSettings)
        {
            // With null settings all three lists stay null, and Clone would then throw on its
            // first Select.
            if (entityClassificationSettings != null)
            {
                // A null list in the settings becomes an empty list, so a context built from
                // settings never holds null lists; each string is parsed into a QualifiedName.
                UiEntities = entityClassificationSettings.UiEntities?.Select(uiEntity => new QualifiedName(uiEntity)).ToList() ?? new List<QualifiedName>();
                EventEntities = entityClassificationSettings.EventEntities?.Select(eventEntity => new QualifiedName(eventEntity)).ToList() ?? new List<QualifiedName>();
                ReadOnlyEntities = entityClassificationSettings.ReadOnlyEntities?.Select(readOnlyEntity => new QualifiedName(readOnlyEntity)).ToList() ?? new List<QualifiedName>();
            }
        }

        /// <summary>
        /// Clones the EntityClassification context
        /// </summary>
        /// <returns>An instance of the cloned EntityClassification context</returns>
        public virtual object Clone()
        {
            // This always creates the base type; subclasses need to override Clone to keep their
            // own data.
            var newEntityClassificationContext = new EntityClassificationContext();
            Clone(ref newEntityClassificationContext, this);

            return newEntityClassificationContext;
        }

        /// <summary>
        /// Clones the EntityClassificationContext <paramref name="originalEntityClassificationContext"/> to <paramref name="newEntityClassificationContext"/>
        /// </summary>
        /// <param name="newEntityClassificationContext">The EntityClassificationContext to clone the the original into</param>
        /// <param name="originalEntityClassificationContext"><see cref="EntityClassificationContext"/> to use as the base for cloning</param>
        protected void Clone(ref EntityClassificationContext newEntityClassificationContext, EntityClassificationContext originalEntityClassificationContext)
        {
            // Each QualifiedName is cloned as well, so changing an entry in the copy does not
            // change the original list.
            newEntityClassificationContext.EventEntities = originalEntityClassificationContext.EventEntities.Select(model => (QualifiedName)model.Clone()).ToList();
            newEntityClassificationContext.UiEntities = originalEntityClassificationContext.UiEntities.Select(model => (QualifiedName)model.Clone()).ToList();
            newEntityClassificationContext.ReadOnlyEntities = originalEntityClassificationContext.ReadOnlyEntities.Select(model => (QualifiedName)model.Clone()).ToList();
        }
    }
}
