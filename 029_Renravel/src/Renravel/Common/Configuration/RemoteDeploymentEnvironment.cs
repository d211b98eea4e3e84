/*
 * Adds a port, a user name and an encrypted password to the local deployment environment settings,
 * with the deployment type set to Remote.
 */
using System.ComponentModel;
using Renravel.Common.Identifiers;

namespace Renravel.Common.Configuration
{
    public class RemoteDeploymentEnvironment : LocalDeploymentEnvironment
    {
        /// <summary>
        /// The attribute does not assign the property, so both constructors set Remote themselves.
        /// </summary>
        [DefaultValue(DeploymentType.Remote)]
        public override DeploymentType DeploymentType { get; set; }

        public string RemotePortNumber { get; set; }

        public string RemoteUserName { get; set; }

        public string EncryptedRemotePassword { get; set; }

        public RemoteDeploymentEnvironment(Identifier identifier)
            : base(identifier)
        {
            DeploymentType = DeploymentType.Remote;
        }

        public RemoteDeploymentEnvironment()
        {
            DeploymentType = DeploymentType.Remote;
        }
    }
}
