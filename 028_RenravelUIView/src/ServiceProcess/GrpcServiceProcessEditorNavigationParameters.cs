/*
 * Holds the library, service reference and service process identifiers used to navigate to the
 * gRPC service process editor. It can be built from identifiers directly or from navigation query
 * parameters, whose string values are parsed into identifiers.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ServiceProcess
{
    public class GrpcServiceProcessEditorNavigationParameters : RenravelNavigationParameters
    {
    public Identifier LibraryId { get; private set; }

    public Identifier ServiceProcessId { get; set; }

        public Identifier ServiceReferenceId { get; private set; }

        /// <summary>
        /// Passes null as the process id, so the three-argument constructor creates a new GUID
        /// identifier for it.
        /// </summary>
        public GrpcServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId) : this(libraryId, serviceReferenceId, null)
        {
        }

    public GrpcServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId, Identifier serviceProcessId)
        {
            LibraryId = libraryId;
            ServiceReferenceId = serviceReferenceId;
            // A null process id is replaced with a new GUID identifier, so this path sets a
            // ServiceProcessId even when none is given.
            ServiceProcessId = serviceProcessId ?? GuidIdentifier.NewGuid;
        }

        public GrpcServiceProcessEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            var serviceProcessId = navigationUriQueryParameters.GetValue<string>("ServiceProcessId");
            var libraryId = navigationUriQueryParameters.GetValue<string>("LibraryId");
            var serviceReferenceId = navigationUriQueryParameters.GetValue<string>("ServiceReferenceId");

            // Each value is parsed only when it is non-empty, and a missing or empty value leaves
            // its property unset. Unlike the identifier constructors, this one generates no new
            // process id.
            if (serviceReferenceId.IsNotEmpty())
            {
                ServiceReferenceId = Identifier.Parse(serviceReferenceId);
            }

            if (serviceProcessId.IsNotEmpty())
            {
                ServiceProcessId = Identifier.Parse(serviceProcessId);
            }

            if (libraryId.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryId);
            }

        }
    }
}
