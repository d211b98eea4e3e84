/*
 * Holds one deployment environment's fields for display, and the PropertyChanged weaver attribute
 * adds change notification so that bindings refresh whenever a property is set.
 */
using System;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using PropertyChanged;

namespace Renravel.UI.View.DeploymentEnvironments
{
    [AddINotifyPropertyChangedInterface]
    public class DeploymentEnvironmentViewItem
    {
        public Identifier Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebsiteUrl { get; set; }

        /// <summary>
        /// This is recomputed from WebsiteUrl on every read and has no setter of its own.
        /// </summary>
        public bool DoesWebsiteExist => this.WebsiteUrl.IsNotEmpty();

        public bool IsDefault { get; set; }

        public bool IsShared { get; set; }

        public DeploymentType DeploymentType { get; set; }
    }
}
