/*
 * Holds the settings of an identity token. These are a type string, the model it refers to, and
 * the property and behavior identifiers used to load identifiers, system identifiers, usernames
 * and security groups. A default-user flag completes it. Values move between instances in two
 * ways: Clone produces a new object, while UpdateFrom overwrites an existing one in place, so
 * anyone already holding that instance sees the change.
 */
namespace Renravel.Dal.Interface.DataCarrier.Project
{
    using Renravel.Common.Identifiers;

    public class IdentityTokenDco
    {
        #region Fields

        private string type;

        private Identifier modelId;

        private Identifier identifierPropertyId;

        private Identifier loadIdentifierBehaviorId;

        private Identifier loadSystemIdentifierBehaviorId;

        private Identifier usernamePropertyId;

        private Identifier loadUsernameBehaviorId;

        private Identifier getSecurityGroupsBehaviorId;

        private bool isDefaultUser;

        #endregion

        #region Public Properties

        public string Type
        {
            get => this.type;
            set => this.type = value;
        }

        public Identifier ModelId
        {
            get => this.modelId;
            set => this.modelId = value;
        }

        public Identifier IdentifierPropertyId
        {
            get => this.identifierPropertyId;
            set => this.identifierPropertyId = value;
        }

        public Identifier LoadIdentifierBehaviorId
        {
            get => this.loadIdentifierBehaviorId;
            set => this.loadIdentifierBehaviorId = value;
        }

        public Identifier LoadSystemIdentifierBehaviorId
        {
            get => this.loadSystemIdentifierBehaviorId;
            set => this.loadSystemIdentifierBehaviorId = value;
        }

        public Identifier UsernamePropertyId
        {
            get => this.usernamePropertyId;
            set => this.usernamePropertyId = value;
        }

        public Identifier LoadUsernameBehaviorId
        {
            get => this.loadUsernameBehaviorId;
            set => this.loadUsernameBehaviorId = value;
        }

        public Identifier GetSecurityGroupsBehaviorId
        {
            get => this.getSecurityGroupsBehaviorId;
            set => this.getSecurityGroupsBehaviorId = value;
        }

        public bool IsDefaultUser
        {
            get => this.isDefaultUser;
            set => this.isDefaultUser = value;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// MemberwiseClone copies every field as it is, which is a shallow copy, so reference-typed
        /// members are shared with the source rather than duplicated. The result is typed object,
        /// so callers must cast it back.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone() as IdentityTokenDco;
        }

        /// <summary>
        /// Copies all nine properties from the argument onto this instance by plain assignment. A
        /// null argument is ignored and leaves every field unchanged rather than clearing it.
        /// </summary>
        public void UpdateFrom(IdentityTokenDco identityTokenDco)
        {
            if (identityTokenDco != null)
            {
                this.Type = identityTokenDco.Type;

                this.ModelId = identityTokenDco.ModelId;

                this.IdentifierPropertyId = identityTokenDco.IdentifierPropertyId;
                this.LoadIdentifierBehaviorId = identityTokenDco.LoadIdentifierBehaviorId;

                this.LoadSystemIdentifierBehaviorId = identityTokenDco.LoadSystemIdentifierBehaviorId;

                this.GetSecurityGroupsBehaviorId = identityTokenDco.GetSecurityGroupsBehaviorId;

                this.UsernamePropertyId = identityTokenDco.UsernamePropertyId;
                this.LoadUsernameBehaviorId = identityTokenDco.LoadUsernameBehaviorId;

                this.IsDefaultUser = identityTokenDco.IsDefaultUser;
            }
        }

        #endregion
    }
}
