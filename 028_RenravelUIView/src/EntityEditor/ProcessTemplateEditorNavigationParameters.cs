/*
 * Holds the entity and process identifiers for navigating to the process template editor, built
 * either from identifiers directly or from navigation query values. Direct construction generates
 * a process identifier when none is given, while parsing leaves a property at its default when its
 * query value is empty.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.EntityEditor
{
    public class ProcessTemplateEditorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier ProcessId { get; private set; }
        public Identifier EntityId { get; private set; }

        public ProcessTemplateEditorNavigationParameters(Identifier entityId) : this(entityId, null) { }

        public ProcessTemplateEditorNavigationParameters(Identifier entityId, Identifier processId)
        {
            this.EntityId = entityId;
            // A null processId is replaced by GuidIdentifier.NewGuid, so the one-argument
            // constructor always receives a generated ProcessId.
            this.ProcessId = processId ?? GuidIdentifier.NewGuid;
        }

        public ProcessTemplateEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

            var processIdVal = navigationUriQueryParameters.GetValue<string>("ProcessId");
            var entityIdVal = navigationUriQueryParameters.GetValue<string>("EntityId");

            // No identifier is generated on this path, so an empty or missing value leaves the
            // property at its default.
            if (processIdVal.IsNotEmpty())
                this.ProcessId = Identifier.Parse(processIdVal);

            if (entityIdVal.IsNotEmpty())
                this.EntityId = Identifier.Parse(entityIdVal);
        }
    }
}
