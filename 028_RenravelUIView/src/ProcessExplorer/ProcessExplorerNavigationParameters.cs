/*
 * Carries the process identifier for navigation to the process explorer. One constructor builds it
 * in code from an identifier. The other reads it back from navigation query parameters.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessExplorer
{
    public class ProcessExplorerNavigationParameters : RenravelNavigationParameters
    {
        public Identifier ProcessId { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessExplorerNavigationParameters(Identifier processId)
        {
            // A null identifier is replaced with a freshly generated GUID identifier, so ProcessId
            // is never null on this path.
            ProcessId = processId ?? GuidIdentifier.NewGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessExplorerNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
            // The identifier travels as a string under the key "ProcessId".
            var processId = navigationUriQueryParameters.GetValue<string>(nameof(ProcessId));

            // An empty or missing value leaves ProcessId unset, so it stays null on this path.
            if (processId.IsNotEmpty())
            {
                ProcessId = Identifier.Parse(processId);
            }
        }
    }
}
