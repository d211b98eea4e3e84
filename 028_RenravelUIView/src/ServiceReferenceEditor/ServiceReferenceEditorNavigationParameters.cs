/*
 * Carries the values the service reference editor is opened with: library and service reference
 * identifiers, an optional namespace extension, display names and a reference type. Two
 * constructors build it from identifiers. The third rebuilds it from Prism NavigationParameters,
 * reading each value back by its property name as the key.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using MiriRa.WebService;
using Prism.Regions;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class ServiceReferenceEditorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier LibraryId { get; private set; }
        public string NamespaceExtension { get; set; }
        public Identifier ServiceReferenceId { get; private set; }
        public string ServiceReferenceName { get; set; }
        public string CategoryName { get; set; }
        public ServiceReferenceType ReferenceType { get; set; }

        /// <summary>
        /// Passing null as the reference id makes the chained constructor create a fresh
        /// GuidIdentifier, so each call made through this overload gets a new ServiceReferenceId,
        /// and only the type is supplied by the caller.
        /// </summary>
        public ServiceReferenceEditorNavigationParameters(Identifier libraryId, ServiceReferenceType referenceType)
            : this(libraryId, null)
        {
            ReferenceType = referenceType;
        }

        public ServiceReferenceEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId)
        {
            LibraryId = libraryId;
            // A null id is replaced with GuidIdentifier.NewGuid, so callers of this constructor
            // never leave ServiceReferenceId unset.
            ServiceReferenceId = serviceReferenceId ?? GuidIdentifier.NewGuid;
        }

        public ServiceReferenceEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(
            navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            // Each keyed value is copied only when IsNotEmpty holds for it, so a missing or empty
            // entry leaves the property at its default: a null identifier or string, or the enum's
            // default value for ReferenceType.
            string communityId =
                navigationUriQueryParameters.GetValue<string>("LibraryId");

            if (communityId.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(communityId);
            }

            string extension =
                navigationUriQueryParameters.GetValue<string>("NamespaceExtension");

            if (extension.IsNotEmpty())
            {
                NamespaceExtension = extension;
            }

            string modelReferenceId =
                navigationUriQueryParameters.GetValue<string>("ServiceReferenceId");

            if (modelReferenceId.IsNotEmpty())
            {
                ServiceReferenceId = Identifier.Parse(modelReferenceId);
            }

            string referenceType =
                navigationUriQueryParameters.GetValue<string>("ReferenceType");

            if (referenceType.IsNotEmpty())
            {
                ReferenceType = referenceType.ToEnum<ServiceReferenceType>();
            }

            // Unlike the values above, these two are assigned without an emptiness check, so they
            // take whatever GetValue returns even for an absent key.
            CategoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
            ServiceReferenceName = navigationUriQueryParameters.GetValue<string>("ServiceReferenceName");
        }
    }
}
