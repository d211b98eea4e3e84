using System;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    /// <summary>
    /// Represents <see cref="IIdentityTokenSettings"/> as part of the context to the generator, allowing for a level of indirection and detaching the source generator from the settings architecture
    /// </summary>
    public class IdentityTokenContext : ICloneable
    {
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
        /// Gets or sets whether or not the view security is enabled
        /// </summary>
        public bool IsViewSecurityEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether or not the view element level security is enabled
        /// </summary>
        public bool IsViewElementLevelSecurityEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether or not is default user
        /// </summary>
        public bool IsDefaultUser { get; set; }

        /// <summary>
        /// Gets or sets the qualified name
        /// </summary>
        public QualifiedName QualifiedName { get; set; }

        /// <summary>
        /// Initializes a default IdentityTokenContext
        /// </summary>
        public IdentityTokenContext()
        {
        }

        /// <summary>
        /// Creates an IdentityTokenContext from the IdentityTokenSettings
        /// </summary>
        /// <param name="identityTokenSettings">The identityToken settings to use to create this context</param>
        public IdentityTokenContext(IIdentityTokenSettings identityTokenSettings)
        {
            // When the settings are null, every string stays null and QualifiedName also stays
            // null, which makes the later Clone throw.
            if (identityTokenSettings != null)
            {
                // The settings string is always wrapped in a QualifiedName here, even when it is
                // null or empty.
                this.QualifiedName = new QualifiedName(identityTokenSettings.QualifiedName);
                this.ModelType = identityTokenSettings.ModelType;
                this.UniqueIdentifier = identityTokenSettings.UniqueIdentifier;
                this.UniqueIdentifierType = identityTokenSettings.UniqueIdentifierType;
                this.LoadBehavior = identityTokenSettings.LoadBehavior;
                this.LoadBehaviorInput = identityTokenSettings.LoadBehaviorInput;
                this.LoadBehaviorOutput = identityTokenSettings.LoadBehaviorOutput;
                this.LoadSystemBehavior = identityTokenSettings.LoadSystemBehavior;
                this.LoadSystemBehaviorInput = identityTokenSettings.LoadSystemBehaviorInput;
                this.LoadSystemBehaviorOutput = identityTokenSettings.LoadSystemBehaviorOutput;
                this.IsSingleSignOnEnabled = identityTokenSettings.IsSingleSignOnEnabled;
                this.IdentityName = identityTokenSettings.IdentityName;
                this.LoadByIdentityBehavior = identityTokenSettings.LoadByIdentityBehavior;
                this.LoadByIdentityBehaviorInput = identityTokenSettings.LoadByIdentityBehaviorInput;
                this.LoadByIdentityBehaviorOutput = identityTokenSettings.LoadByIdentityBehaviorOutput;
                this.GetSecurityGroupsBehavior = identityTokenSettings.GetSecurityGroupsBehavior;
                this.GetSecurityGroupsBehaviorOutput = identityTokenSettings.GetSecurityGroupsBehaviorOutput;
                this.GetSecurityGroupsBehaviorInput = identityTokenSettings.GetSecurityGroupsBehaviorInput;
                this.IsViewSecurityEnabled = identityTokenSettings.IsViewSecurityEnabled;
                this.IsViewElementLevelSecurityEnabled = identityTokenSettings.IsViewElementLevelSecurityEnabled;
                this.IsDefaultUser = identityTokenSettings.IsDefaultUser;
            }
        }

        /// <summary>
        /// Clones the identity token context
        /// </summary>
        /// <returns>An instance of the cloned identity token context</returns>
        public object Clone()
        {
            // Clone is not virtual here, unlike in BuildContext, so a subclass cannot override it
            // and still gets a plain IdentityTokenContext.
            var newIdentityTokenContext = new IdentityTokenContext();
            Clone(ref newIdentityTokenContext, this);

            return newIdentityTokenContext;
        }

        /// <summary>
        /// Clones the IdentityTokenContext <paramref name="originalIdentityTokenContext"/> to <paramref name="newIdentityTokenContext"/>
        /// </summary>
        /// <param name="newIdentityTokenContext">The IdentityTokenContext to clone the the original into</param>
        /// <param name="originalIdentityTokenContext"><see cref="IdentityTokenContext"/> to use as the base for cloning</param>
        protected void Clone(ref IdentityTokenContext newIdentityTokenContext, IdentityTokenContext originalIdentityTokenContext)
        {
            // All twenty-one properties must be copied in this method; a property added to the
            // class but missed here would be lost on every clone.
            newIdentityTokenContext.IsSingleSignOnEnabled = originalIdentityTokenContext.IsSingleSignOnEnabled;
            newIdentityTokenContext.ModelType = originalIdentityTokenContext.ModelType;
            newIdentityTokenContext.IdentityName = originalIdentityTokenContext.IdentityName;
            newIdentityTokenContext.LoadBehavior = originalIdentityTokenContext.LoadBehavior;
            newIdentityTokenContext.LoadBehaviorInput = originalIdentityTokenContext.LoadBehaviorInput;
            newIdentityTokenContext.LoadBehaviorOutput = originalIdentityTokenContext.LoadBehaviorOutput;
            newIdentityTokenContext.LoadByIdentityBehavior = originalIdentityTokenContext.LoadByIdentityBehavior;
            newIdentityTokenContext.LoadByIdentityBehaviorInput = originalIdentityTokenContext.LoadByIdentityBehaviorInput;
            newIdentityTokenContext.LoadByIdentityBehaviorOutput = originalIdentityTokenContext.LoadByIdentityBehaviorOutput;
            newIdentityTokenContext.LoadSystemBehavior = originalIdentityTokenContext.LoadSystemBehavior;
            newIdentityTokenContext.LoadSystemBehaviorInput = originalIdentityTokenContext.LoadSystemBehaviorInput;
            newIdentityTokenContext.LoadSystemBehaviorOutput = originalIdentityTokenContext.LoadSystemBehaviorOutput;
            newIdentityTokenContext.GetSecurityGroupsBehavior = originalIdentityTokenContext.GetSecurityGroupsBehavior;
            newIdentityTokenContext.GetSecurityGroupsBehaviorOutput = originalIdentityTokenContext.GetSecurityGroupsBehaviorOutput;
            newIdentityTokenContext.GetSecurityGroupsBehaviorInput = originalIdentityTokenContext.GetSecurityGroupsBehaviorInput;
            // Only QualifiedName is cloned deeply; the remaining members are strings and bools,
            // which are safe to share between copies.
            newIdentityTokenContext.QualifiedName = (QualifiedName)originalIdentityTokenContext.QualifiedName.Clone();
            newIdentityTokenContext.UniqueIdentifier = originalIdentityTokenContext.UniqueIdentifier;
            newIdentityTokenContext.UniqueIdentifierType = originalIdentityTokenContext.UniqueIdentifierType;
            newIdentityTokenContext.IsViewElementLevelSecurityEnabled = originalIdentityTokenContext.IsViewElementLevelSecurityEnabled;
            newIdentityTokenContext.IsViewSecurityEnabled = originalIdentityTokenContext.IsViewSecurityEnabled;
            newIdentityTokenContext.IsDefaultUser = originalIdentityTokenContext.IsDefaultUser;
        }
    }
}
