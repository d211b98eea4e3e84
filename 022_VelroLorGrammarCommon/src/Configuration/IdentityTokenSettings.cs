using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the identity token settings
    /// </summary>
    public class IdentityTokenSettings : IIdentityTokenSettings
    {
        /// <summary>
        /// Gets or sets the qualified name
        /// </summary>
        public string QualifiedName { get; set; }

        /// <summary>
        /// Gets or sets the model type
        /// </summary>
        public string ModelType { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier
        /// </summary>
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier type
        /// </summary>
        public string UniqueIdentifierType { get; set; }

        /// <summary>
        /// Gets or sets the load behavior
        /// </summary>
        public string LoadBehavior { get; set; }

        /// <summary>
        /// Gets or sets the load behavior's input type
        /// </summary>
        public string LoadBehaviorInput { get; set; }

        /// <summary>
        /// Gets or sets the load behavior's output type
        /// </summary>
        public string LoadBehaviorOutput { get; set; }

        /// <summary>
        /// Gets or sets whether or not single signon is enabled
        /// </summary>
        public bool IsSingleSignOnEnabled { get; set; }

        /// <summary>
        /// Gets or sets the identity name
        /// </summary>
        public string IdentityName { get; set; }

        /// <summary>
        /// Gets or sets the load by identity behavior
        /// </summary>
        public string LoadByIdentityBehavior { get; set; }

        /// <summary>
        /// Gets or sets the load by identity behavior's input type
        /// </summary>
        public string LoadByIdentityBehaviorInput { get; set; }

        /// <summary>
        /// Gets or sets the load by identity behavior's output type
        /// </summary>
        public string LoadByIdentityBehaviorOutput { get; set; }

        /// <summary>
        /// Gets or sets the load system behavior
        /// </summary>
        public string LoadSystemBehavior { get; set; }

        /// <summary>
        /// Gets or sets the load system behavior's input type
        /// </summary>
        public string LoadSystemBehaviorInput { get; set; }

        /// <summary>
        /// Gets or sets the load system behavior's output type
        /// </summary>
        public string LoadSystemBehaviorOutput { get; set; }

        /// <summary>
        /// Gets or sets the get security groups behavior
        /// </summary>
        public string GetSecurityGroupsBehavior { get; set; }

        /// <summary>
        /// Gets or sets the get security groups behavior's input type
        /// </summary>
        public string GetSecurityGroupsBehaviorInput { get; set; }

        /// <summary>
        /// Gets or sets the get security groups behavior's output type
        /// </summary>
        public string GetSecurityGroupsBehaviorOutput { get; set; }

        /// <summary>
        /// Get or set whether or not the view security is enabled
        /// </summary>
        public bool IsViewSecurityEnabled { get; set; }

        /// <summary>
        /// Get or set whether or not the view element level security is enabled
        /// </summary>
        public bool IsViewElementLevelSecurityEnabled { get; set; }

        /// <summary>
        /// Get or set whether or not is default user
        /// </summary>
        public bool IsDefaultUser { get; set; }
    }
}
